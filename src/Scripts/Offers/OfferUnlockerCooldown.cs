/*
 * Keeps an offer locked while another offer is active, and until a configured number of minutes
 * has passed since the latest passed offer.
 */
using System;
using System.Collections.Generic;
using SaveGame;

public class OfferUnlockerCooldown : OfferUnlocker
{
    public override bool IsOfferUnlocked(Offer offer)
    {
        var data = this.GetCustomData<CooldownUnlockerData>(offer);
        // A running offer is not blocked by its own cooldown.
        if (offer.IsOfferInProgress())
            return true;

        if (OffersManager.Instance.GetActiveOffer() != null)
            return false;

        // The latest passed time across all offers is used. If no offer has passed, this is
        // MinValue, so the wait is already over. With a last pass at 12:00 and a cooldown of 30
        // minutes, the offer unlocks strictly after 12:30.
        var lastOfferTime = OffersManager.Instance.GetLastPassedTime();
        var offerTime = lastOfferTime + data.Cooldown;
        return offerTime < ConfigAndDateLoader.Instance.NTPBasedDate;
    }

    public override void LoadCustomOfferData(CommonReader reader, Dictionary<string, object> config, int id, Dictionary<OfferUnlocker, object> data)
    {
        var cooldownData = new CooldownUnlockerData();
        cooldownData.Cooldown = OffersManager.ParseConfigTime(Convert.ToSingle(reader.GetValue(config, "offer_" + id + "_cooldown", null, true)));
        data.Add(this, cooldownData);
    }

    private class CooldownUnlockerData
    {
        public TimeSpan Cooldown { get; set; }
    }
}
