/*
 * Base class for one kind of unlock rule. OffersManager creates a single instance per kind, and
 * every offer that names that kind shares it. Per-offer parameters go into the offer's CustomData,
 * keyed by the instance. HaveChanges raises ExpectChanges, which makes each subscribed offer
 * re-evaluate itself.
 */
using System;
using System.Collections.Generic;

public abstract class OfferUnlocker
{
    public abstract void LoadCustomOfferData(CommonReader reader, Dictionary<string, object> config, int id, Dictionary<OfferUnlocker, object> data);

    public abstract bool IsOfferUnlocked(Offer offer);

    public event Action<OfferUnlocker> ExpectChanges = (OfferUnlocker a) => { };

    public void HaveChanges()
    {
        ExpectChanges(this);
    }

    /// <summary>
    /// Throws if this unlocker was not loaded for the offer, or if the stored data has another
    /// type.
    /// </summary>
    public T GetCustomData<T>(Offer offer)
    {
        return (T)offer.Config.CustomData[this];
    }
}
