/*
 * Fills the menu from a CrossPromoQuest and forwards both button taps to it before closing. Awake
 * sets the "later" label and the button listeners once, while Init supplies the quest's own texts.
 * Show then tells the quest the menu was seen, so Init has to run before Show.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Offers the player another game of the studio.
/// </summary>
public class CrossPromoMenu : CommonMenu
{
    [SerializeField] private TextV2 caption;
    [SerializeField] private TextV2 description;
    [SerializeField] private Button buttonOpen;
    [SerializeField] private Button buttonLater;
    [SerializeField] private TextV2 textOpen;
    [SerializeField] private TextV2 textLater;

    private CrossPromoQuest quest;

    protected override void Awake()
    {
        base.Awake();

        buttonOpen.onClick.AddListener(OnButtonOpenClicked);
        buttonLater.onClick.AddListener(OnButtonLaterClicked);

        textLater.text = LocalizationManager.Instance.Get("gui.menu.crosspromo.later");
    }

    public void Init(CrossPromoQuest quest)
    {
        this.quest = quest;

        caption.text = quest.GetTitle();
        description.text = quest.GetDescription();
        textOpen.text = quest.GetButtonText();
    }

    public override void Show()
    {
        base.Show();

        quest.MenuShowed();
    }

    private void OnButtonOpenClicked()
    {
        quest.OpenLink();
        // Each button reports to the quest first, then raises the close event.
        RaiseMenuClosed();
    }

    private void OnButtonLaterClicked()
    {
        quest.ShowLater();
        RaiseMenuClosed();
    }
}
