/*
 * Prices a reward by passing it through QuestReward.Handle with a handler that adds up sell
 * values. Items and car parts use their sell price times count, stamina uses a configured price
 * per point, and Shop_Box1 packs use the seller's pack cost. Any other kind that reaches the
 * handler throws, including xp, currencies, buffs, paints, random entries and other packs.
 */
using System;
using UnityEngine;

public static class QuestRewardCalcPrice
{
	/// <summary>
	/// For example, 2 items selling at 10 and 3 stamina at 5 each give 20 + 15 = 35.
	/// </summary>
	public static int CalcPrice(this QuestReward reward)
	{
		var handler = new QRPriceHandler();
		reward.Handle(handler);
		return handler.Price;
	}

	private class QRPriceHandler : IQuestRewardHandler
	{
		/// <summary>
		/// Starts at 0 and accumulates over every Handle callback.
		/// </summary>
		public int Price { get; set; }
		public void HandleBuff(BuffManager.Type buff, int count)
		{
			throw new NotSupportedException();
		}

		public void HandlePacks(Shop.Box pack, int count)
		{
			switch (pack)
			{
				case Shop.Box.Shop_Box1:
					// Each Shop_Box1 is priced at the seller's coin cost for one pack.
					Price += SellerManager.Instance.PackCoinsCost * count;
					return;
				default:
					throw new Exception();
			}

		}

		public void HandlePaint(PaintManager.Paint paint)
		{
			throw new NotSupportedException();
		}

		public void HandleRandomBuffs(int count)
		{
			throw new NotSupportedException();
		}

		public void HandleRandomItem(QuestReward.RandomElement e)
		{
			throw new NotSupportedException();
		}

		public void HandleRandomPaints(int count)
		{
			throw new NotSupportedException();
		}

		public void HandleRewardCarPart(CarPartId part, int count)
		{
			Price += CarPartsManager.Instance.GetCarPartInfo(part).SellPrice * count;
		}

		public void HandleRewardCurrency(InGameCurrencies currency, int count)
		{
			throw new NotSupportedException("QRPriceHandler invalid currency: " + currency);
		}

		public void HandleRewardItem(CollectableItem item, int count)
		{
			Price += item.SellPrice * count;
		}

		public void HandleRewardStamina(int stamina)
		{
			Price += WebConfigParams.Instance.StaminaSellerPricePerOne * stamina;
		}

		public void HandleRewardXP(int xp)
		{
			throw new NotSupportedException();
		}
	}
}
