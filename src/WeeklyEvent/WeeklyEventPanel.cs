/*
 * One weekly event leaderboard row: Init fills the texts and colours the row by index parity, and
 * MarkAsMe restyles it as the player's own row, so MarkAsMe must come after Init, which resets the
 * flag and all colours. The button shows the row's battle deck, read from friends' results when a
 * Facebook id is set, otherwise from the top list at the row's index.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeeklyEventPanel : MonoBehaviour
{
	/// <summary>
	/// Values match panelIndex % 2, with -1 standing for the player's own unranked row.
	/// </summary>
	public enum PanelType
	{
		Me = -1,
		Even,
		Uneven
	}

	[SerializeField]
	private Image backgroundImage;

	[SerializeField]
	private TextV2 rankText;

	[SerializeField]
	private TextV2 levelText;

	[SerializeField]
	private TextV2 nickText;

	[SerializeField]
	private TextV2 bestText;

	[SerializeField]
	private TextV2 totalText;

	[SerializeField]
	private Button showBattleDeckButton;

	[SerializeField]
	private FbUserPicture picture;

	private int panelIndex;

	private bool isMe;

	private string fbid = string.Empty;

	public bool IsShowBattleDeckButtonEnabled
	{
		get
		{
			return this.showBattleDeckButton.interactable;
		}
		set
		{
			this.showBattleDeckButton.interactable = value;
		}
	}

	private void Awake()
	{
		this.showBattleDeckButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnShowBattleDeckButtonClicked));
	}

	private void OnShowBattleDeckButtonClicked()
	{
		// A row without a rank has no top-list entry to read a deck from.
		if (this.panelIndex == -1)
		{
			return;
		}
		// The local player's own row with a Facebook id shows no deck.
		if (this.isMe && !string.IsNullOrEmpty(this.fbid))
		{
			return;
		}
		int[] battleDeck = (!string.IsNullOrEmpty(this.fbid)) ? WeeklyEventManager.Instance.FbFriendsResults[FacebookManager.FbFriends.GetFriendById(this.fbid)].Deck : WeeklyEventManager.Instance.Top[this.panelIndex].Deck;
		// Only odd deck lengths from 3 to 13 are shown; 4 or 15 are rejected.
		if (battleDeck.Length < 3 || battleDeck.Length > 13 || battleDeck.Length % 2 == 0)
		{
			return;
		}
		MenuManager.Instance.Present<BattleDeckMenu>(delegate(BattleDeckMenu m)
		{
			Vector3[] array = new Vector3[4];
			(this.gameObject.transform as RectTransform).GetWorldCorners(array);
			Vector3 arrowPosition = m.transform.InverseTransformPoint((array[1] + array[2]) / 2f) + new Vector3(0f, -15f, 0f);
			m.Init(battleDeck, arrowPosition);
		}, MenuManager.PresentMenuOptions.None);
	}

	public void MarkAsMe()
	{
		this.isMe = true;
		this.backgroundImage.color = Colors.LBPanelColors[WeeklyEventPanel.PanelType.Me];
		Color32 color = Colors.LBPanelTextColors[WeeklyEventManager.Instance.EventData.EventType][Colors.LBPanelsTextColorsEnum.CommonMe];
		Color32 color2 = Colors.LBPanelTextColors[WeeklyEventManager.Instance.EventData.EventType][Colors.LBPanelsTextColorsEnum.TotalMe];
		this.rankText.color = color;
		this.levelText.color = color;
		this.nickText.color = color;
		this.bestText.color = color;
		this.totalText.color = color2;
	}

	public void Init(int panelIndex, string nick, int score)
	{
		// Used for the local player: the level comes from rank storage and the one score fills
		// both best and total.
		this.Init(panelIndex, RankStorage.Instance.PlayerLevel.ToString(), nick, score.ToString(), score.ToString());
	}

	public void Init(int panelIndex, string playerLevel, string nick, string best, string total, string playerFbid = null)
	{
		this.panelIndex = panelIndex;
		this.levelText.text = playerLevel;
		this.nickText.text = nick;
		this.bestText.text = ((!string.IsNullOrEmpty(best)) ? best : "0");
		this.totalText.text = ((!string.IsNullOrEmpty(total)) ? total : "0");
		this.isMe = false;
		if (!string.IsNullOrEmpty(playerFbid))
		{
			this.picture.gameObject.SetActive(true);
			this.picture.Init(playerFbid);
			this.fbid = playerFbid;
		}
		// Rank is shown one-based, e.g. index 0 shows 1, while -1 shows dots.
		this.rankText.text = ((panelIndex != -1) ? (panelIndex + 1).ToString() : ". . .");
		// C# remainder keeps the sign, so -1 maps to Me, 0 to Even and 3 to Uneven.
		this.backgroundImage.color = Colors.LBPanelColors[(WeeklyEventPanel.PanelType)(panelIndex % 2)];
		Color32 color = Colors.LBPanelTextColors[WeeklyEventManager.Instance.EventData.EventType][Colors.LBPanelsTextColorsEnum.CommonOther];
		Color32 color2 = Colors.LBPanelTextColors[WeeklyEventManager.Instance.EventData.EventType][Colors.LBPanelsTextColorsEnum.TotalOther];
		this.rankText.color = color;
		this.levelText.color = color;
		this.nickText.color = color;
		this.bestText.color = color;
		this.totalText.color = color2;
	}
}
