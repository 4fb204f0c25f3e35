/*
 * Unlocks an offer once the rank level from offer_id_rank is reached and its reward taken. Taking
 * any rank reward signals the subscribed offers.
 */
using System;
using System.Collections.Generic;

public class OfferUnlockerRank : OfferUnlocker
{
    public OfferUnlockerRank()
    {
        RankStorage.Instance.RewardTaken += HaveChanges;
    }

    public override bool IsOfferUnlocked(Offer offer)
    {
        var data = this.GetCustomData<RankUnlockerData>(offer);
        return RankStorage.Instance.IsLevelReachedAndRewardTaken(data.Rank);
    }

    public override void LoadCustomOfferData(CommonReader reader, Dictionary<string, object> config, int id, Dictionary<OfferUnlocker, object> data)
    {
        var rankData = new RankUnlockerData();
        rankData.Rank = Convert.ToInt32(reader.GetValue(config, "offer_" + id + "_rank", null, true));
        data.Add(this, rankData);
    }

    private class RankUnlockerData
    {
        public int Rank { get; set; }
    }
}
