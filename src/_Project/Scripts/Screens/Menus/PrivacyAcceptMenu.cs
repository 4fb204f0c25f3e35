/*
 * Shows the privacy consent window and drives its behaviour by a Mode set through Init. Awake
 * localizes every text and wires the toggle, OK, policy link and withdraw buttons once. Init must
 * then run to pick the mode, which decides whether the withdraw section or the OK button is
 * visible and whether the toggle can be changed. Checking the toggle ungrays OK, and pressing OK
 * records acceptance with PrivacyManager, then locks or closes the menu depending on the mode.
 * SaveState returns an initializer that re-runs Init with the current mode when the menu is
 * restored.
 */
#pragma warning disable 0649
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using DG.Tweening.Core;

public class PrivacyAcceptMenu : WindowMenu
{
    public enum Mode
    {
        LockMenuOnAccept,       // menu left locked on accept
        CloseMenuOnAccept,      // menu getting close on accept 
        AlreadyAccepted, // menu getting open from profile menu
    }

    [SerializeField] private TextV2 topText;
    [SerializeField] private TextV2 bottomText;
    [SerializeField] private TextV2 textWithdrawConsent;

    [SerializeField] private GreenButton buttonOk;
    [SerializeField] private PrefabInstance prefabInstanceToggle;
    [SerializeField] private Button linkButton;

    [SerializeField] private GreenButton buttonWithdraw;

    [SerializeField] private RectTransform withdrawSection;
    /// <summary>
    /// Set only by Init; until then it holds the enum default, LockMenuOnAccept.
    /// </summary>
    private Mode mode;

    private Toggle toggle;

    /// <summary>
    /// Fetched from the prefab instance on first use and cached, so Awake and Init work on the same
    /// toggle.
    /// </summary>
    private Toggle Toggle
    {
        get { return toggle ?? (toggle = prefabInstanceToggle.GetInstance<Toggle>()); }
    }

    protected override void Awake()
    {
        base.Awake();
        FullscreenCloseButtonClicked.AddListener(OnFullscreenCloseButtonClicked);

        topText.text = LocalizationManager.Instance.Get("privacy.iConsent");
        bottomText.text = LocalizationManager.Instance.Get("privacy.boxAbove");
        textWithdrawConsent.text = LocalizationManager.Instance.Get("privacy.withdrawConsent");

        buttonOk.Text.text = LocalizationManager.Instance.Get("gui.btn.ok");
        buttonOk.onClick.AddListener(OnButtonClicked);

        var acceptText = Toggle.GetComponentInChildren<TextV2>();
        acceptText.text = LocalizationManager.Instance.Get("privacy.iAccept");
        // Moves the label 5 units left of its prefab position; Awake runs once, so the offset is
        // not applied twice.
        acceptText.rectTransform.SetAnchoredPosX(acceptText.rectTransform.anchoredPosition.x - 5);
        Toggle.onValueChanged.AddListener(OnToggleValueChanged);

        linkButton.onClick.AddListener(OnLinkButtonClicked);

        buttonWithdraw.onClick.AddListener(OnButtonWithdrawClicked);
        buttonWithdraw.Text.text = LocalizationManager.Instance.Get("privacy.withdraw");
    }

    private void OnLinkButtonClicked()
    {
        Application.OpenURL(PlatformConstants.PrivacyPolicy);
    }

    public void Init(Mode mode)
    {
        this.mode = mode;
        // Any state other than NeedAccept shows the box as checked. Assigning isOn raises
        // OnToggleValueChanged when the value changes, which keeps the OK button's gray state in
        // step.
        var isOn = PrivacyManager.Instance.PrivacyState != PrivacyManager.State.NeedAccept;
        Toggle.isOn = isOn;

        withdrawSection.gameObject.SetActive(mode == Mode.AlreadyAccepted);
        buttonOk.gameObject.SetActive(mode != Mode.AlreadyAccepted);

        // In AlreadyAccepted mode the toggle cannot be changed, so consent can only be withdrawn
        // through the withdraw button.
        Disabler.SetUIElementInteractableOrGrayscale(Toggle, mode != Mode.AlreadyAccepted, null);

    }


    public override void OnBackKeyPressed()
    {
        // While locked, for example after acceptance in LockMenuOnAccept mode, the back key does
        // nothing.
        if (Locked || !IsShowing)
            return;

        MenuManager.Instance.Present<QuitConfirmMenu>(null, MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
    }

    private void OnFullscreenCloseButtonClicked()
    {
        // Only AlreadyAccepted mode can be dismissed this way; the other modes leave the window
        // open until OK is pressed.
        if (mode == Mode.AlreadyAccepted)
            RaiseMenuClosed();
    }

    private void OnToggleValueChanged(bool isChecked)
    {
        buttonOk.IsGray = !isChecked;
    }

    private void OnButtonClicked()
    {
        // A gray OK button still receives clicks, so this guard blocks acceptance until the toggle
        // is checked.
        if (buttonOk.IsGray)
            return;

        PrivacyManager.Instance.Accept();

        // AlreadyAccepted hides the OK button in Init, so neither branch has to handle it.
        if (mode == Mode.LockMenuOnAccept)
            Lock();
        else if (mode == Mode.CloseMenuOnAccept)
            RaiseMenuClosed();
    }

    private void OnButtonWithdrawClicked()
    {
        MenuManager.Instance.Present<PrivacyWithdrawMenu>(null, MenuManager.PresentMenuOptions.HideTopMenu);
    }

    public override void SaveState(out Action<CommonMenu> initializer, out Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
    {
        // The lambda captures this menu's mode, so the restored instance comes back in the same
        // mode.
        initializer = m =>
        {
            var privacyMenu = (PrivacyAcceptMenu) m;
            privacyMenu.Init(mode);
        };

        actionAfterPresent = null;

        stopSavingState = true;
    }
}
