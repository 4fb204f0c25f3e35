/*
 * Holds the scene's camera, HUD canvas, menu manager and input module, set in the Inspector and
 * exposed read-only, and registers itself as Game.Instance.SceneController so other code reaches
 * them through that one object.
 */
using PRILEVIO.EventSystems;
using UnityEngine;

public class SceneController : MonoBehaviour
{
    [SerializeField]
    private Camera mainCamera;
    [SerializeField]
    private Canvas canvasHUD;
    [SerializeField]
    private MenuManager menuManager;
    [SerializeField]
    private MyStandaloneInputModule inputModule;

    public Camera MainCamera
    {
        get { return mainCamera; }
    }
    public Canvas CanvasHUD
    {
        get
        {
            return canvasHUD;
        }
    }
    public MenuManager MenuManager
    {
        get
        {
            return menuManager;
        }
    }
    public MyStandaloneInputModule InputModule
    {
        get
        {
            return inputModule;
        }
    }

    /// <summary>
    /// Registration happens in Awake, so lookups through Game.Instance see this controller only
    /// after it has awakened.
    /// </summary>
    protected virtual void Awake()
    {
        Game.Instance.SceneController = this;
    }

    protected virtual void OnDestroy()
    {

    }
}
