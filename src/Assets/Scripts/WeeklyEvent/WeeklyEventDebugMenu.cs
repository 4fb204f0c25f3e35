/*
 * Debug panel for weekly events. It toggles fake server communication and a fake error message,
 * shows and edits the fake current or next event, and runs text commands typed into inputCommands.
 * Settings live in Settings.Instance.LocalSave and in WECommunicationFake's static state, and
 * Refresh copies them back into the controls after changes. The Save button parses the command
 * line; an empty or unrecognised command instead saves the fake-communication toggle and clears
 * the RewardByTop event and the server state. The info buttons only pre-fill an EventInfo command,
 * which the user completes with a value and applies with Save.
 */
using UnityEngine;
using UnityEngine.UI;
using PRILEVIO.WeeklyEvent.ConfigReaders;
using System;
using System.Globalization;


public class WeeklyEventDebugMenu : MonoBehaviour 
{
	/// <summary>
	/// Second word of an EventInfo command; a word that does not parse becomes None and edits
	/// nothing.
	/// </summary>
	enum EventInfoOptions
    {
        None,

        Start, //h
        Inactive, //h
        End, //h
        Type //enum
    }

    /// <summary>
    /// Which fake event the editor shows; None hides the editor.
    /// </summary>
    enum InfoButtonTypes
    {
        None,
        Current,
        Next
    }


	[SerializeField]
	UnityEngine.UI.Toggle toggleFakeCommunication;



	[SerializeField]
	private UnityEngine.UI.Toggle toggleFakeError;

	[SerializeField]
	private UnityEngine.UI.InputField inputCommands;

	[SerializeField]
	private UnityEngine.UI.InputField inputError;


	[SerializeField]
	private UnityEngine.UI.Button buttonSave;

	[SerializeField]
	private UnityEngine.UI.Button buttonClose;

	[SerializeField]
	private UnityEngine.UI.Button buttonCurrent;

	[SerializeField]
	private UnityEngine.UI.Button buttonNext;

	[SerializeField]
	private UnityEngine.UI.Button infoStart;

	[SerializeField]
	private UnityEngine.UI.Button infoInactive;

	[SerializeField]
	private UnityEngine.UI.Button infoEnd;

	[SerializeField]
	private UnityEngine.UI.Button infoEvent;


	[SerializeField]
	private UnityEngine.UI.Text infoIdLabel;

	[SerializeField]
	private UnityEngine.UI.Text  infoStartLabel;

	[SerializeField]
	private UnityEngine.UI.Text infoInactiveLabel;

	[SerializeField]
	private UnityEngine.UI.Text infoEndLabel;

	[SerializeField]
	private UnityEngine.UI.Text infoEventLabel;


	[SerializeField]
	private UnityEngine.Transform editEventInfo;

	InfoButtonTypes currentInfoButtonType = InfoButtonTypes.None;


	private void Awake()
	{
		buttonSave.onClick.AddListener(Save);
		buttonClose.onClick.AddListener(Close);
		infoStart.onClick.AddListener(() => SetInfoCommand(EventInfoOptions.Start));
		infoInactive.onClick.AddListener(() => SetInfoCommand(EventInfoOptions.Inactive));
		infoEnd.onClick.AddListener(() => SetInfoCommand(EventInfoOptions.End));
		infoEvent.onClick.AddListener(() => SetInfoCommand(EventInfoOptions.Type));
        // Creates the fake state if it is absent, because the button lambdas and RefreshEventInfo
        // read State without a null check.
        if(WECommunicationFake.State == null)
        {
            WECommunicationFake.ValidateState();
        }

        buttonCurrent.onClick.AddListener(() => EventClicked(InfoButtonTypes.Current, WECommunicationFake.State.Current));
        buttonNext.onClick.AddListener(() => EventClicked(InfoButtonTypes.Next, WECommunicationFake.State.Next));

		toggleFakeError.onValueChanged.AddListener(OnToggleFakeErrorChanged);
	}

	private void OnEnable()
	{
		Refresh();
	}

    void EventClicked(InfoButtonTypes typeToSet, WeeklyEvent.EventInfo info)
    {
        // Clicking the button that is already selected closes the editor; clicking the other one
        // switches to it.
        if(currentInfoButtonType == typeToSet)
        {
            currentInfoButtonType = InfoButtonTypes.None;
        }
        else
        {
            currentInfoButtonType = typeToSet;
        }
        RefreshEventInfo();
    }

	void SetInfoCommand(EventInfoOptions t)
	{
		// Leaves a trailing space so the value can be typed straight after it, as in "EventInfo
		// Start " followed by "-2".
		inputCommands.text = $"EventInfo {t} ";
	}

	void Refresh()
	{
		toggleFakeCommunication.isOn = Settings.Instance.LocalSave.WeeklyEventFakeCommunication;
		// A non-empty saved error means the fake error is on.
		toggleFakeError.isOn = !String.IsNullOrEmpty(Settings.Instance.LocalSave.WeeklyEventFakeError);

		if(toggleFakeError.isOn)
			inputError.text = Settings.Instance.LocalSave.WeeklyEventFakeError;

		RefreshEventInfo();
	}

	void OnToggleFakeErrorChanged(bool v)
	{
		// Turning the toggle on with empty error text saves an empty string, so the following
		// Refresh switches the toggle back off.
		Settings.Instance.LocalSave.WeeklyEventFakeError = v ? inputError.text : string.Empty;
		Refresh();
	}

