/*
 * Shows the defeat screen after a battle and lets the player retry or return to the map. Awake
 * resolves the prefab instances and builds the retry buttons controller, and OnEnable and
 * OnDisable subscribe and unsubscribe that controller. Init must run before Show. Init records
 * whether the battle was a campaign battle, logs a campaign loss, may add a link hint and passes
 * the stamina cost to the controller. Show fills the texts, hides every element and starts a
 * coroutine that reveals them in half-second steps. Hide removes the fuel bar, deactivates the
 * object and raises the hide-finished event.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DefeatMenu : CommonMenu
{
	[SerializeField]
	private TextV2 textLevelName;

	[SerializeField]
	private Image imageDefeat;

	[SerializeField]
	private HorizontalLayoutGroup buttonsGroup;

	[SerializeField]
	private Button buttonMap;

	[SerializeField]
	private TextV2 textButtonMap;

	[SerializeField]
	private PrefabInstance missionComplexityText;

	[SerializeField]
	private RectTransform linkHintHolder;

	[SerializeField]
	private LinkHint linkMenuPrefab;

	[SerializeField]
	private PrefabInstance retryStaminaButtonHolder;

	[SerializeField]
	private PrefabInstance retryVideoButtonHolder;

	private bool isCampaign;

	private MissionComplexityText complexityTextInstance;

	private RetryStaminaButton retryStaminaButton;

	private RetryVideoButton retryVideoButton;

	private RetryButtonsController retryButtonsController;

	protected override void Awake()
	{
		base.Awake();
		complexityTextInstance = missionComplexityText.GetInstance<MissionComplexityText>();
		buttonMap.onClick.AddListener(OnButtonMapClicked);
		retryStaminaButton = retryStaminaButtonHolder.GetInstance<RetryStaminaButton>();
		retryVideoButton = retryVideoButtonHolder.GetInstance<RetryVideoButton>();
		// The controller is built in Awake because Unity runs Awake before OnEnable on the same
		// object, so Subscribe always finds it.
		retryButtonsController = new RetryButtonsController(retryStaminaButton, retryVideoButton, this);
	}

	private void OnEnable()
	{
		retryButtonsController.Subscribe();
	}

	private void OnDisable()
	{
		retryButtonsController.Unsubscribe();
	}

	public void Init(bool isCampaign)
	{
		this.isCampaign = isCampaign;
		MissionInfo mission = GameController.Settings.Mission;
		// Side missions (IsAdditional) cost the side-battle stamina amount, and all other missions
		// cost the main battle amount.
		int staminaSpend = (!mission.IsAdditional) ? WebConfigParams.Instance.StaminaSpendBattle : WebConfigParams.Instance.StaminaSpendSideBattle;
		if (isCampaign)
		{
			// The loss is stored with the left team base health as a whole percent, and the cast
			// truncates, so 37.8 becomes 37.
			MissionsStorage.Instance.AddMissionLoss(mission.Id, (int)GameController.Instance.LeftTeam.Base.HealthPoints.CurrentInPercent);
		}
		LinkHint.HintTypeData nextLinkHint = TipsManager.Instance.GetNextLinkHint(LinkHint.HintCategory.defeat);
		// If no hint is returned, the holder stays empty, but the coroutine still activates it at
		// the end.
		if (nextLinkHint != null)
		{
			// Passing false for worldPositionStays places the hint by the holder's local layout
			// instead of keeping its prefab world position.
			LinkHint linkHint = Object.Instantiate(linkMenuPrefab, linkHintHolder, false);
			linkHint.Init(nextLinkHint.HintDataType);
		}
		retryButtonsController.Init(staminaSpend, isCampaign);
	}

	public override void Show()
	{
		base.Show();
		// isCampaign comes from the last Init call, so Show reads stale state if Init was skipped.
		if (isCampaign)
		{
			MenuManager.Instance.ShowBar(MenuManager.Bar.FuelBar);
			MissionInfo mission = GameController.Settings.Mission;
			int id = mission.Id;
			textLevelName.text = LocalizationManager.Instance.Get("mission.id" + id);
			complexityTextInstance.InitForMission(mission, MissionComplexityText.Format.BattleMenus);
		}
		else
		{
			textLevelName.text = string.Empty;
			complexityTextInstance.SetActive(false);
		}
		textButtonMap.text = LocalizationManager.Instance.Get("gui.btn.map");
		// Every element is hidden first so the coroutine can reveal them in order, even those Init
		// or the branch above just set up.
		HideElements();
		StartCoroutine(CoAnimations());
	}

	public override void Hide()
	{
		base.Hide();
		MenuManager.Instance.DisableBar(MenuManager.Bar.FuelBar);
		// Deactivating the GameObject stops its running coroutines, so reveal steps still pending
		// when Hide runs never happen.
		base.gameObject.SetActive(false);
		RaiseHideFinished();
	}

	private void HideElements()
	{
		textLevelName.gameObject.SetActive(false);
		complexityTextInstance.SetActive(false);
		imageDefeat.gameObject.SetActive(false);
		buttonsGroup.gameObject.SetActive(false);
		linkHintHolder.gameObject.SetActive(false);
	}

	/// <summary>
	/// Reveal timing for a campaign battle: the name and complexity appear at 0.5s, the defeat
	/// image and sound at 1.0s, the buttons at 1.5s and the hint at 2.0s. Outside the campaign each
	/// step comes 0.5s earlier, with no name.
	/// </summary>
	private IEnumerator CoAnimations()
	{
		yield return new WaitForSeconds(0.5f);
		if (isCampaign)
		{
			textLevelName.gameObject.SetActive(true);
			complexityTextInstance.SetActive(true);
			yield return new WaitForSeconds(0.5f);
		}
		imageDefeat.gameObject.SetActive(true);
		SoundManager.Instance.TryPlayOn(delegate(SoundsBattle m)
		{
			m.PlayBattleLose();
		});
		yield return new WaitForSeconds(0.5f);
		buttonsGroup.gameObject.SetActive(true);
		// The retry buttons are refreshed only once their group is active.
		retryButtonsController.UpdateButtons();
		yield return new WaitForSeconds(0.5f);
		linkHintHolder.gameObject.SetActive(true);
	}

	private void OnButtonMapClicked()
	{
		GameController.Instance.ExitFromBattle(false, true, null);
	}
}
