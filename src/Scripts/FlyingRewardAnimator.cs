/*
 * Animates a QuestReward flying into the interface, one reward kind at a time: currencies,
 * experience, stamina, shop boxes, paints, car parts, items and buffs. For each kind an optional
 * caller callback fills the one shared Positions object, and the amount or a list of sprites goes
 * to MenuManager.Instance.FlyingMoney. A local counter tracks outstanding animation steps, and the
 * completion callback runs only when every step has reported back. The completions for paints, car
 * parts, items and buffs also resume their managers' change events.
 */
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

public class FlyingRewardAnimator : ScriptableObject
{
	#region SpriteHolders

	[SerializeField]
	private SpriteHolder spriteHolderItems;

	[SerializeField]
	private SpriteHolder spriteHolderCarParts;

	[SerializeField]
	private SpriteHolder spriteHolderBuffs;

	[SerializeField]
	private SpriteHolder spriteHolderPaints;

	public SpriteHolder PaintsHolder { get { return spriteHolderPaints; } }

	#endregion

	#region Positions

	/// <summary>
	/// Shared by every kind and every call, so a kind sees whatever the previous kind left unless
	/// GetPositions resets it.
	/// </summary>
	private Positions positions = new Positions();

	/// <summary>
	/// A null EndPosition means "not set". Paints, car parts, items and buffs replace it with a
	/// bottom-panel button image; other kinds pass it on as it is.
	/// </summary>
	public class Positions
	{
		public FlyingMoney.AnimPosition StartPosition { get; set; }

		public FlyingMoney.AnimPosition EndPosition { get; set; }

		#region internal

		public void Reset()
		{
			this.StartPosition = null;
			this.EndPosition = null;
		}

		#endregion
	}

	#endregion


	#region Converters

	/// <summary>
	/// Only Coins and Prem map; any other currency throws, so VisibleCurrenciesExceptSpins must
	/// yield only those two.
	/// </summary>
	private static RewardType GetRewardTypeFromCurrency(InGameCurrencies type)
	{
		switch (type)
		{
		case InGameCurrencies.Coins:
			return RewardType.Coins;
		case InGameCurrencies.Prem:
			return RewardType.Prem;
		default:
			throw new Exception();
		}
	}

	/// <summary>
	/// Called for every box from Shop_Box1 up to Count, so each box in that range needs a case here
	/// or the reward animation throws.
	/// </summary>
	private static RewardType GetRewardTypeFromShopBox(Shop.Box boxType)
	{
		switch (boxType)
		{
		case Shop.Box.Shop_Box1:
			return RewardType.ShopBox1;
		case Shop.Box.LegBox:
			return RewardType.LegBox;
		default:
			throw new Exception();
		}
	}


	public static Shop.Box GetShopBoxFromRewardType(RewardType type)
	{
		switch (type)
		{
		case RewardType.ShopBox1:
			return Shop.Box.Shop_Box1;
		case RewardType.LegBox:
			return Shop.Box.LegBox;
		default:
			throw new Exception();
		}
	}

	#endregion Converters

	/// <summary>
	/// Fills positions for one reward kind; GetPositions resets it before each call.
	/// </summary>
	public delegate void GetPositionsDelegate(RewardType rewardType, Positions positions);

	public delegate void CurrencyStepCompletedCallback(InGameCurrencies currency, int amountInStep);

