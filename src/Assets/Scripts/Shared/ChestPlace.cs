/*
 * Lays out quest rewards as chests on a circle and opens them. Prepare must be called before each
 * GiveRewardAndSpawnChests, which needs one position per reward. It either gives and shows every
 * reward at once, or spawns clickable chests that idle-bubble; each click shows that chest's
 * reward, and the last one raises AllChestsOpened. SendAllRewards then flies the shown rewards
 * out, at once or one by one. Disabling clears chest and reward state and destroys the shown
 * rewards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ChestPlace : MonoBehaviour
{
   public enum ChestType { Items, CarPart, Stamina, Paint, Buff, Pack, Coins, Badges }

   /// <summary>
   /// Starts with an empty handler so it can be raised with no subscribers.
   /// </summary>
   public event Action AllChestsOpened = () => { };

   public const float DelayBetweenRewards = 0.15f;
   public const int ChestCountInPack = 5;

   [SerializeField] private FxLootPackItem chestPrefab;
   [SerializeField] private SingleQuestReward singleRewardPrefab;
   [SerializeField] private FlyingMoneyExplosion explosionPrefab;

   private List<FxLootPackItem> chests = new List<FxLootPackItem>();
   private List<Coroutine> idleBubblingCoroutines = new List<Coroutine>();
   private List<SingleQuestReward> singleRewards = new List<SingleQuestReward>();

   private int openedChestCount;

   public bool SkipManualOpen { get; set; }
   public bool AnimateChestsMove { get; set; }

   public bool DidOpenAllChests { get; private set; }
   /// <summary>
   /// Set by Prepare and cleared after one spawn, so each spawn needs a fresh Prepare; Prepare also
   /// resets both option flags to false.
   /// </summary>
   private bool ReadyToSpawnChests { get; set; }

   /// <summary>
   /// Chests are only dropped from the list, not destroyed; shown rewards are destroyed, skipping
   /// any already gone.
   /// </summary>
   private void OnDisable()
   {
      chests.Clear();
      openedChestCount = 0;
      foreach (SingleQuestReward singleReward in singleRewards)
      {
         if (singleReward != null)
         {
            Destroy(singleReward.gameObject);
         }
      }
      singleRewards.Clear();
   }


   #region Public

   /// <summary>
   /// Points lie on a circle of radius 90 (2.5 × 36), starting at angle 0 and evenly spaced. Count
   /// 4 gives (90,0), (0,90), (-90,0), (0,-90); count 0 returns an empty array.
   /// </summary>
   public static Vector3[] GetChestPositions(int count)
   {
      List<Vector3> chestPositions = new List<Vector3>();
      float offsetDistance = 2.5f * 36;

      List<float> angles = new List<float>();
      angles.Add(0);
      float delta = Mathf.PI * 2 / count;
      for (int i = 1; i < count; i++)
      {
         angles.Add(delta * i);
      }

      for (int i = 0; i < count; i++)
      {
         float angle = angles[i];
         Vector3 offsetDirection = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle));
         Vector3 chestPosition = offsetDirection * offsetDistance;
         chestPositions.Add(chestPosition);
      }

      return chestPositions.ToArray();
   }

   public void Prepare()
   {
      SkipManualOpen = false;
      AnimateChestsMove = false;
      ReadyToSpawnChests = true;

      DidOpenAllChests = false;
   }


   public void GiveRewardAndSpawnChests(List<QuestReward> rewards, Vector3[] chestPositions, DropManager.RandomSeed seed)
   {
      if (!ReadyToSpawnChests)
         throw new Exception("Chest place not ready to spawn chests. You should call Prepare() and assign instatiate options");

      // Rewards and positions are paired by index.
      if (rewards.Count != chestPositions.Length)
      {
         throw new InvalidOperationException($"Rewards.Count ({rewards.Count}) != Positions.Length ({chestPositions.Length})");
      }

      if (SkipManualOpen)
      {
         // The skip path creates no chests to move, so this combination is rejected.
         if (AnimateChestsMove)
            throw new Exception("Can't animate chests move because chests spawning was skipped");

         InstantiateChestsSkipManualOpen(rewards, chestPositions, seed);
      }
      else
      {
         InstantiateChestsManualOpen(rewards, chestPositions, seed);
      }

      ReadyToSpawnChests = false;
   }

   private void InstantiateChestsSkipManualOpen(List<QuestReward> rewards, Vector3[] chestPositions, DropManager.RandomSeed seed)
   {
      for (int chestNumber = 0; chestNumber < rewards.Count; chestNumber++)
      {
         QuestReward reward = rewards[chestNumber];
         reward.Give(true, true, seed);

         SpawnSingleReward(chestPositions[chestNumber], reward);
      }

      // Every reward is given and shown in the loop, so completion is raised right away.
      DidOpenAllChests = true;
      AllChestsOpened();
   }

   private void InstantiateChestsManualOpen(List<QuestReward> rewards, Vector3[] chestPositions, DropManager.RandomSeed seed)
   {
      for (int chestNumber = 0; chestNumber < rewards.Count; chestNumber++)
      {
         // Copied so each OnKill lambda builds the same key its PushHighFps used.
         int capturedNumber = chestNumber;
         QuestReward reward = rewards[chestNumber];

         FxLootPackItem chest = Instantiate(chestPrefab);
         chest.transform.SetParent(transform, false);
         chest.CanvasGroup.alpha = 0;

         if (AnimateChestsMove)
         {
            // High frame rate is requested per chest under a key unique to its index, and released
            // when that chest's sequence is killed.
            FpsManager.Instance.PushHighFps($"{GetType().Name}_InstChest_{capturedNumber}");

            Sequence sequence = DOTween.Sequence();
            Tweener moveTween = chest.transform.DOLocalMove(chestPositions[chestNumber], 0.35f).SetEase(Ease.OutBack);
            sequence.Append(moveTween);
            // The fade starts 0.05s into the 0.35s move, so it ends at 0.4s.
            sequence.Insert(0.05f, chest.CanvasGroup.DOFade(1, 0.35f).SetEase(Ease.OutQuad));
            sequence.OnKill(() => FpsManager.Instance.PopFps($"{GetType().Name}_InstChest_{capturedNumber}"));
         }
         else
         {
            chest.transform.localPosition = chestPositions[chestNumber];
            chest.CanvasGroup.alpha = 1;
         }

         // Unlike the skip path, Give is not called here; the reward and seed are passed to the
         // chest.
         chest.Init(reward, seed);
         chest.Clicked += OnChestClicked;
         chests.Add(chest);
      }

      BeginIdleBubbling();
   }

   private void OnChestClicked(FxLootPackItem chest)
   {
      SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.RewardExplosion());

      // Unsubscribing makes each chest count only once toward openedChestCount.
      chest.Clicked -= OnChestClicked;

      SpawnSingleReward(chest.transform.localPosition, chest.Reward);

      openedChestCount++;

      // The counter is reset for a later batch; otherwise bubbling restarts for the chests still
      // closed.
      if (openedChestCount == chests.Count)
      {
         openedChestCount = 0;
         DidOpenAllChests = true;
      
         AllChestsOpened();
      }
      else
         BeginIdleBubbling();
   }

   /// <summary>
   /// Shows the reward at the given local position with an explosion parented to it, and records it
   /// for SendAllRewards and OnDisable.
   /// </summary>
   private void SpawnSingleReward(Vector3 offset, QuestReward reward)
   {
      SingleQuestReward singleReward = Instantiate(singleRewardPrefab, transform, false);
      singleReward.transform.localPosition = offset;
      singleReward.Init(reward, false, false, false);
      singleRewards.Add(singleReward);
      singleReward.AppearAnimation();
      FlyingMoneyExplosion explosion = Instantiate(explosionPrefab, singleReward.transform, false);
      explosion.gameObject.SetActive(true);
   }

   public void SendAllRewards(bool immediate)
   {
      if (immediate)
      {
         SendRewardsImmediate();
      }
      else
      {
         // Runs on Game.Instance, so the staggered sends continue if this object is disabled.
         Game.Instance.StartCoroutine(AnimateRewards());
      }
   }

   private void SendRewardsImmediate()
   {
      foreach (var singleReward in singleRewards)
      {
         singleReward.AnimateFlyingReward(singleReward.Reward, FlyingMoney.Options.SkipDelay);
         singleReward.gameObject.SetActive(false);
      }
   }

   private IEnumerator AnimateRewards()
   {
      // Iterates a copy because OnDisable can clear singleRewards while the coroutine waits;
      // destroyed entries then compare equal to null.
      var rewardsToAnimate = new List<SingleQuestReward>(singleRewards);
      foreach (var singleReward in rewardsToAnimate)
      {
         if (singleReward == null)
         {
            var message = "Single reward is null so can't animate flying reward";
            // Outside production a missing reward throws; in production it is logged and skipped.
            if (!Game.IsProduction)
            {
               throw new Exception(message);
            }

            Debug.LogWarning(message);
            continue;
         }

         singleReward.AnimateFlyingReward(singleReward.Reward, FlyingMoney.Options.SkipDelay);
         singleReward.gameObject.SetActive(false);
         // Rewards leave 0.15s apart.
         yield return new WaitForSeconds(DelayBetweenRewards);
      }
   }

	#region IdleBubbling

	/// <summary>
	/// Stops the earlier loops, then starts one per unclicked chest, so each remaining chest runs a
	/// single loop.
	/// </summary>
	private void BeginIdleBubbling()
   {
      foreach (var coroutine in idleBubblingCoroutines)
      {
         StopCoroutine(coroutine);
      }

      for (int i = 0; i < chests.Count; i++)
      {
         FxLootPackItem chest = chests[i];
         if (chest != null && !chest.IsClicked)
            idleBubblingCoroutines.Add(StartCoroutine(CoIdleBubbling(chest)));
      }
   }

   private IEnumerator CoIdleBubbling(FxLootPackItem chest)
   {
      const float MinDelay = 3;
      const float MaxDelay = 15;

      while (true)
      {
         // Each wait is a random 3 to 15 seconds; the loop ends once the chest is destroyed or
         // clicked.
         float delay = UnityEngine.Random.Range(MinDelay, MaxDelay);
         yield return new WaitForSeconds(delay);

         if (chest != null && !chest.IsClicked)
            chest.DoBubble();
         else
            break;
      }
   }
   #endregion

   #endregion
}
