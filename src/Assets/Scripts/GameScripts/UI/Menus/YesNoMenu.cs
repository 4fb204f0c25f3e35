/*
 * Base window for yes/no questions. Subclasses supply the texts through SetTexts, which Show calls
 * after localizing the button labels, and they handle the three answers. Every button callback is
 * ignored while the window is locked or not showing.
 */
using UnityEngine;
using UnityEngine.UI;

// A window asking a question, answered with its Yes and No buttons.
public abstract class YesNoMenu : WindowMenu
{
    [SerializeField] private TextV2 description;
    [SerializeField] private GreenButton buttonYes;
    [SerializeField] private GreenButton buttonNo;

    protected TextV2 Description { get { return description; } }

    protected override void Awake()
    {
        base.Awake();

        // Listeners are added once in Awake, not on each Show.
        buttonYes.onClick.AddListener(OnButtonYesClicked);
        buttonNo.onClick.AddListener(OnButtonNoClicked);
    }

    public override void Show()
    {
        base.Show();

        buttonYes.Text.text = Localize("gui.btn.yes");
        buttonNo.Text.text = Localize("gui.btn.no");
        // SetTexts runs last, so a subclass can overwrite the button labels set just above.
        SetTexts();
    }

    protected override void OnButtonCloseClicked()
    {
        if (Locked || !IsShowing)
            return;

        // The subclass reacts to closing before the base close handling runs.
        OnClickClose();
        base.OnButtonCloseClicked();
    }

    private void OnButtonYesClicked()
    {
        if (!Locked && IsShowing)
            OnClickYes();
    }

    private void OnButtonNoClicked()
    {
        if (!Locked && IsShowing)
            OnClickNo();
    }

    protected abstract void SetTexts();
    protected abstract void OnClickClose();
    protected abstract void OnClickNo();
    protected abstract void OnClickYes();
}