	/// <summary>
	/// Queues one animation per reward kind and counts them so completeCallback runs once, after
	/// all steps finish.
	/// </summary>
	public void AnimateReward(QuestReward reward, GetPositionsDelegate getPositions = null, Action completeCallback = null, FlyingMoney.Options options = FlyingMoney.Options.None, CurrencyStepCompletedCallback currencyStepCompleteCallback = null, bool shiftItemsDestPosDown = false)
	{
		// Starts at 1 as a guard that only the final call at the end releases, so completion
		// cannot fire while steps are still being queued. Example: two currencies, xp, stamina,
		// paints, cars and items with no boxes or buffs gives 1+7=8; seven completions plus the
		// final call reach 0.
		var completedStepsCounter = 1;

		var onStepComplete = new Action(() =>
			{
			    --completedStepsCounter;
			    if (completedStepsCounter == 0 && completeCallback != null) {
			        completeCallback();
			    }
			});

		// Every visible currency gets a step, whatever its amount.
		foreach (var currency in MoneyManager.Instance.VisibleCurrenciesExceptSpins)
		{
			var rewardType = GetRewardTypeFromCurrency(currency);

			this.GetPositions(rewardType, getPositions, this.positions);

			++completedStepsCounter;

			FlyingMoney.AnimationStepCompletedCallback callback = null;

			// The per-step wrapper is built only when the caller wants per-step amounts, and it
			// captures this iteration's currency.
			if (currencyStepCompleteCallback != null)
				callback = (int amount) =>
				{
					currencyStepCompleteCallback(currency, amount);
				};

			MenuManager.Instance.FlyingMoney.AnimateCurrency(
				this.positions.StartPosition, this.positions.EndPosition, reward.Currencies[currency], currency,
				onStepComplete, options, callback);
		}

		// xp
		this.GetPositions(RewardType.Experience, getPositions, this.positions);

		++completedStepsCounter;

		MenuManager.Instance.FlyingMoney.AnimateExperience(this.positions.StartPosition, reward.XP, onStepComplete, options);

		// stamina
		this.GetPositions(RewardType.Stamina, getPositions, this.positions);

		++completedStepsCounter;

		MenuManager.Instance.FlyingMoney.AnimateStamina(this.positions.StartPosition, reward.Stamina, onStepComplete, options);

		// shop boxes
		for (var type = Shop.Box.Shop_Box1; type < Shop.Box.Count; ++type)
		{
			var rewardType = GetRewardTypeFromShopBox(type);

			int amount;
			reward.Packs.TryGetValue(type, out amount);
			if (amount > 0)
			{
				this.GetPositions(rewardType, getPositions, this.positions);

				++completedStepsCounter;

				MenuManager.Instance.FlyingMoney.AnimateShopBoxes(type, this.positions.StartPosition, amount, onStepComplete, options);
			}
		}

		// Moves the default end point 70 units down when requested; it applies only to the button
		// fallbacks below.
		var animLocalShift = new Vector2(0, shiftItemsDestPosDown ? -70 : 0);

		// Paints
		this.GetPositions(RewardType.Paints, getPositions, this.positions);
		if (this.positions.EndPosition == null)
			this.positions.EndPosition = new FlyingMoney.AnimPosition(
				MenuManager.Instance.BottomButtonsPanel.BusUpgradeButton.image, animLocalShift);

		// NOTE: should be mentioned, that there is no max amount of paints, so just one animation step is required
		++completedStepsCounter;

		// Paint sprites are looked up by PaintManager.SpriteName; an empty list still takes a
		// step.
		var paints =
			reward.Paints.Select(p =>
					this.spriteHolderPaints.GetSprite(PaintManager.SpriteName(p))).ToList();

		MenuManager.Instance.FlyingMoney.AnimateItems(this.positions.StartPosition, this.positions.EndPosition, paints, () =>
		{
			PaintManager.Instance.ResumeEventPaintsChanged();
			onStepComplete();
		}, options);

		// Cars
		this.GetPositions(RewardType.Items, getPositions, this.positions);
		if (this.positions.EndPosition == null)
			this.positions.EndPosition = new FlyingMoney.AnimPosition(
				MenuManager.Instance.BottomButtonsPanel.BusUpgradeButton.image, animLocalShift);

		// NOTE: should be mentioned, that there is no max amount of car parts, so just one animation step is required
		++completedStepsCounter;

		var parts =
			reward.CarPartsList.Select(part =>
					this.spriteHolderCarParts.GetSprite(part.ToString())).ToList();

		MenuManager.Instance.FlyingMoney.AnimateItems(this.positions.StartPosition, this.positions.EndPosition, parts, ()=> 
		{
			CarPartsManager.Instance.ResumeEventPartsChanged();
			onStepComplete();
		}, options);

		// Items
		this.GetPositions(RewardType.Items, getPositions, this.positions);
		// Items fall back to the team button instead of the upgrade button used by paints and
		// cars.
		if (this.positions.EndPosition == null)
			this.positions.EndPosition = new FlyingMoney.AnimPosition(
				MenuManager.Instance.BottomButtonsPanel.TeamButton.image, animLocalShift);

		// NOTE: should be mentioned, that there is no max amount of items, so just one animation step is required
		++completedStepsCounter;
		var items = reward.ItemsList.Select(item => this.spriteHolderItems.GetSprite(item.Id)).ToList();

		MenuManager.Instance.FlyingMoney.AnimateItems(this.positions.StartPosition, this.positions.EndPosition, items, () =>
		{
			ItemStorage.Instance.ResumeEventItemAdded();
			onStepComplete();
		}, options);


		// Buffs
		var anyBuffIsPresent = false;
		// Walks buff types from EnhancedTeam up to Count; AnimateBuff adds a step only for buffs
		// with an entry in the reward.
		for (var buffType = BuffManager.Type.EnhancedTeam; buffType < BuffManager.Type.Count; ++buffType)
		{
			anyBuffIsPresent |= this.AnimateBuff(RewardType.Buffs, buffType, getPositions, animLocalShift, reward, ref completedStepsCounter,
			                                    onStepComplete, options);
		}
		// Without any buff animation no completion would resume the buff event, so it is resumed
		// here directly.
		if (!anyBuffIsPresent) {
		   BuffManager.Instance.ResumeEventItemAdded();		
		}

		// Releases the initial guard count.
		onStepComplete();
	}

