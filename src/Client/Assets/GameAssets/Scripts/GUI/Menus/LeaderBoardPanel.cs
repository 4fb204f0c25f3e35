using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Панель с инфой об игроке.
/// </summary>
public class LeaderBoardPanel : MonoBehaviour
{
	/// <summary>
	/// Even and Uneven match panelIndex % 2 for alternating rows. Me is -1, which is also -1 % 2.
	/// </summary>
	public enum PanelType
	{
		Me = -1,
		Even = 0,
		Uneven = 1
	}

	/// <summary>
	/// Панель фона.
	/// </summary>
	[SerializeField]
	private Image backgroundImage;

	/// <summary>
	/// Текст позиции в табличке.
	/// </summary>
	[SerializeField]
	private TextV2 rankText;

	/// <summary>
	/// Текст с ником игрока.
	/// </summary>
	[SerializeField]
	private TextV2 nickText;

	/// <summary>
	/// Текст лучшее.
	/// </summary>
	[SerializeField]
	private TextV2 bestText;

	/// <summary>
	/// Текст итогов.
	/// </summary>
	[SerializeField]
	private TextV2 totalText;

	/// <summary>
	/// Текст уровня игрока.
	/// </summary>
	[SerializeField]
	private TextV2 playerLevelText;

	/// <summary>
	/// Кнопка для открытия колоды лучшей битвы.
	/// </summary>
	[SerializeField]
	private Button showBattleDeckButton;

	private int panelIndex;

	/// <summary>
	/// Ссылка на панель колоды(если активна).
	/// </summary>
	private BattleDeckMenu battleDeckPanel;

	private void Awake()
	{
		showBattleDeckButton.onClick.AddListener(OnShowBattleDeckButtonClicked);
	}

	private void OnShowBattleDeckButtonClicked()
	{
		// Index -1 is the player's own row outside the top; it has no Top entry to read a deck
		// from.
		if (panelIndex == -1)
		{
			return;
		}
		int[] battleDeck = WeeklyEventManager.Instance.Top[panelIndex].Deck;
		// Only odd deck lengths from 3 to 13 open the deck menu (3, 5, … 13).
		if (battleDeck.Length < 3 || battleDeck.Length > 13 || battleDeck.Length % 2 == 0)
		{
			return;
		}
		MenuManager.Instance.Present<BattleDeckMenu>(delegate(BattleDeckMenu m)
		{
			Vector3[] array = new Vector3[4];
			((RectTransform)gameObject.transform).GetWorldCorners(array);
			// This is the midpoint of the panel's top edge in the menu's local space, moved 15
			// units down.
			Vector3 localBottomLeft = m.transform.InverseTransformPoint((array[1] + array[2]) / 2f) + new Vector3(0f, -15f, 0f);
			m.Init(battleDeck, localBottomLeft);
		});
	}

	/// <summary>
	/// Инициализировать панель данными из параметров.
	/// </summary>
	/// <param name="isItCurrentPlayer">Если установлено значение <c>true</c> - текущий игрок.</param>
	/// <param name="panelIndex">Номер позиции игрока.</param>
	/// <param name="nick">Его ник.</param>
	/// <param name="rank">Его уровень.</param>
	/// <param name="best">Лучшее.</param>
	/// <param name="total">Итог.</param>
	public void Init(bool isItCurrentPlayer, int panelIndex, string nick, string rank, string best, string total)
	{
		this.panelIndex = panelIndex;
		nickText.text = nick;
		// Empty values are shown as "0".
		bestText.text = (string.IsNullOrEmpty(best) ? "0" : best);
		totalText.text = (string.IsNullOrEmpty(total) ? "0" : total);
		playerLevelText.text = rank;
		// Rank is 1-based: index 0 shows "1", and -1 shows ". . .".
		rankText.text = ((panelIndex == -1) ? ". . ." : (panelIndex + 1).ToString());
		Color32 value;
		Color32 value2;
		if (isItCurrentPlayer)
		{
			backgroundImage.color = Colors.LBPanelColors[PanelType.Me];
			value = Colors.LBPanelTextColors[Colors.LBPanelsTextColorsEnum.GeneralMe];
			value2 = Colors.LBPanelTextColors[Colors.LBPanelsTextColorsEnum.TotalMe];
		}
		else
		{
			backgroundImage.color = Colors.LBPanelColors[(PanelType)(panelIndex % 2)];
			value = Colors.LBPanelTextColors[Colors.LBPanelsTextColorsEnum.GeneralOther];
			value2 = Colors.LBPanelTextColors[Colors.LBPanelsTextColorsEnum.TotalOther];
		}
		rankText.color = value;
		nickText.color = value;
		bestText.color = value;
		playerLevelText.color = value;
		totalText.color = value2;
		// The row activates itself only after all text and colours are set.
		gameObject.SetActive(true);
	}
}
