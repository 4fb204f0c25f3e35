/*
 * One inbox entry for a friend's fuel gift or fuel ask. Init stores the mode and friend and fills
 * the texts, button label and picture. A button click is forwarded to InboxMenu through
 * ButtonClicked, carrying the panel itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InboxMenuPanelFuel : InboxMenuPanel
{
	[SerializeField] private FbUserPicture fbUserPicture;
	[SerializeField] private TextV2 textTop;
	[SerializeField] private TextV2 textBottom;
	[SerializeField] private GreenButton button;

	public FbRequests.RequestMode RequestMode { get; private set; }
	public FbFriend FbFriend { get; private set; }
	/// <summary>
	/// Starts with an empty handler so invoking it never needs a null check.
	/// </summary>
	public event Action<InboxMenuPanelFuel> ButtonClicked = a => { };
	public Button Button { get { return button; } }
	public override PanelTypeEnum PanelType { get { return PanelTypeEnum.Fuel; } }


	private void Awake()
	{
		button.onClick.AddListener(OnButtonClicked);
	}

	public void Init(FbRequests.RequestMode mode, FbFriend fbFriend)
	{
		RequestMode = mode;
		FbFriend = fbFriend;

		string top;
		string bottom;
		// Any mode other than SendFuel is shown as an ask; the friend's name is passed as the
		// format argument of the localized text.
		if (mode == FbRequests.RequestMode.SendFuel)
		{
			top = LocalizationManager.Instance.Get("menu.Inbox.GotGift");
			bottom = string.Format(LocalizationManager.Instance.Get("menu.Inbox.SentYouFuel"), fbFriend.Name);
		}
		else
		{
			top = LocalizationManager.Instance.Get("menu.Inbox.NeedHelp");
			bottom = string.Format(LocalizationManager.Instance.Get("menu.Inbox.AskedFuel"), fbFriend.Name);
		}

		textTop.text = top;
		textBottom.text = bottom;

		// The label is the send text only for AskFuel and the accept text for every other mode.
		button.Text.text = LocalizationManager.Instance.Get(
			mode == FbRequests.RequestMode.AskFuel
				? "gui.btn.send"
				: "menu.Inbox.Accept");

		fbUserPicture.Init(fbFriend.Id);
	}

	private void OnButtonClicked()
	{
		ButtonClicked(this);
	}

	public void SetButtonActive(bool active)
	{
		Disabler.SetUIElementGrayscale(button.transform, !active);
	}
}
