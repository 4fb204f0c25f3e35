/*
 * Singleton that reads per-set config (stars needed, exp per opened tile, reward string) and
 * tracks the active set and which sets were shown, had their completed menu shown or had their
 * reward claimed. The config side runs through ClearLoadedItems, which creates infos, then
 * LoadItems. The save side fills the three id lists in OnLoad and writes them in OnSave, all
 * through the server saver. CoChangeSet clears the cells and the map, redraws the new set over
 * several frames and then raises SetChanged. Init hooks save loading so claims are pruned against
 * current stars.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SetManager : CommonReader, SaveGame.ISaveable
{
	/// <summary>
	/// The empty default delegate lets SetChanged be raised with no subscribers.
	/// </summary>
	public event System.Action SetChanged = delegate { };

	public const int MaxSetCount = 8;
	public const int TutorialSetId = 2;

	private SortedList<int, SetInfo> infos;
	private int activeSet;
	private bool isViewedOnce;
	private List<int> showedSets;
	private List<int> showedSetCompletedMenu;
	private List<int> claimedRewardSets;
	private static readonly SetManager instance = new SetManager();
	public static SetManager Instance { get { return instance; } }

	private SetManager()
		: base(string.Empty)
	{
		// Only showedSets exists before loading. The other lists are created in OnLoad, and infos
		// in ClearLoadedItems.
		showedSets = new List<int>();
	}

	public static int VisibleSetCount
	{
		get { return MaxSetCount; }
	}

	public static Sprite GetSetBackground(SpriteHolder holder, int set)
	{
		return holder.GetSprite("set" + set);
	}

	private class SetInfo
	{
		public SetInfo(int id)
		{
			Id = id;
		}

		public int Id { get; private set; }
		public int Stars { get; set; }
		public int OpenedTileExp { get; set; }
		public string RewardStr { get; set; }
	}

	public bool IsViewedOnce
	{
		get { return isViewedOnce; }
	}

	public int ActiveSet
	{
		get {
			// 0 means no set was loaded yet; values above 8 are clamped back to 8.
			if (activeSet == 0)
				throw new System.InvalidOperationException("activeSet is 0");
			if (activeSet > VisibleSetCount)
				activeSet = VisibleSetCount;
			return activeSet;
		}
		private set
		{
			// Clamps only from above, e.g. 11 becomes 8.
			activeSet = value > VisibleSetCount ? VisibleSetCount : value;
		}
	}

	public IEnumerable<int> AllVisibleSetsIds
	{
		get
		{
			for (int setId = 1; setId <= VisibleSetCount; setId++)
				yield return setId;
		}
	}

	public IEnumerable<int> AvailableSets
	{
		get
		{
			// Lazy: stars are read when enumeration starts. With 30 stars and thresholds 0, 20 and
			// 40 for sets 1–3, it yields 1 and 2.
			var totalEarnedStars = MissionsStorage.Instance.GetTotalEarnedStars();

			for (int setId = 1; setId <= VisibleSetCount; setId++)
				if (totalEarnedStars >= GetStarsNeeded(setId))
					yield return setId;
		}
	}

	public void Init()
	{
		SaveGame.SaveGameService.Instance.LoadedMultiple += OnSaveGameLoaded;
	}

	private void OnSaveGameLoaded()
	{
		CheckRewardClaimedState();
	}

	public override void ClearLoadedItems()
	{
		// LoadItems adds into this list, and SortedList.Add throws on a duplicate id, so this must
		// run before each load.
		infos = new SortedList<int, SetInfo>();
	}

	public override bool LoadItems(Dictionary<string, object> dict)
	{
		// Reads set_1 to set_8 in order. The first missing set returns false, and sets read before
		// it stay in infos.
		for (int set = 1; set <= MaxSetCount; set++)
		{
			// В конфиге сеты хранятся вперемешку с другими параметрами и разделены пустой строкой
			// Чтобы не переделывать весь CommonReader под такой кейс, пошляпим немного: считаем
			// что пустая строка - это комментарий
			var values = GetValues(dict, "set_" + set, firstEmptyLineBegin: set == 1);
			// конец хака

			if (values == null)
			{
				Debug.LogErrorFormat("Failed to load set {0} from config", set);
				return false;
			}

			var info = new SetInfo(set);
			// Missing keys default to 0 stars, 1 exp per tile and an empty reward string.
			info.Stars = System.Convert.ToInt32(GetValue(values, "Stars", 0));
			info.OpenedTileExp = System.Convert.ToInt32(GetValue(values, "OpenedTileExp", 1));
			info.RewardStr = GetValue(values, "Reward", string.Empty).ToString();

			infos.Add(set, info);
		}

		return true;
	}

	/// <summary> Возвращает количество звезд, необходимых для открытия сета. Если сет не найден в конфиге - исключение </summary>
	public int GetStarsNeeded(int set)
	{
		// Throws for any id that LoadItems did not add.
		if (!infos.ContainsKey(set))
			throw new System.Exception("GetStarsNeeded(). Set not found: " + set);

		return infos[set].Stars;
	}

	/// <summary> Возвращает exp который игрок получит за открытие одного тайла в данном сете. Если сет не найден в конфиге - исключение </summary>
	public int GetExpForOpenedTile(int set)
	{
		if (!infos.ContainsKey(set))
			throw new System.Exception("GetExpForOpenedTile(). Set not found: " + set);

		return infos[set].OpenedTileExp;
	}

	/// <summary> Возвращает признак, может ли юзер играть на указанном сете, т.е. разблокирован ли он </summary>
	public bool IsSetUnlocked(int set)
	{
		int starsNeeded = GetStarsNeeded(set);
		int total = MissionsStorage.Instance.GetTotalEarnedStars();
		return total >= starsNeeded;
	}

	public void MarkAsViewedOnce()
	{
		isViewedOnce = true;
	}

	/// <summary>
	/// Получает максимальный из разблокированных сетов, нужно для анлока меню
	/// </summary>
	public int GetMaxUnlockedSet()
	{
		// Checks every loaded set against total stars and returns the highest id whose threshold
		// is met.
		var unlockedSetIds = new List<int>();

		foreach (var id in infos.Keys)
		{
			if (IsSetUnlocked(id))
				unlockedSetIds.Add(id);
		}

        return unlockedSetIds.Max();
	}

	private string BuildString(List<int> list)
	{
		// [1,3,5] becomes "1_3_5", and an empty list becomes "".
		return string.Join("_", list.Select(i => i.ToString()).ToArray());
	}

	private void MakeList(out List<int> list, string list_str)
	{
		list = new List<int>();

		if (!string.IsNullOrEmpty(list_str))
		{
			// "1__3" gives [1,3] because empty pieces are dropped. A piece that fails to parse is
			// logged and skipped, and null or "" gives an empty list.
			var ids = list_str.Split(new char[] { '_' }, System.StringSplitOptions.RemoveEmptyEntries);
			foreach (var id in ids)
			{
				try
				{
					var id_int = System.Convert.ToInt32(id);
					list.Add(id_int);
				}
				catch (System.Exception e)
				{
					UnityEngine.Debug.LogWarning(string.Format("Failed to MakeList, cant parse id: {0}; exception: {1}", id, e.Message));
				}
			}
		}
	}

	#region implements SaveGame.ISaveable

	void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
	{
		// Goes through the ActiveSet getter, so it throws if activeSet is still 0.
		saverServer.SaveItem("SetManager.ActiveSet", ActiveSet);
		saverServer.SaveItem("SetManager.IsViewedOnce", isViewedOnce);
		saverServer.SaveItem("SetManager.ShowedSets", BuildString(showedSets));
		saverServer.SaveItem("SetManager.ShowedSetCompletedMenu", BuildString(showedSetCompletedMenu));
		saverServer.SaveItem("SetManager.ClaimedRewardSets", BuildString(claimedRewardSets));
	}

	void SaveGame.ISaveable.CleanupBeforeOnLoad()
	{
	}

	void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
	{
		// Defaults to set 1 and passes through the clamping setter.
		ActiveSet = loaderServer.LoadItem("SetManager.ActiveSet", 1);
		isViewedOnce = loaderServer.LoadItem("SetManager.IsViewedOnce", false);
		string showedSetStr = loaderServer.LoadItem("SetManager.ShowedSets", string.Empty);
		string showedSetCompletedMenuStr = loaderServer.LoadItem("SetManager.ShowedSetCompletedMenu", string.Empty);
		string claimedStr = loaderServer.LoadItem("SetManager.ClaimedRewardSets", string.Empty);

		MakeList(out showedSets, showedSetStr);
		MakeList(out showedSetCompletedMenu, showedSetCompletedMenuStr);
		MakeList(out claimedRewardSets, claimedStr);
	}

	#endregion

	public void MarkSetCompletedMenuAsShowed(int set)
	{
		// Checks first, so each id is stored once.
		if (!showedSetCompletedMenu.Contains(set))
			showedSetCompletedMenu.Add(set);
	}

	public void MarkSetAsShowed(int setId)
	{
		if (!showedSets.Contains(setId))
			showedSets.Add(setId);
	}

	public bool WasSetCompletedMenuShowed(int set)
	{
		return showedSetCompletedMenu.Contains(set);
	}

	public void ChangeSet(int newSet, System.Action onComplete)
	{
		MapController.Instance.StartCoroutine(CoChangeSet(newSet, onComplete));
	}

	public IEnumerator<MapGenerator.DrawMapProgress> CoChangeSet(int newSet, System.Action onComplete, bool force = false)
	{
		// The set counts as shown even when no redraw follows.
		MarkSetAsShowed(newSet);

		// Without force, choosing the current set only runs the callback.
		if (!force && ActiveSet == newSet)
		{
			if (onComplete != null)
				onComplete();

			yield break;
		}

		var topMenu = (MenuManager.Instance != null) ? MenuManager.Instance.CurrentMenu : null;

		if (topMenu != null)
			topMenu.Lock(); // блочим клики на меню

		// Cells are cleared before ActiveSet changes, then the map is cleared and the tile bundle
		// unloaded.
		TilesStorage.Instance.CellCollection.ClearCells();

		ActiveSet = newSet;

		// Чистим карту current
		MapController.Instance.Map.Clear();

		MapController.Instance.MapGenerator.gameObject.SetActive(true);
		MapController.Instance.MapGenerator.UnloadTilesAssetBundle();

		yield return null;
			
		float prevTime = Time.unscaledTime;
		IEnumerator<MapGenerator.DrawMapProgress> e = MapController.Instance.MapGenerator.DrawMap(TilesStorage.Instance.CellCollection, newSet);

		// Runs DrawMap to the end but yields only after 0.1s of unscaled time has passed. For
		// example, with steps of about 0.03s, it yields roughly every fourth step.
		while (e.MoveNext())
		{
			float curTime = Time.unscaledTime;
			if (curTime - prevTime > 0.1f)
			{
				prevTime = curTime;
				yield return e.Current; // пускаем кадр
			}
		}

		// After drawing: missions and rewards, then scroller init, then SetChanged, and the
		// callback last.
		MapController.Instance.MapViewer.DrawMissionsAndRewards();
		MapController.Instance.MapScroller.Init();

		SetChanged();

		if (onComplete != null)
			onComplete();
	}

	public bool IsRequireNotification()
	{
		// True while any set unlocked by stars has never been shown.
		return AvailableSets.Any(id => !showedSets.Contains(id));
	}

	public int NewAwalibleSet()
	{
		// Returns the highest set id unlocked by stars.
		return AvailableSets.Last();
	}

	#region Tutorial

	public bool IsTutorialActive()
	{
		// Active while set 2 is unlocked by stars but has never been shown.
		return !showedSets.Contains(TutorialSetId) && AvailableSets.Contains(TutorialSetId);
	}

	#endregion

	#region Reward

	private void CheckRewardClaimedState()
	{
		// Runs after each save load and drops claims for sets that are no longer at full stars.
		claimedRewardSets.RemoveAll(setId => !IsSetHaveMaxEarnedStars(setId));
	}

	public bool IsSetRewardClaimed(int setId)
	{
		return claimedRewardSets.Contains(setId);
	}

	public bool IsSetHaveMaxEarnedStars(int setId)
	{
		var earnedStars = MissionsStorage.Instance.GetEarnedStars(setId);
		var maxStars = MissionsStorage.Instance.GetMaxStars(setId);

		// Earned above max throws; the result is true only when earned equals max.
		if (earnedStars > maxStars)
			throw new System.Exception("Earned stars in set > than max stars: " + earnedStars + " > " + maxStars);

		return earnedStars == maxStars;
	}

	public bool IsHaveRewardForClaimNow(int setId)
	{
		// A reward is claimable only for a visible set that is not yet claimed and has full stars.
		if (setId > VisibleSetCount)
			return false;

		if (IsSetRewardClaimed(setId))
			return false;

		if (!IsSetHaveMaxEarnedStars(setId))
			return false;

		return true;
	}

	public QuestReward ExtractReward(int setId)
	{
		if (setId > MaxSetCount)
			throw new System.Exception("Can't get reward for set, because set not found: " + setId);

		// Looks up the set's reward string from config and parses it.
		return QuestReward.Parse(infos[setId].RewardStr);
	}

	public void ClaimReward(int setId)
	{
		if (!IsHaveRewardForClaimNow(setId))
			throw new System.Exception("Haven't reward for claim from set id: " + setId);

		// Added only after IsHaveRewardForClaimNow, which rejects claimed ids, so no id is stored
		// twice.
		claimedRewardSets.Add(setId);
	}

	#endregion

	#region ComingSoonSets

	public class ComingSoonSets
	{
		public List<int> IDs { get; private set; }

		private ComingSoonSets()
		{
		}

		/// <summary>
		/// "3 5  7" gives [3,5,7], while null or "" gives an empty list. A token that is not a
		/// number makes Convert.ToInt32 throw.
		/// </summary>
		public static ComingSoonSets Load(object s)
		{
			var ret = new ComingSoonSets();
			ret.IDs = new List<int>();

			if (s == null)
				return ret;

			var str = s.ToString();

			if (string.IsNullOrEmpty(str))
				return ret;

			var idStrs = str.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

			ret.IDs.AddRange(idStrs.Select(idStr => System.Convert.ToInt32(idStr)));

			return ret;
		}
	}

	#endregion
}
