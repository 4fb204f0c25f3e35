/*
 * Runs the shop-bundle discount slot: at most one active discount, the tier it came from, the IDs
 * shown in the current iteration and a cooldown end, all stored through the server saver. Process
 * first retires the current discount: an unavailable one ends with no cooldown, and an expired one
 * starts its completion cooldown. Then, on map load after the cooldown or after a bundle purchase,
 * it asks the tier sequence for the next item and installs it through CreateDiscount. ConfigLoad
 * must run before Process, and OnLoad must have filled ShowedDiscountsIds_CurrentIteration before
 * a discount is created, because CreateDiscount adds to it. Changed is raised on every creation
 * and removal.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SaveGame;
using static Discount;
using static Shop;
using UnityEngine;

public sealed class DiscountShopBundleService : IService, ISaveable
{
	/// <summary>
	/// Server save keys for the current discount, the shown-ID set, the tier and the cooldown end.
	/// </summary>
	private const string SBTiersCurrent = "DiscountManager.SBTiers_Current";
	private const string SBTiersIteration = "DiscountManager.SBTiers_Iteration";
	private const string SBTiersTier = "DiscountManager.SBTiers_Tier";
	private const string SBCooldownCompleteDate = "DiscountManager.SBTiers_CooldownCompleteDate";
	public event DelegateISericeChanged Changed = (IService service) => { };

	public ServiceTypes ServiceType { get { return ServiceTypes.ShopBundle; } }
	
	public ISequence SequenceShopBundles { get; private set; }
	public ISequence SequenceConvertion { get; private set; }
	
	public ISavingDiscount Current { get; private set; }
	public HashSet<int> ShowedDiscountsIds_CurrentIteration { get; private set; }
	public bool RequireAggressiveBanner { get; set; }
	public int CurrentTier { get; private set; }
	public DateTime? CooldownCompleteDate { get; private set; }

	public void ConfigClear()
	{
		SequenceShopBundles = null;
		SequenceConvertion = null;
	}

	public bool ConfigLoad(Dictionary<string, object> dict, IConfigLoader configLoader)
	{
		SequenceShopBundles = configLoader.Load(dict, Sequence.ShopBundleTiers);
		SequenceConvertion = configLoader.Load(dict, Sequence.ShopBundleConvertion);

		(SequenceShopBundles as DiscountSequenceCostTiers).AlternativeSequence = SequenceConvertion;
		// A false result makes DiscountsManager.LoadItems report failure.
		return SequenceShopBundles != null && SequenceConvertion != null;
	}

    public void CleanupBeforeOnLoad()
    {
	    Current = null;
	    ShowedDiscountsIds_CurrentIteration = null;
	    // Tier 1 is the starting tier, the same default OnLoad uses when no tier was saved.
	    CurrentTier = 1;
	    CooldownCompleteDate = null;
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		JObject currentSerialized;
		// OnSave writes this key only while a discount is active, so a missing key means the slot
		// is empty.
		if (loaderServer.LoadItem(SBTiersCurrent, out currentSerialized, null))
		{
			Current = new DiscountSaving();
			Current.Load(currentSerialized);
		}

		JArray iterationSavingData = loaderServer.LoadItem(SBTiersIteration, new JArray());
		ShowedDiscountsIds_CurrentIteration = iterationSavingData.ToObject<HashSet<int>>();

		CurrentTier = loaderServer.LoadItem(SBTiersTier, 1);

		DateTime completeDate;
		// With no saved date the cooldown stays null, which the MapLoader branch treats as
		// complete.
		if (loaderServer.LoadItem(SBCooldownCompleteDate, out completeDate, DateTime.MinValue))
		{
			CooldownCompleteDate = completeDate;
		}
	}


	public void OnSave(ISaver saverLocal, ISaver saverServer)
	{
		if (Current != null)
		{
			saverServer.SaveItem(SBTiersCurrent, Current.CreateJObject());
		}

		if (ShowedDiscountsIds_CurrentIteration != null)
		{
			saverServer.SaveItem(SBTiersIteration, JArray.FromObject(ShowedDiscountsIds_CurrentIteration));
		}

		saverServer.SaveItem(SBTiersTier, CurrentTier);

		if (CooldownCompleteDate != null)
		{
			saverServer.SaveItem(SBCooldownCompleteDate, CooldownCompleteDate.Value);
		}
	}

	public void Process(ProcessReasons reason, DateTime now)
	{
		Log("ShopService process requested " + reason);
		if (Current != null)
		{
			// An unavailable discount ends now with a zero cooldown, so a new one can be picked in
			// this same call.
			if (!Current.Element.IsAvailable)
			{
				Log("Current is not available. Removing...");
				RemoveDiscountInternal(now, TimeSpan.Zero);
			}
			else if (now < Current.ExpectedEnd)
			{
				// A discount still running blocks any new selection, whatever the reason.
				Log("In progress. Return");
				return;
			}
			else
			{
				Log("End by ExpectedEnd");
				// The cooldown is measured from ExpectedEnd, not from now: ending at 10:00 with a
				// 2h cooldown and processed at 11:00 gives a cooldown end of 12:00.
				RemoveDiscountInternal(Current.ExpectedEnd, Current.OnCompleteCooldown);
			}
		}

		Log("Trying to make new discount...");
		ISequenceItem item = null;
		switch (reason)
		{
			case ProcessReasons.MapLoader:
				// A null cooldown counts as complete.
				if (CooldownCompleteDate == null || now >= CooldownCompleteDate)
				{
					Log("Cooldown complete. Select next...");
					item = SequenceShopBundles.SelectNext(this, SequenceShopBundles.GetAvailableForSelect(this), SelectNextReasons.CooldownComplete);
				}
				else
				{
					Log("Cooldown is NOT complete");
				}
				break;
			case ProcessReasons.ShopBundleBought:
				// A purchase selects the next item without checking the cooldown.
				item = SequenceShopBundles.SelectNext(this, SequenceShopBundles.GetAvailableForSelect(this), SelectNextReasons.Purchase);
				break;

			default:
				// Reaching the switch with any other reason throws, and ProcessDiscounts passes
				// its reason to this service as well.
				throw new Exception("Unexpected process reason: " + reason);
		}

		if (item == null)
		{
			Log("Selected is NULL");
		}
		else
		{
			CreateDiscount(item, now);
		}

		Log("ShopService process complete");
	}

	public void SetupShopBundleDiscountForce(ShopBundleType bundle, DateTime now) {
		var seqTiers = SequenceShopBundles as DiscountSequenceCostTiers;
		if (seqTiers == null) {
			throw new Exception("Failed to parse sequence as " + typeof(DiscountSequenceCostTiers).Name + " so can't force set shop bundle");
		}

		var item = seqTiers.GetByBundle(this, bundle);
		if (Current != null) {
			RemoveDiscountInternal(now, TimeSpan.Zero);
		}

		if (item == null) {
			throw new Exception("Failed to force set discount for " + bundle);
		}

		CreateDiscount(item, now);
	}

	private void CreateDiscount(ISequenceItem discount, DateTime now)
	{
		Log("Create discount");
		// Installing a discount clears any cooldown, records its ID in both shown-ID sets and
		// adopts its tier.
		Current = discount.CreateSavingDiscount(now);

		CooldownCompleteDate = null;

		ShowedDiscountsIds_CurrentIteration.Add(discount.ID);
		DiscountsManager.Instance.ShowedDiscountsIds_All.Add(discount.ID);
		CurrentTier = discount.Tier;

		Changed(this);
	}

	private void RemoveDiscountInternal(DateTime cancelTime, TimeSpan cooldown) {
		Log("Remove discount");
		
		if (Current == null)
		{
			throw new Exception("Failed to remove discount, because current discount is null");
		}

		// The cooldown end is the cancel time plus the cooldown; a zero cooldown makes it end at
		// the cancel time.
		CooldownCompleteDate = cancelTime.Add(cooldown);

		Current = null;
		Changed(this);
	}
}
