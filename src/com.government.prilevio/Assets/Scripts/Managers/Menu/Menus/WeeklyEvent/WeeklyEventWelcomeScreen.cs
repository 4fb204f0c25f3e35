/*
 * Welcome window for the Christmas event. Awake localises its texts, wires the OK button and the
 * fullscreen close to closing the menu, and wires the go-to-event button to present
 * WeeklyEventMenu with all other menus hidden. Show records this presentation in
 * WeeklyEventManager. When the event is active, Show also swaps the OK button and first text for
 * the go-to-event button and second text.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;

public class WeeklyEventWelcomeScreen : WindowMenu
{
    [SerializeField] private Button buttonOk;
    [SerializeField] private TextV2 buttonOkText;
    [SerializeField] private TextV2 title;
    [SerializeField] private TextV2 text1;
    [SerializeField] private TextV2 eventInfo;
    [SerializeField] private TextV2 text2;
    [SerializeField] private Button buttonGoToEvent;
    [SerializeField] private TextV2 buttonGoToEventText;

    protected override void Awake()
    {
        base.Awake();

        buttonOk.onClick.AddListener(RaiseMenuClosed);

        buttonOkText.text = LocalizationManager.Instance.Get("gui.btn.ok");
        title.text = LocalizationManager.Instance.Get("weeklyevent.menu.Xmas");
        eventInfo.text = LocalizationManager.Instance.Get("weeklyevent.menu.XmasInfo");
        text1.text = LocalizationManager.Instance.Get("weeklyevent.welcomeScreen.text1");
        text2.text = LocalizationManager.Instance.Get("weeklyevent.welcomeScreen.text2");
        buttonGoToEventText.text = LocalizationManager.Instance.Get("weeklyevent.welcomeScreen.goToEventButtonText");

        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        
        buttonGoToEvent.onClick.AddListener(() => 
        {
            MenuManager.Instance.Present<WeeklyEventMenu>(null, MenuManager.PresentMenuOptions.HideAllMenus);
        });
    }

    public override void Show()
    {
        base.Show();
        // Records the presentation date from the NTP-based date rather than the device clock,
        // increments the presentation count and stores a presentation version of 10.
        WeeklyEventManager.Instance.LastScreenPresentationDate = ConfigAndDateLoader.Instance.NTPBasedDate.Date;
        WeeklyEventManager.Instance.PresentationsAmount++;
        WeeklyEventManager.Instance.LastScreenPresentationVersion = 10;

        // Only the active state changes the layout. In any other state, the elements keep whatever
        // visibility they already have.
        if(WeeklyEventManager.Instance.EventData.EventState == WeeklyEventData.EventStates.Active)
        {
            buttonOk.gameObject.SetActive(false);
            buttonGoToEvent.gameObject.SetActive(true);
            text1.gameObject.SetActive(false);
            text2.gameObject.SetActive(true);
        }
    }
}
