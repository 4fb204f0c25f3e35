/*
 * Reward controller that shows a roulette prize as chests. Init spawns a chest place, resolves a
 * clone of the current reward, splits it into chests and lays them out. It clears the pending
 * reward and turns on the canvas fade. ReadyToClaim fires when every chest is opened. Give sends
 * all rewards, and Clear turns off the fade and destroys the chest place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RouletteRewardChestPlace : Roulette.IRewardController
{
	private const float ChestOffsetY = 21;
	
	private static readonly List<Vector3[]> ChestsPositions;
	
	private ChestPlace chestPlace;

	static RouletteRewardChestPlace()
	{
		var arr = new List<Vector3[]>();
		arr.Add(new[]
		{
			new Vector3(0, ChestOffsetY),
		});

		arr.Add(new[]
		{
			new Vector3(-76, 15),
			new Vector3(76, 15),
		});

		arr.Add(new[]
		{
			new Vector3(0, 89),
			new Vector3(-90, -42),
			new Vector3(90, -42),
		});

		arr.Add(new[]
		{
			new Vector3(90, 89),
			new Vector3(-90, 89),
			new Vector3(90, -89),
			new Vector3(-90, -89),
		});

		ChestsPositions = arr;
	}

	/// <summary>
	/// Counts 1 to 4 use the fixed layouts. Any other count spreads chests on a circle of radius
	/// 100 raised by ChestOffsetY. For 6 chests, chest 1 sits at 60 degrees, which gives (50, 86.6
	/// + 21). A count of 0 returns an empty array.
	/// </summary>
	public static Vector3[] GetChestsPositions(int count)
	{
		var arr = ChestsPositions.FirstOrDefault(c => c.Length == count);

		if (arr == null)
		{
			arr = new Vector3[count];

			var stepRadians = 2f * Mathf.PI / count;
		
			for (var i = 0; i < count; i++)
			{
				var currentAngleRadians = i * stepRadians;
				var x = Mathf.Cos(currentAngleRadians) * 100f;
				var y = Mathf.Sin(currentAngleRadians) * 100f;
			
				arr[i] = new Vector3(x, y + ChestOffsetY);
			}
		}
		
		return arr;
	}
	
	public event Action ReadyToClaim = delegate { };
	public event Roulette.ToggleCanvasFadeDelegate ToggleCanvasFade = delegate { };

	public void Init(Roulette.RewardOptions options, bool animate)
	{
		chestPlace = UnityEngine.Object.Instantiate(options.AssetScriptable.PrefabChestPlace, options.HolderChestPlace, false);

		// The reward is cloned so that resolving it leaves the config entry unchanged. skip is
		// decided before Resolve, from the unresolved random counts.
		var reward = options.GetCurrentReward().Clone();
		var skip = (reward.TotalRandomItems == 0 && reward.RandomBuffs == 0 && reward.RandomPaints == 0);
		reward.Resolve(DropManager.RandomSeed.Roulette);
		var rewardList = QuestRewardSplit.Split(reward);
		
		chestPlace.AllChestsOpened += () => ReadyToClaim();
		
		chestPlace.Prepare();
		// A reward with no random items, buffs or paints opens without a manual step and its
		// chests do not animate into place.
		chestPlace.SkipManualOpen = skip;
		chestPlace.AnimateChestsMove = !skip && animate;
		chestPlace.GiveRewardAndSpawnChests(rewardList, GetChestsPositions(rewardList.Count), DropManager.RandomSeed.Roulette);

		// The reward is cleared once the chests are granted, so a reload does not offer it again.
		RouletteManager.Instance.ClearNextReward();
		
		ToggleCanvasFade(true);
	}
	
	public void Give()
	{
		chestPlace.SendAllRewards(true);
	}

	public void Clear()
	{
		ToggleCanvasFade(false);
		
		UnityEngine.Object.Destroy(chestPlace.gameObject);
		chestPlace = null;
	}
}
