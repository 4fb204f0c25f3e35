using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// The base of every menu: shown and hidden by MenuManager, closed by the menu itself through RaiseMenuClosed.
public class CommonMenu : MonoBehaviour
{
    public enum CloseOptions
    {
        None,
        BlockRestoringMenus
    }

    protected const float ShowTime = 0.2f;
    private const float FadeAlpha = 0.6f;

    public static event Action AnyMenuShowed = () => { };
    public static event Action AnyMenuClosed = () => { };

    public event Action<CommonMenu, CloseOptions> MenuClosed = (m, o) => { };
    public event Action<CommonMenu> HideFinished = m => { };

    [SerializeField] private Button fullscreenCloseButton;
    [SerializeField] private RawImage fadeImage;

    private readonly UnityEvent fullscreenCloseButtonClicked = new UnityEvent();
    private bool isShowing;
    private bool isHiding;
    private bool locked;

    public UnityEvent FullscreenCloseButtonClicked { get { return fullscreenCloseButtonClicked; } }
    public virtual RawImage FadeImage { get { return fadeImage; } }
    public virtual MenuManager.Bar RequiredFrontBars { get { return MenuManager.Bar.None; } }
    public bool IsShowing { get { return isShowing; } }
    public bool IsHiding { get { return isHiding; } }
    public bool Locked { get { return locked; } }

    public static string Localize(string key)
    {
        return LocalizationManager.Instance.Get(key);
    }

    protected virtual void Awake()
    {
        if (fullscreenCloseButton != null)
            fullscreenCloseButton.onClick.AddListener(OnFullscreenCloseButtonClicked);
    }

    protected virtual void OnDestroy()
    {
        if (isShowing)
            AnyMenuClosed();
    }

    private void OnFullscreenCloseButtonClicked()
    {
        if (!locked && isShowing)
            fullscreenCloseButtonClicked.Invoke();
    }

    public virtual void Show()
    {
        isShowing = true;
        isHiding = false;
        gameObject.SetActive(true);
        if (RequiredFrontBars != MenuManager.Bar.None)
            MenuManager.Instance.MoveBarToFront(RequiredFrontBars);
        AnyMenuShowed();
    }

    // Starts hiding; the menu deactivates itself and calls RaiseHideFinished when it is hidden.
    public virtual void Hide()
    {
        isShowing = false;
        isHiding = true;
        if (RequiredFrontBars != MenuManager.Bar.None)
            MenuManager.Instance.MoveBarToBack(RequiredFrontBars);
    }

    // Called when the menu's show animation has finished.
    public virtual void ShowCompleted()
    {
    }

    // Called when the menu becomes the top menu again.
    public virtual void Focus()
    {
        transform.SetAsLastSibling();
    }

    public virtual void ShowFade()
    {
        if (FadeImage != null)
            FadeImage.DOFade(FadeAlpha, 0.1f);
    }

    public virtual void HideFade()
    {
        if (FadeImage != null)
            FadeImage.DOFade(0f, 0.1f);
    }

    public virtual void OnBackKeyPressed()
    {
        if (locked || !isShowing)
            return;

        fullscreenCloseButtonClicked.Invoke();
    }

    public void Lock()
    {
        locked = true;
    }

    public void Unlock()
    {
        locked = false;
    }

    public void RaiseMenuClosed()
    {
        RaiseMenuClosedWithOptions(CloseOptions.None);
    }

    public void RaiseMenuClosedWithOptions(CloseOptions options)
    {
        MenuClosed(this, options);
        AnyMenuClosed();
    }

    protected void RaiseHideFinished()
    {
        if (!isHiding)
            return;

        isHiding = false;
        HideFinished(this);
    }

    public virtual bool CanSaveState()
    {
        return true;
    }

    // How MenuManager presents this menu again when the map comes back after a battle: with the initializer (none: the
    // menu is not presented again), then the action; stopSavingState: the menus under this one are not kept.
    public virtual void SaveState(out Action<CommonMenu> initializer, out Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
    {
        initializer = null;
        actionAfterPresent = null;
        stopSavingState = false;
    }
}
