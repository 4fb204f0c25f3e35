// Stand-in for KTPlayStarter (KTPlay SDK for Unity): the component on the SDK's scene object, which the game
// instantiates to start the community; there is no native side here, so it does nothing.
using UnityEngine;

public class KTPlayStarter : MonoBehaviour
{
}
