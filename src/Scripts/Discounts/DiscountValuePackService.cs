/*
 * Runs the value-pack discount slot, acting only during map-load processing and only once the save
 * is loaded and the player has the configured minimum rank. It keeps one current discount, a
 * cooldown end, the start time of the last discount and the IDs shown in the current iteration.
 * Process retires an unavailable or expired discount, waits for a non-null cooldown to pass, then
 * selects from the sequence. When nothing is left to select, it clears the shown IDs once to start
 * a new iteration and tries again. A null cooldown with no current discount blocks selection.
 * OnLoad turns that state into a MinValue cooldown, which is ready at once.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using static Discount;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;

public sealed class DiscountValuePackService : IService, ISaveable
{
	public event DelegateISericeChanged Changed = (_) => { };
	public ServiceTypes ServiceType { get { return ServiceTypes.ValuePack; } }
	
	private ISequence SequenceValuePacks { get; set; }

	public ISavingDiscount Current { get; private set; }
	public HashSet<int> ShowedDiscountsIds_CurrentIteration { get; private set; }
	public bool RequireAggressiveBanner { get; set; }
	public DateTime LastDiscountStarted { get; private set; }
	public DateTime? CooldownCompleteDate { get; private set; }
	/// <summary>
	/// Value packs have no tiers, so the tier is always 0.
	/// </summary>
	public int CurrentTier { get { return 0; } }

	public void ConfigClear()
	{
		SequenceValuePacks = null;
	}

	public bool ConfigLoad(Dictionary<string, object> dict, IConfigLoader configLoader)
	{
		SequenceValuePacks = configLoader.Load(dict, Sequence.ValuePack);

		return SequenceValuePacks != null;
	}
	
	public void CleanupBeforeOnLoad()
    {
	    Current = null;
	    ShowedDiscountsIds_CurrentIteration = null;
	    // With MinValue here, any shop purchase time later than MinValue makes the next creation
	    // attempt skip the pack.
	    LastDiscountStarted = DateTime.MinValue;
	    CooldownCompleteDate = null;
    }
	
	
	public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		DateTime completeDate;
		if (loaderServer.LoadItem("DiscountManager.ValuePacksCooldownCompleteDate", out completeDate, DateTime.MinValue))
		{
			Log("Loaded cooldown complete date");
			CooldownCompleteDate = completeDate;
		}

		JObject currentSerialized;
		if (loaderServer.LoadItem("DiscountManager.CurrentValuePack", out currentSerialized, null))
		{
			Log("Loaded CurrentValuePack");
			Current = new DiscountSaving();
			Current.Load(currentSerialized);
		}

		LastDiscountStarted = loaderServer.LoadItem("DiscountManager.LastValuePackDiscountStarted", DateTime.MinValue);
		JArray iterationSavingData = loaderServer.LoadItem("DiscountManager.ShowedDiscountsIds_ValuePacks_CurrentIteration", new JArray());
		ShowedDiscountsIds_CurrentIteration = iterationSavingData.ToObject<HashSet<int>>();

		// When nothing was saved for either value, the cooldown is set as already over so the next
		// map-load processing can select a pack.
		if (!CooldownCompleteDate.HasValue && Current == null)
		{
			Log("Cooldown and current valuePack is null. Set cooldown complete as DateTime.MinValue");
			CooldownCompleteDate = DateTime.MinValue;
		}

		Log("Save loaded: " + ServiceType);
	}




	public void OnSave(ISaver saverLocal, ISaver saverServer)
	{
		if (CooldownCompleteDate != null)
		{
			saverServer.SaveItem("DiscountManager.ValuePacksCooldownCompleteDate", CooldownCompleteDate.Value);
		}

		if (Current != null)
		{
			saverServer.SaveItem("DiscountManager.CurrentValuePack", Current.CreateJObject());
		}

		// The shown-ID set is written unconditionally, so OnLoad must have filled it before a
		// save.
		saverServer.SaveItem("DiscountManager.ShowedDiscountsIds_ValuePacks_CurrentIteration", JArray.FromObject(ShowedDiscountsIds_CurrentIteration));
		saverServer.SaveItem("DiscountManager.LastValuePackDiscountStarted", LastDiscountStarted);
	}

	public void Process(ProcessReasons reason, DateTime now)
	{
		// Every reason except MapLoader is ignored, including ProcessReasons.None.
		if (reason != ProcessReasons.MapLoader)
		{
			return;
		}

		if (!SaveGameService.Instance.IsLoaded)
		{
			throw new Exception("ProcessValuePack(): save is not loaded");
		}

		Log("Processing valuePacks...");

		if (RankStorage.Instance.PlayerLevel < WebConfigParams.Instance.ValuePacksMinRank)
		{
			// Below the rank the slot is cleared without raising Changed, and the cooldown becomes
			// null. Selection stays blocked until a reload: OnSave skips the null cooldown, and
			// OnLoad then turns it into MinValue.
			Current = null;
			CooldownCompleteDate = null;
			Log("Too small player rank...");

			return;
		}

		if (Current != null)
		{
			if (!Current.Element.IsAvailable)
			{
				Log("Cooldown is no longer available. Removing discount...");
				// An unavailable pack ends now with no cooldown. Because the cooldown end then
				// equals now, the check below lets a new pack be selected in the same call.
				RemoveValuePackInternal(now, TimeSpan.Zero);
			}
			else if (now < Current.ExpectedEnd)
			{
				Log("ValuePack in progress. Processing discounts complete.");
				return;
			}
			else
			{
				Log("Cooldown complete. Removing valuePack...");
				// An expired pack starts its cooldown from ExpectedEnd, so that time counts toward
				// the cooldown.
				RemoveValuePackInternal(Current.ExpectedEnd, Current.OnCompleteCooldown);
			}
		}

		// Also reached right after a removal: a pack with a 4h completion cooldown that ended at
		// 10:00 blocks selection until 14:00.
		if (CooldownCompleteDate == null || now < CooldownCompleteDate)
		{
			Log("Cooldown in progress. Processing valuePacks complete.");
			return;
		}


		IEnumerable<ISequenceItem> availableDiscounts = SequenceValuePacks.GetAvailableForSelect(this);
		if (availableDiscounts.Any())
		{
			ISequenceItem selected = SequenceValuePacks.SelectNext(this, availableDiscounts, SelectNextReasons.Default);
			CreateValuePackDiscount(selected, now);
			Log("Selected discount from valuePack sequence. Processing valuePacks complete.");
			return;
		}

		// An empty shown set with nothing available means the sequence offers nothing even for a
		// fresh iteration, so clearing would not help.
		if (ShowedDiscountsIds_CurrentIteration.Count < 1)
		{
			Log("Nothing to show. ShowedDiscountsIds_ValuePacks_CurrentIteration is empty. Processing discounts complete.");
			return;
		}

		// Starts a new iteration so items already shown become selectable again; the retry happens
		// only once.
		ShowedDiscountsIds_CurrentIteration.Clear();

		availableDiscounts = SequenceValuePacks.GetAvailableForSelect(this);
		if (availableDiscounts.Any())
		{
			ISequenceItem selected = SequenceValuePacks.SelectNext(this, availableDiscounts, SelectNextReasons.Default);
			CreateValuePackDiscount(selected, now);
			Log("Selected discount from valuePack sequence. Processing valuePacks complete.");
			return;
		}
	}

	private void CreateValuePackDiscount(ISequenceItem discount, DateTime now)
	{
        Log("Creating valuePack by: " + discount.ToString());
        // If the shop recorded a purchase after the last pack started, no pack is shown. Instead a
        // cooldown of the item's OnCompleteCooldown starts from now, with no Changed event.
        // LastDiscountStarted becomes MaxValue, so the next attempt always passes this check.
        if (Shop.Instance.LastPurchaseDateTime > LastDiscountStarted)
        {
	        LastDiscountStarted = DateTime.MaxValue;
	        CooldownCompleteDate = now + discount.OnCompleteCooldown;
	        Current = null;
	        return;
        }

		Current = discount.CreateSavingDiscount(now);
		LastDiscountStarted = now;
		CooldownCompleteDate = null;

		if (!ShowedDiscountsIds_CurrentIteration.Contains(discount.ID))
		{
			ShowedDiscountsIds_CurrentIteration.Add(discount.ID);
		}
		DiscountsManager.Instance.ShowedDiscountsIds_All.Add(discount.ID);

		Changed(this);
	}

	private void RemoveValuePackInternal(DateTime cancelTime, TimeSpan cooldown)
	{
		if (Current == null)
		{
			throw new Exception("Failed to remove discount, because current discount is null");
		}

		// The log below reads CooldownCompleteDate, so it is set before Current is cleared.
		CooldownCompleteDate = cancelTime.Add(cooldown);
		Log("Removing valuePack: " + Current.Element + "; Cooldown complete at: " + CooldownCompleteDate.Value.ToShortDateString() + " " + CooldownCompleteDate.Value.ToShortTimeString());
		Current = null;

		Changed(this);
	}

	public void RemoveCurrentValuePack(DateTime now)
	{
		Log("Requested valuePack remove");
		RemoveValuePackInternal(now, Current.OnCompleteCooldown);
		// Process returns at once for ProcessReasons.None, so this call selects nothing; a new
		// pack waits for the next map-load processing after the cooldown.
		Process(ProcessReasons.None, now);
	}
}
