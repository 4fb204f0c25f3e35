/*
 * Tracks player XP and ranks read from consecutive "rank_N" config entries. The level is the
 * highest rank whose RequiredXP the shown XP reaches. Stashed XP is added to the stored total at
 * once but subtracted from the shown XP until AddXPFromStash releases it; after Init, the whole
 * stash is released on every scene-controller change. Rank rewards are claimed one level at a time
 * through LevelToTakeReward. Only total xp and LevelToTakeReward are saved, and the stash is
 * zeroed before load.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using SaveGame;

public class RankStorage : CommonReader, ISaveable
{
	RankStorage() : base(string.Empty)
	{
	}

	public const int DefaultPlayerLevel = 1;

	int xp;

	/// <summary>
	/// Part of xp not yet shown to the player.
	/// </summary>
	int stashXP;

	/// <summary>
	/// Keys run 1..N without gaps, which is why Count equals the maximum level.
	/// </summary>
	SortedList<int, RankInfo> ranks;

	/// <summary>
	/// Empty default handlers let the events be raised without null checks.
	/// </summary>
	public event Action<int, int> ExpGained = (a, b) => { };

	public event Action LevelGained = () => { };

	public event Action RewardTaken = () => { };


	public class RankInfo
	{
		public RankInfo(int id)
		{
			this.Id = id;
		}

		public int Id { get; private set;}

		public int RequiredXP { get; set;}
		public string Reward { get; set;}
	}

	#region Instance

	public static RankStorage Instance { get { return instance; } }

	/// <summary>
	/// Created eagerly through the private constructor.
	/// </summary>
	static RankStorage instance = new RankStorage();

	#endregion


	#region XP

	public int XP
	{
		get
		{
			// Example: xp 500 with 120 stashed shows 380.
			return this.xp - this.stashXP;
		}
	}

	public int MaxXP
	{
		get
		{
			return this.ranks[this.MaxPlayerLevel].RequiredXP;
		}
	}

	#endregion


	#region PlayerLevel

	public int PlayerLevel
	{
		get
		{
			return this.GetPlayerLevel(this.XP);
		}
	}

	public int MaxPlayerLevel
	{
		get
		{
			return this.ranks.Count;
		}
	}

	#endregion


	#region Reward

	public QuestReward Reward
	{
		get
		{
			return QuestReward.Parse(this.ranks[this.LevelToTakeReward].Reward, null);
		}
	}

	public int LevelToTakeReward { get; private set;}

	#endregion


	#region RequiredXP

	public int RequiredXP
	{
		get
		{
			// At the top level there is no next rank, so the current XP is returned.
			return this.PlayerLevel == this.MaxPlayerLevel ? this.XP : this.ranks[this.PlayerLevel + 1].RequiredXP;
		}
	}

	#endregion


	#region PlayerExpPercentToNextRank

	public float PlayerExpPercentToNextRank
	{
		get
		{
			var currentRankMinXP = this.ranks[this.PlayerLevel].RequiredXP;
			if (this.PlayerLevel == this.MaxPlayerLevel)
				return 1f;
			// Example: rank 2 needs 100 and rank 3 needs 250; XP 175 gives (175-100)/(250-100) =
			// 0.5.
			return (float)(Instance.XP - currentRankMinXP) / (Instance.RequiredXP - currentRankMinXP);
		}
	}

	#endregion


	public bool NeedTakeReward
	{
		get
		{
			return this.LevelToTakeReward <= this.PlayerLevel;
		}
	}

	public void Init()
	{
		Game.Instance.SceneControllerChanged += scene =>
			{
				this.AddXPFromStash(this.stashXP);
			};
	}

	#region CommonReader

	public override void ClearLoadedItems()
	{
		this.ranks = new SortedList<int, RankInfo>();
	}

	public override bool LoadItems(Dictionary<string, object> dict)
	{
		// Reads rank_1, rank_2, and so on until an entry is missing, numbering ranks by that
		// order.
		var i = 1;

		while (true)
		{
			var values = GetValues(dict,  string.Concat("rank_", i), i == 1);

			if (values == null)
				break;

			var rank = new RankInfo(i);


			rank.RequiredXP = Convert.ToInt32(GetValue(values, "XP", string.Empty, true));
			rank.Reward = (string)GetValue(values, "reward", string.Empty, i != 1);

			this.ranks.Add(i, rank);

			++i;
		}

		return true;
	}

	int GetPlayerLevel(int valueXP)
	{
		// Scans from the highest rank down. Example: requirements 0, 100 and 250 with 180 XP give
		// level 2.
		for (var i = ranks.Count - 1; i >= 0; --i)
		{
			var rank = ranks.Values[i];

			if (valueXP >= rank.RequiredXP)
				return rank.Id;
		}

		// XP below every requirement still counts as level 1.
		return DefaultPlayerLevel;
	}

	#endregion

	public void GetPlayerXpInfo(int xp, out float percent, out int level)
	{
		level = this.GetPlayerLevel(xp);

		var currentRankMinXP = this.ranks[level].RequiredXP;

		if (level == this.MaxPlayerLevel)
		{
			// Для последнего уровня считаем, что прошли его на 100%
			percent = 1f;
		}
		else
		{
			var nextLevelMinXP = this.ranks[level + 1].RequiredXP;
			percent = (float)(xp - currentRankMinXP) / (nextLevelMinXP - currentRankMinXP);
		}
	}

	public void AddXP(int value)
	{
		if (value <= 0)
			return;

		var playerLevel = this.PlayerLevel;

		// No XP is added once the top level is reached.
		if (playerLevel >= this.MaxPlayerLevel)
			return;

		this.AddRealXP(value);

		// Получаем новый уровень игрока
		var changedPlayerLevel = this.PlayerLevel;
		var playerLevelUp = false;

		if (changedPlayerLevel > playerLevel)
		{
			playerLevelUp = true;

			if (changedPlayerLevel == this.MaxPlayerLevel)
				value -= xp - this.MaxXP;
		}

		this.ExpGained(this.XP, value);

		if (playerLevelUp)
			this.LevelGained();
	}

	public void AddXPToStash(int value)
	{
		if (value == 0)
			return;

		// Caps the addition so xp does not pass MaxXP; negative values are not rejected.
		if (value > this.MaxXP - this.xp)
			value = this.MaxXP - this.xp;

		// xp
		this.AddRealXP(value);

		// stashXP
		this.stashXP += value;
	}

	public void AddXPFromStash(int value)
	{
		if (value == 0)
			return;

		// Releases no more than is stashed, even when more is requested.
		var valueCopy = Mathf.Min(this.stashXP, value);

		if (value > this.stashXP)
			Debug.LogWarning(string.Format("RankStorage.AddXPFromStash: not enough XP in stash, requested {0}, in stash {1}", value, this.stashXP));

		// Получаем текущий уровень игрока
		var playerLevel = this.GetPlayerLevel(this.XP);

		// stashXP
		this.stashXP -= valueCopy;

		// Получаем обновлённый уровень игрока
		var changedPlayerLevel = this.GetPlayerLevel(this.XP);

		this.ExpGained(this.XP, valueCopy);

		// Сравниваем, для вызова ивента, если он будет кому-то нужен
		if (changedPlayerLevel > playerLevel)
			this.LevelGained();
	}

	public void TakeReward()
	{
		if (this.NeedTakeReward)
		{
			Analytics.Instance.LogEventRankClaimed(this.LevelToTakeReward);

			// Claims exactly one level per call; NeedTakeReward must hold or the call throws.
			this.LevelToTakeReward++;
			this.RewardTaken();
		}
		else
		{
			throw new InvalidOperationException("Can not take reward for new rank");
		}
	}

	/// <summary>
	/// Returns true if rank level is lower than the current player rank and player also has taken its reward
	/// </summary>
	public bool IsLevelReachedAndRewardTaken(int level)
	{
		if (this.NeedTakeReward)
			// For example:
			// level = 8
			// PlayerLevel = 9
			// LevelToTakeReward = 9
			return level < this.LevelToTakeReward;
		else
			// For example
			// level = 8
			// PlayerLevel = 9
			// LevelToTakeReward = 10
			return level <= this.PlayerLevel;
	}

	#region ISaveable

	void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
	{
		saverServer.SaveItem("RankStorage.xp", this.xp);

		saverServer.SaveItem("RankStorage.LevelToTakeReward", this.LevelToTakeReward);
	}

	void ISaveable.CleanupBeforeOnLoad()
	{
		this.stashXP = 0;
	}

	void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		this.xp = loaderServer.LoadItem("RankStorage.xp", 0);

		// A save without this key starts claims at level 2.
		this.LevelToTakeReward = loaderServer.LoadItem("RankStorage.LevelToTakeReward", 2);
		// Keeps the next claim at most one level above the loaded level. Example: saved 9 with
		// level 6 becomes 7.
		if (this.LevelToTakeReward > this.GetPlayerLevel(this.xp) + 1)
			this.LevelToTakeReward = this.GetPlayerLevel(this.xp) + 1;
	}

	#endregion


	void AddRealXP(int amount)
	{
		this.xp += amount;

		var level = this.GetPlayerLevel(this.xp);

		// Posted on every XP addition while the total is at level 12 or higher.
		if (level >= 12)
			AchievementService.Instance.Post(Achievement.Rank12, 1);
	}
}
