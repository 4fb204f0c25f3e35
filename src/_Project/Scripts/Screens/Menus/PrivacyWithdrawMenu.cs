/*
 * Asks the user to confirm withdrawing privacy consent. Yes withdraws through PrivacyManager and
 * reopens the accept menu in CloseMenuOnAccept mode, so consent can be given again and the menu
 * closes once it is. No, and the fullscreen close, reopen it in AlreadyAccepted mode without
 * changing consent. Both replace this window using HideTopMenu.
 */
#pragma warning disable 0649
using UnityEngine;

public class PrivacyWithdrawMenu : WindowMenu
{
    [SerializeField] private TextV2 title;
    [SerializeField] private TextV2 text1;
    [SerializeField] private TextV2 text2;
    [SerializeField] private TextV2 text3;
    [SerializeField] private GreenButton buttonYes;
    [SerializeField] private GreenButton buttonNo;

    protected override void Awake()
    {
        base.Awake();
        FullscreenCloseButtonClicked.AddListener(OnFullscreenCloseButtonClicked);

        title.text = LocalizationManager.Instance.Get("privacy.withdrawConsent");
        text1.text = LocalizationManager.Instance.Get("privacy.youGiven");
        text2.text = LocalizationManager.Instance.Get("privacy.withdrawNote");
        text3.text = LocalizationManager.Instance.Get("privacy.areYouSure");

        buttonYes.Text.text = LocalizationManager.Instance.Get("gui.btn.yes");
        buttonYes.onClick.AddListener(Yes);

        buttonNo.Text.text = LocalizationManager.Instance.Get("gui.btn.no");
        buttonNo.onClick.AddListener(No);
    }

    private void OnFullscreenCloseButtonClicked()
    {
        // Closing the window counts as declining, so it takes the same path as the No button.
        No();
    }

    private void No()
    {
        MenuManager.Instance.Present<PrivacyAcceptMenu>(m =>
            m.Init(PrivacyAcceptMenu.Mode.AlreadyAccepted),
            MenuManager.PresentMenuOptions.HideTopMenu
        );
    }

    private void Yes()
    {
        PrivacyManager.Instance.WithdrawConsent();
        // Consent is withdrawn before the accept menu is presented, so the menu's Init reads the
        // new privacy state when it sets the toggle.
        MenuManager.Instance.Present<PrivacyAcceptMenu>(m =>
            m.Init(PrivacyAcceptMenu.Mode.CloseMenuOnAccept),
            MenuManager.PresentMenuOptions.HideTopMenu
        );

    }
}
