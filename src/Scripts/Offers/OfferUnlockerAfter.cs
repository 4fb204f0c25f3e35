/*
 * Unlocks an offer once another offer, given by the offer_id_after key, has passed or all of its
 * targets are already owned. It re-signals whenever the manager reports a change or a unit is
 * claimed.
 */
using System;
using System.Collections.Generic;

public class OfferUnlockerAfter : OfferUnlocker
{
    public OfferUnlockerAfter()
    {
        OffersManager.Instance.Changed += HaveChanges;
        UnitsManager.Instance.UnitClaimed += NewUnitCanBeHired;
    }

    private void NewUnitCanBeHired(CreatureTemplate.CreatureType unit)
    {
        HaveChanges();
    }

    public override void LoadCustomOfferData(CommonReader reader, Dictionary<string, object> config, int id, Dictionary<OfferUnlocker, object> data)
    {
        var afterData = new AfterUnlockerData();
        afterData.After = Convert.ToInt32(reader.GetValue(config, "offer_" + id + "_after", null, true));
        data.Add(this, afterData);
    }

    /// <summary>
    /// An unknown offer id fails both checks, so the offer stays locked.
    /// </summary>
    public override bool IsOfferUnlocked(Offer offer)
    {
        var data = this.GetCustomData<AfterUnlockerData>(offer);
        if (OffersManager.Instance.IsOfferPassed(data.After))
            return true;

        if (OffersManager.Instance.IsOfferTargetsInPlayerCollection(data.After))
            return true;

        return false;
    }

    private class AfterUnlockerData
    {
        public int After { get; set; }
    }
}