	// Animates what a bought bundle gave (given into the stash): currencies from the reward panel, boxes, paints, the rest from defaultStart.
	public void AnimateShopBundle(Product product, Transform buttonBuy, RewardPanel currencyReward, Image milPacksStart, Image legBoxesStart,
		Transform paintsStart, FlyingMoney.AnimPosition defaultStart, Action<ProductId> onComplete)
	{
		// Only StartPosition is set, so end points come from the fallbacks or stay null.
		AnimateReward(product.Reward, (rewardType, positions) =>
		{
			switch (rewardType)
			{
			case RewardType.Coins:
			case RewardType.Prem:
				// Currencies start from the reward panel while it is active in the hierarchy,
				// otherwise from the buy button.
				positions.StartPosition = new FlyingMoney.AnimPosition((currencyReward.gameObject.activeInHierarchy ? currencyReward.transform : buttonBuy).position);
				break;
			case RewardType.ShopBox1:
				positions.StartPosition = new FlyingMoney.AnimPosition(milPacksStart);
				break;
			case RewardType.LegBox:
				positions.StartPosition = new FlyingMoney.AnimPosition(legBoxesStart);
				break;
			case RewardType.Paints:
				positions.StartPosition = new FlyingMoney.AnimPosition(paintsStart.position);
				break;
			default:
				positions.StartPosition = defaultStart;
				break;
			}
		}, () => onComplete(product.Id));
	}

	/// <summary>
	/// Fetches positions even when the buff is absent. An entry with amount 0 still returns true
	/// and animates an empty list. Each present buff repeats its single sprite once per unit.
	/// </summary>
	private bool AnimateBuff(RewardType rewardType, BuffManager.Type buffType, GetPositionsDelegate getPositions, Vector2 localShift,
	                         QuestReward reward, ref int completedStepsCounter, Action onStepComplete, FlyingMoney.Options options)
	{
		this.GetPositions(rewardType, getPositions, this.positions);

		if (this.positions.EndPosition == null)
			this.positions.EndPosition = new FlyingMoney.AnimPosition(
				MenuManager.Instance.BottomButtonsPanel.BuffsDestination.image, localShift);

		int amountOfCurrentBuff = 0;
		if (reward.Buffs.TryGetValue(buffType, out amountOfCurrentBuff))
		{
			var buffVisuals = Enumerable.Repeat(this.spriteHolderBuffs.GetSprite(buffType.ToString()), amountOfCurrentBuff).ToList();

			++completedStepsCounter;

			MenuManager.Instance.FlyingMoney.AnimateItems(this.positions.StartPosition, this.positions.EndPosition, buffVisuals, () =>
			{
				BuffManager.Instance.ResumeEventItemAdded();
				onStepComplete();
			}, options);

			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// With no callback the positions are not reset, so the previous kind's values carry over.
	/// </summary>
	private void GetPositions(RewardType rewardType, GetPositionsDelegate getPositions, Positions positions)
	{
		if (getPositions == null)
			return;

		positions.Reset();
		getPositions(rewardType, positions);
	}
}