	void RefreshEventInfo()
	{
        if(currentInfoButtonType == InfoButtonTypes.None)
        {
            editEventInfo.gameObject.SetActive(false);
            return;
        }
        else
        {
		    editEventInfo.gameObject.SetActive(true);
        }

        // Anything but Current shows Next; None has already returned above.
        WeeklyEvent.EventInfo info = currentInfoButtonType == InfoButtonTypes.Current ? WECommunicationFake.State.Current : WECommunicationFake.State.Next;
        DateTime now = ConfigAndDateLoader.Instance.NTPBasedDate;

		infoIdLabel.text =  info.ID.ToString();
		// Hours from now to each moment, with two decimals, negative once the moment has passed: a
		// start 90 minutes ahead shows 1.50.
		infoStartLabel.text = (TimeUtils.ConvertToDateTime(info.Start) - now).TotalHours.ToString("N2", CultureInfo.InvariantCulture);
		infoInactiveLabel.text = (TimeUtils.ConvertToDateTime(info.Inactive) - now).TotalHours.ToString("N2", CultureInfo.InvariantCulture);
		infoEndLabel.text = (TimeUtils.ConvertToDateTime(info.End) - now).TotalHours.ToString("N2", CultureInfo.InvariantCulture);
		infoEventLabel.text = info.EventType.ToString();

	}

	void Save()
	{
        // Splits on spaces and drops empty pieces, so repeated spaces between words are accepted.
        string[] s = inputCommands.text.Split(new string[]{" "}, StringSplitOptions.RemoveEmptyEntries);

        if(s.Length > 0)
        {
            // "Score N" replaces the personal score with a fresh one for the active event and
            // applies N. Each command expects its argument words to be present and numeric where
            // parsed; int.Parse and the indexing throw otherwise.
            if(s[0].Equals("Score",StringComparison.InvariantCultureIgnoreCase))
            {
                WeeklyEventManager.Instance.PersonalScore = WeeklyEventManager.Instance.CreateScoreForActiveEvent();
                WeeklyEventManager.Instance.PersonalScore.ApplyScore(int.Parse(s[1]));
                WarningMessageManager.Instance.ShowMessage("Saved", 0.5f);
                return;
            }
            else
            if(s[0].Equals("RewardByTop",StringComparison.InvariantCultureIgnoreCase))
            {
                WeeklyEventManager.Instance.EventIdForGiveRewardByTop = int.Parse(s[1]);
                WarningMessageManager.Instance.ShowMessage("Saved", 0.5f);
                return;
            }
            else
            if(s[0].Equals("Fail",StringComparison.InvariantCulture))
            {
                WECommunicationFake.CommandToFail = EnumUtils.TryParse<WECommunicationFake.FakeCommand.CommandTypes>(s[1], WECommunicationFake.FakeCommand.CommandTypes.None, ignoreCase:true);
                WarningMessageManager.Instance.ShowMessage("Saved", 0.5f);
                return;
            }
            else
            if(s[0].Equals("EventInfo", StringComparison.InvariantCulture))
            {
                EventInfoOptions option = EnumUtils.TryParse<EventInfoOptions>(s[1], EventInfoOptions.None, ignoreCase:true);
                // Edits whichever event the editor shows, which is Next when the editor is closed;
                // the server state is cleared first.
                WeeklyEvent.EventInfo info = currentInfoButtonType == InfoButtonTypes.Current ? WECommunicationFake.State.Current : WECommunicationFake.State.Next;
                WeeklyEventManager.Instance.SetServerState(null);

                switch (option)
                {
                    case EventInfoOptions.Start:
                        // The new time is now plus the given hours, stored as a Unix timestamp:
                        // "EventInfo End 24" ends the event a day from now.
                        info.Start = TimeUtils.ConvertToUnixTimestamp(ConfigAndDateLoader.Instance.NTPBasedDate + TimeSpan.FromHours(double.Parse(s[2], CultureInfo.InvariantCulture)));
                        break;
                    case EventInfoOptions.Inactive:
                        info.Inactive = TimeUtils.ConvertToUnixTimestamp(ConfigAndDateLoader.Instance.NTPBasedDate + TimeSpan.FromHours(double.Parse(s[2], CultureInfo.InvariantCulture)));
                        break;
                    case EventInfoOptions.End:
                        info.End = TimeUtils.ConvertToUnixTimestamp(ConfigAndDateLoader.Instance.NTPBasedDate + TimeSpan.FromHours(double.Parse(s[2], CultureInfo.InvariantCulture)));
                        break;
                    case EventInfoOptions.Type:
                        // Unknown type names become None.
                        info.EventType = EnumUtils.TryParse<WeeklyEvent.EventTypes>(s[2], WeeklyEvent.EventTypes.None, ignoreCase:true);
                        break;
                }

                Refresh();

                WarningMessageManager.Instance.ShowMessage("Saved", 0.5f);


                return;
            }
            
        }
		// Reached for empty input or for any other first word.
		Settings.Instance.LocalSave.WeeklyEventFakeCommunication = toggleFakeCommunication.isOn;
		WeeklyEventManager.Instance.EventIdForGiveRewardByTop = null;
		WeeklyEventManager.Instance.SetServerState(null);

		Refresh();
		WarningMessageManager.Instance.ShowMessage("Saved", 0.5f);
	}



	void Close()
	{
		Destroy(gameObject);
	}
}
