using UnityEngine.EventSystems;

namespace PRILEVIO.EventSystems
{
    // The input module of the game's scenes (SceneController.InputModule).
    public class MyStandaloneInputModule : StandaloneInputModule
    {
    }
}
