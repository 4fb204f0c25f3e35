/*
 * The singleton's constructor subscribes to battle starts and scene changes. Init must then create
 * the Firehose client before any event is logged, since LogEvent and Dispose use it. Each public
 * Log method passes a name and alternating key/value parameters to LogEvent, which builds a flat
 * JSON object from them. Mission stats begin on each battle start and are sent once the scene
 * controller becomes something other than a GameController.
 */
using System.Collections.Generic;
using Amazon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

// The game's analytics events: each one is a name and its parameters, written to the log as a JSON record and handed to the
// AWS Kinesis Firehose client, which sends the records to the analytics' delivery stream.
public class Analytics
{
    // The units hired in the current battle, reported when the battle scene is left.
    public class MissionStats
    {
        public MissionStats(int missionId)
        {
            MissionId = missionId;
            HiredUnits = new Dictionary<CreatureTemplate.CreatureType, int>();
        }

        public int MissionId { get; private set; }
        public Dictionary<CreatureTemplate.CreatureType, int> HiredUnits { get; private set; }

        public void AddUnit(CreatureTemplate.CreatureType unitId)
        {
            int count;
            // TryGetValue leaves count at 0 for a new unit, so the first hire stores 1 and each
            // later hire adds 1.
            HiredUnits.TryGetValue(unitId, out count);
            HiredUnits[unitId] = count + 1;
        }
    }

    // The delivery stream's name and region and its AWS account's keys are not in the project (a build brings its own): the
    // client is made with empty keys, and the records it can't put wait in the stream's file for the next send.
    private const string FirehoseStreamName = "analytics";
    private const string FirehoseRegion = "us-east-1";

    private static readonly Analytics instance = new Analytics();

    private AWSKinesisFirehose firehose;

    public static Analytics Instance
    {
        get { return instance; }
    }

    private Analytics()
    {
        Events.Instance.BattleStart += OnBattleStart;
        Game.Instance.SceneControllerChanged += OnSceneControllerChanged;
    }

    public MissionStats CurrentMissionStats { get; private set; }

    public void Init()
    {
        firehose = new AWSKinesisFirehose(string.Empty, string.Empty, FirehoseStreamName, RegionEndpoint.GetBySystemName(FirehoseRegion));
        Game.Instance.ApplicationResumed += firehose.OnApplicationResumed;
    }

    public void Dispose()
    {
        firehose.Dispose();
    }

    private void OnBattleStart(int missionId)
    {
        // A new battle replaces any stats not yet sent.
        CurrentMissionStats = new MissionStats(missionId);
    }

    private void OnSceneControllerChanged(SceneController sceneController)
    {
        // A switch to another GameController keeps counting; the report goes out on the first
        // controller that isn't a battle, and clearing the stats stops a second report.
        if (CurrentMissionStats == null || sceneController is GameController)
            return;

        // The hired units go as a JSON object keyed by unit type names: for example, two hires of
        // one type give that type's name mapped to 2.
        LogEvent("MissionStats", "mission", CurrentMissionStats.MissionId, "hiredUnits", JObject.FromObject(CurrentMissionStats.HiredUnits));
        CurrentMissionStats = null;
    }

    private void LogEvent(string name, params object[] parameters)
    {
        var record = new JObject { { "event", name } };
        // Parameters are read in pairs; an odd trailing one is dropped, and each key must be a
        // string. LogEvent("RankClaimed", "rank", 5) yields {"event":"RankClaimed","rank":5}.
        for (int i = 0; i + 1 < parameters.Length; i += 2)
            record[(string)parameters[i]] = parameters[i + 1] == null ? JValue.CreateNull() : JToken.FromObject(parameters[i + 1]);

        // Formatting.None keeps each record on one line, both in the log and in the stream.
        var json = record.ToString(Formatting.None);
        Debug.Log("Analytics " + json);
        firehose.PutRecord(json);
    }

    public void LogEventAuth(string userId, string alias)
    {
        // Either value may be null; it then appears as JSON null rather than being left out.
        LogEvent("Auth", "userId", userId, "alias", alias);
    }

    public void LogEventCompletedTutorial(int tutorial, int step)
    {
        LogEvent("CompletedTutorial", "tutorial", tutorial, "step", step);
    }

    public void LogEventRankClaimed(int rank)
    {
        LogEvent("RankClaimed", "rank", rank);
    }

    public void LogEventTeamChanged()
    {
        LogEvent("TeamChanged");
    }

    public void LogEventUnitPurchased(CreatureTemplate.CreatureType unitId, bool forHeads, int cost)
    {
        // Enum values go as their names, as text, rather than as numbers.
        LogEvent("UnitPurchased", "unit", unitId.ToString(), "forHeads", forHeads, "cost", cost);
    }

    public void LogEventUnitUpgraded(CreatureTemplate.CreatureType unitId, int level, int coins)
    {
        LogEvent("UnitUpgraded", "unit", unitId.ToString(), "level", level, "coins", coins);
    }

    public void LogEventCraft(CollectableItem item, int cost)
    {
        LogEvent("Craft", "item", item.ToString(), "cost", cost);
    }

    public void LogEventCoinsSpent(string reason, int coins)
    {
        LogEvent("CoinsSpent", "reason", reason, "coins", coins);
    }

    public void LogSoldToSeller(int itemsCount, int totalCost)
    {
        LogEvent("SoldToSeller", "items", itemsCount, "cost", totalCost);
    }

    public void LogRewardReceived(string source, QuestReward reward)
    {
        // The reward goes as its save string rather than as a nested object.
        LogEvent("RewardReceived", "source", source, "reward", QuestRewardSaveToString.SaveToString(reward));
    }

    public void LogWatchOffer(Shop.ShopBundleType bundle)
    {
        LogEvent("WatchOffer", "bundle", bundle.ToString());
    }

    public void LogOfferConversion(ProductId productId, OfferContent.Parent parent, bool bought)
    {
        // bought tells whether the offer led to a purchase; both outcomes share one event name.
        LogEvent("OfferConversion", "product", productId.ToString(), "parent", parent.ToString(), "bought", bought);
    }

    public void LogBoughtShopBundle(Shop.ShopBundleType bundle, Billing.ProductId productId, string shopProductId)
    {
        LogEvent("BoughtShopBundle", "bundle", bundle.ToString(), "product", productId.ToString(), "shopProduct", shopProductId);
    }

    // Details that carry receipts go to the log in development builds only.
    public void LogEventPurchaseInfo(string stage, string info, bool isDevelopmentOnly = false)
    {
        // In production such info is blanked, but the event is still sent, so its stage is still
        // logged.
        if (isDevelopmentOnly && Game.IsProduction)
            info = string.Empty;

        LogEvent("PurchaseInfo", "stage", stage, "info", info);
    }

    public void LogEventVideoWatched(string adNetwork, string zone, bool didEarnReward, int rewardsClaimedInARow)
    {
        LogEvent("VideoWatched", "network", adNetwork, "zone", zone, "rewarded", didEarnReward, "inARow", rewardsClaimedInARow);
    }

    public void LogEventNotification(bool isAllowed)
    {
        LogEvent("Notification", "allowed", isAllowed);
    }

    public void LogEventCrossPromoShowed(CrossPromoQuest.PromoType promoType)
    {
        LogEvent("CrossPromoShowed", "promo", promoType.ToString());
    }

    public void LogEventOpenCrossPromoLink(CrossPromoQuest.PromoType promoType)
    {
        LogEvent("OpenCrossPromoLink", "promo", promoType.ToString());
    }
}
