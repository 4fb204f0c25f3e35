/*
 * Singleton that owns the roulette's reward table, the reward chosen for the next spin, a random
 * angle offset and the last launch date. It decides from these and from earned stars whether the
 * feature is available. Config loading, star changes, date changes, reward selection and clearing
 * all re-run that check, and a real change resets the roulette quest and raises
 * FeatureAvailableChanged. The pending reward and the last launch date are saved through the
 * server saver and loaded from the server loader, so a spin that has not been claimed survives a
 * reload.
 */
using System;
using System.Collections.Generic;

public class RouletteManager : CommonReader, SaveGame.ISaveable
{
	public const DropManager.RandomSeed RandomSeed = DropManager.RandomSeed.Roulette;

	public const int UndefinedID = -1;

	/// <summary>
	/// The wheel has this many equal segments of 30 degrees. LoadItems rejects a reward table of
	/// any other size.
	/// </summary>
	private const int SegmentsCount = 12;
	
	private static RouletteManager instance = new RouletteManager("roulette_");

	public PossibleRewards RewardsConfig { get; private set; }

	public int NextWinRewardID { get; private set; }
	/// <summary>
	/// Offset in degrees added to the landing angle, drawn from -12 to 12. That keeps it inside the
	/// 15-degree half-segment around the segment centre.
	/// </summary>
	private float NextWinRewardRandomDelta { get; set; }
	
	public DateTime? LastLaunchDate { get; private set; }
	
	public bool IsFeatureAvailable { get; private set; }
	
	public event Action FeatureAvailableChanged = delegate {  };

	private RouletteManager(string itemPrefix) : base(itemPrefix)
	{
	}

	public static RouletteManager Instance
	{
		get { return instance; }
	}

	/// <summary>
	/// Creates the reward table and subscribes to config, star and date events. It must run before
	/// LoadItems, which uses RewardsConfig.
	/// </summary>
	public void Init()
	{
		RewardsConfig = new PossibleRewards("rouletteReward");
		RewardsConfig.Init(PossibleRewards.LoadMode.RewardWeightColumns);
		RewardsConfig.Generator = new PossibleRewards.SimpleRewardGenerator();

		ConfigAndDateLoader.Instance.NTPDateChanged += OnDateChanged;
		MissionsStorage.Instance.TotalEarnedStarsChanged += OnStarsChanged;
		ConfigAndDateLoader.Instance.Loaded +=  OnConfigLoaded;
	}

	private void OnConfigLoaded()
	{
		CheckFeatureAvailable();
	}

	private void OnStarsChanged(int oldTotalStars, int newTotalStars)
	{
		CheckFeatureAvailable();
	}

	private void OnDateChanged(DateTime date)
	{
		CheckFeatureAvailable();
	}

	/// <summary>
	/// The quest reset and the event fire only when availability actually flips, not on every
	/// trigger.
	/// </summary>
	private void CheckFeatureAvailable()
	{
		var previous = IsFeatureAvailable;
		var next = GetFeatureAvailable();

		if (previous == next)
			return;
		
		IsFeatureAvailable = next;
		SpecialQuestManager.Instance.RouletteQuest.ResetQuest();
		
		FeatureAvailableChanged();
	}

	private bool IsNextDayToLaunch()
	{
		var nowDayIndex = TimeManager.DayIndexByDate(TimeManager.Instance.LocalDate);
		// LastLaunchDate.Value throws when it is null. GetFeatureAvailable calls this only after a
		// null check.
		var lastLaunchDayIndex = TimeManager.DayIndexByDate(LastLaunchDate.Value);

		return nowDayIndex > lastLaunchDayIndex;
	}

	/// <summary>
	/// A pending reward keeps the feature available so it can still be claimed. Otherwise a spin is
	/// allowed once per local day, and only when the earned stars reach the unlock threshold.
	/// </summary>
	private bool GetFeatureAvailable()
	{
		var isRewardAvailable = NextWinRewardID != UndefinedID;
		if (isRewardAvailable)
			return true;
		
		if (LastLaunchDate != null && !IsNextDayToLaunch())
			return false;

		if (WebConfigParams.Instance.RouletteUnlockStrars > MissionsStorage.Instance.GetTotalEarnedStars())
			return false;

		return true;
	}
	
