/*
 * Congratulates the player on finishing the active set and shows its earned and maximum stars.
 * Show records that this menu was shown for the set. The OK button closes the menu and presents
 * the set-select menu through its Init(true). Hide fades the canvas group out over ShowTime, and
 * only then deactivates the object and raises HideFinished.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SetCompletedMenu : CommonMenu
{
    [SerializeField]
    CanvasGroup canvasGroup;
    [SerializeField]
    RawImage fadeImage;
    [SerializeField]
    TextV2 caption0;
    [SerializeField]
    TextV2 caption1;
    [SerializeField]
    Button buttonOk;
    [SerializeField]
    TextV2 textOk;
    [SerializeField]
    TextV2 barText;

    protected override void Awake()
    {
        base.Awake();

        buttonOk.onClick.AddListener(OnButtonOkClicked);
    }

    public override void ShowFade()
    {
        if (fadeImage != null)
        {
            // Fades the backdrop to 60% opacity over 0.1 s; HideFade fades it back to transparent.
            fadeImage.DOFade(0.6f, 0.1f);
        }
    }

    public override void HideFade()
    {
        if (fadeImage != null)
        {
            fadeImage.DOFade(0.0f, 0.1f);
        }
    }

    public override void Show()
    {
        base.Show();
        ShowFade();
        canvasGroup.alpha = 1.0f;
        int setNumber = SetManager.Instance.ActiveSet;
        int earnedStars = MissionsStorage.Instance.GetEarnedStars(setNumber);
        int maxStars = MissionsStorage.Instance.GetMaxStars(setNumber);
        // Displays, for example, "7/9" when 7 of the set's 9 stars are earned.
        barText.text = string.Format("{0}/{1}", earnedStars, maxStars);
        SetManager.Instance.MarkSetCompletedMenuAsShowed(setNumber);
        caption0.text = LocalizationManager.Instance.Get("gui.menu.setcompleted.congratulations");
        caption1.text = string.Format(LocalizationManager.Instance.Get("gui.menu.setcompleted.locationcleared"), SetManager.Instance.ActiveSet);
        textOk.text = LocalizationManager.Instance.Get("gui.btn.ok");
    }

    public override void Hide()
    {
        base.Hide();
        // Alpha is reset to full before the fade, so the fade-out always starts from fully
        // visible.
        canvasGroup.alpha = 1.0f;
        canvasGroup.DOFade(0.0f, ShowTime).OnComplete(delegate()
        {
            gameObject.SetActive(false);
            RaiseHideFinished();
        });
        HideFade();
    }

    void OnButtonOkClicked()
    {
        RaiseMenuClosed();
        MenuManager.Instance.Present<SetSelectMenu_v2>(delegate(SetSelectMenu_v2 m)
        {
            m.Init(true);
        });
    }
}
