// Stand-in for I2 Localization (namespace I2.Loc): src/ only imports the namespace and calls none of its members (the
// LocalizationManager those files call is the game's own, in the global namespace), so only the Localize component is here.
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
    }
}