	public void SetLastLaunchNow()
	{
		LastLaunchDate = TimeManager.Instance.LocalDate;
		CheckFeatureAvailable();
	}

	public override void ClearLoadedItems()
	{
		RewardsConfig.ClearLoadedItems();
	}

	public override bool LoadItems(Dictionary<string, object> dict)
	{
		RewardsConfig.LoadItems(dict);

		if (RewardsConfig.Count != SegmentsCount) {
			throw new Exception("RouletteManager.RewardsConfig.Count != " + SegmentsCount);
		}
	
		return true;
	}

	/// <summary>
	/// ClearNextReward also re-runs the availability check before the loaded values arrive.
	/// </summary>
	void SaveGame.ISaveable.CleanupBeforeOnLoad() {
		ClearNextReward();
		LastLaunchDate = null;
	}

	void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
	{
		NextWinRewardID = loaderServer.LoadItem("RouletteManager.NextWinRewardID", UndefinedID);
		NextWinRewardRandomDelta = loaderServer.LoadItem("RouletteManager.NextWinRewardRandomDelta", 0f);

		// LastLaunchDate is set only when a stored date exists. Otherwise it stays null from the
		// cleanup, which counts as never launched.
		if (loaderServer.LoadItem("RouletteManager.LastLaunchDate", out DateTime result, DateTime.MinValue))
		{
			LastLaunchDate = result;
		}
	}

	void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
	{
		saverServer.SaveItem("RouletteManager.NextWinRewardID", NextWinRewardID);
		saverServer.SaveItem("RouletteManager.NextWinRewardRandomDelta", NextWinRewardRandomDelta);

		if (LastLaunchDate != null)
		{
			saverServer.SaveItem("RouletteManager.LastLaunchDate", LastLaunchDate.Value);
		}
	}

	public void SelectNextReward()
	{
		// The availability check runs right after the ID is set. A pending reward makes the
		// feature available, and the offset is drawn afterwards.
		var result = RewardsConfig.GenerateOne(DropManager.RandomSeed.Roulette);
		NextWinRewardID = result.ID;
		CheckFeatureAvailable();
		
		DebugUtils.Log("Selected reward:", NextWinRewardID);
		NextWinRewardRandomDelta = DropManager.Instance.RandomFloat(-12, 12, DropManager.RandomSeed.Roulette);
	}

	public void ClearNextReward()
	{
		DebugUtils.Log();
		
		NextWinRewardID = UndefinedID;
		NextWinRewardRandomDelta = 0;
		CheckFeatureAvailable();
	}

	/// <summary>
	/// Worked example: reward ID 3 with 5 full rotations gives 12 - 3 = 9 parts, 5*12 + 9 = 69,
	/// then 69*30 + 15 = 2085 degrees plus the random offset. With 0 rotations it is 285 plus the
	/// offset.
	/// </summary>
	public float GetDestinationAngleForNextReward(int fullRotationsCount)
	{
		var roulettePartsCount = NextRewardIDToRotationParts();
		var absoluteParts = fullRotationsCount * SegmentsCount + roulettePartsCount;
		var destinationAngle = absoluteParts * (360f / SegmentsCount) + (360f / SegmentsCount / 2);
		destinationAngle += NextWinRewardRandomDelta;
		return destinationAngle;
	}

	private int NextRewardIDToRotationParts()
	{
		// Throws when no reward is pending, so callers must call SelectNextReward first.
		if (NextWinRewardID == UndefinedID) {
			throw new Exception("RouletteManager.NextRewardIDToRotationParts(): NextWinRewardID is UndefinedID");
		}

		return SegmentsCount - NextWinRewardID;
	}

	public int NextRewardIDToSegmentIndex()
	{
		if (NextWinRewardID == UndefinedID) {
			throw new Exception("RouletteManager.NextRewardIDToSegmentIndex(): NextWinRewardID is UndefinedID");
		}

		// Reward ID 1 maps to segment index 0.
		return NextWinRewardID - 1;
	}
}
