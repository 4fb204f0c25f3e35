/*
 * A singleton, made on first access, that builds its fixed set of quest objects in the constructor
 * and forwards saving and loading to each of them. Some quests get their key prefix in their
 * constructor; the others get it in each OnSave and OnLoad call. Before loading,
 * CleanupBeforeOnLoad disables CrashQuest. After the first OnLoad, CrashQuest is activated anew if
 * CrashHandler reports that the previous run crashed.
 */
using System;
using SaveGame;

// Holds the special quests of the map's quests panels and saves them.
public class SpecialQuestManager : ISaveable
{
    static SpecialQuestManager instance;

    /// <summary>
    /// Keeps the crash check to the first OnLoad of the process; later loads skip it.
    /// </summary>
    bool didCheckCrash;

    SpecialQuestManager()
    {
        // These prefixes are the quests' save keys, so changing one leaves earlier saves unread.
        CoinsVideo = new CoinsVideoQuest("Quest.CoinsVideo.");
        StaminaVideo = new StaminaVideoQuest("Quest.StaminaVideo.");
        SkipTimeBoxCoinsVideo = new SkipTimeBoxCoinsVideoQuest("Quest.SkipTimeBoxCoinsVideo.");
        RestartMissionStamina = new RestartMissionStaminaVideoQuest();
        CrashQuest = new CrashQuest();
        CrossPromoQuestDA = new CrossPromoQuest(CrossPromoQuest.PromoType.DownloadDA);
        Inbox = new InboxQuest();
        TimeBoxesQuest = new SpecialQuest();
        RouletteQuest = new SpecialQuest();
        WeeklyEventQuest = new SpecialQuest();
        OffersQuest = new SpecialQuest();
        RateGameQuest = new SpecialQuest();
        DailyQuest = new SpecialQuest();
        ValuePackQuest = new SpecialQuest();
    }

    public static SpecialQuestManager Instance
    {
        // Created on first access, and the same object from then on.
        get { return instance ?? (instance = new SpecialQuestManager()); }
    }

    public CoinsVideoQuest CoinsVideo { get; private set; }
    public StaminaVideoQuest StaminaVideo { get; private set; }
    public SkipTimeBoxCoinsVideoQuest SkipTimeBoxCoinsVideo { get; private set; }
    public RestartMissionStaminaVideoQuest RestartMissionStamina { get; private set; }
    public CrashQuest CrashQuest { get; private set; }
    public CrossPromoQuest CrossPromoQuestDA { get; private set; }
    public InboxQuest Inbox { get; private set; }
    public SpecialQuest TimeBoxesQuest { get; private set; }
    public SpecialQuest RouletteQuest { get; private set; }
    public SpecialQuest WeeklyEventQuest { get; private set; }
    public SpecialQuest OffersQuest { get; private set; }
    public SpecialQuest RateGameQuest { get; private set; }
    public SpecialQuest DailyQuest { get; private set; }
    public SpecialQuest ValuePackQuest { get; private set; }

    public VideoQuest GetVideoQuest(BaseQuestButton.QuestType type)
    {
        switch (type)
        {
            case BaseQuestButton.QuestType.CoinsVideo:
                return CoinsVideo;
            case BaseQuestButton.QuestType.StaminaVideo:
                return StaminaVideo;
        }

        // Only the coins and stamina video quests are returned; any other type throws.
        throw new ArgumentException("SpecialQuestManager.GetVideoQuest() not a video quest: " + type);
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        CoinsVideo.OnSave(saverLocal, saverServer);
        StaminaVideo.OnSave(saverLocal, saverServer);
        SkipTimeBoxCoinsVideo.OnSave(saverLocal, saverServer);
        CrashQuest.OnSave(saverLocal, saverServer);
        CrossPromoQuestDA.OnSave(saverLocal, saverServer);
        // Each prefix here must match the one in OnLoad, or the quest's state is saved under one
        // key and read from another.
        Inbox.OnSave("Quest.Inbox.", saverLocal, saverServer);
        TimeBoxesQuest.OnSave("Quest.TimeBoxes.", saverLocal, saverServer);
        RouletteQuest.OnSave("Quest.Roulette.", saverLocal, saverServer);
        WeeklyEventQuest.OnSave("Quest.WeeklyEvent.", saverLocal, saverServer);
        OffersQuest.OnSave("Quest.Offers.", saverLocal, saverServer);
        RateGameQuest.OnSave("Quest.RateGame.", saverLocal, saverServer);
        DailyQuest.OnSave("Quest.Daily.", saverLocal, saverServer);
        ValuePackQuest.OnSave("Quest.ValuePack.", saverLocal, saverServer);
    }

    public void CleanupBeforeOnLoad()
    {
        // SaveGameService runs every cleanup before any OnLoad, so CrashQuest starts each load
        // disabled and is then set from the saved state.
        CrashQuest.Disable();
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        CoinsVideo.OnLoad(loaderLocal, loaderServer);
        StaminaVideo.OnLoad(loaderLocal, loaderServer);
        SkipTimeBoxCoinsVideo.OnLoad(loaderLocal, loaderServer);
        CrashQuest.OnLoad(loaderLocal, loaderServer);
        CrossPromoQuestDA.OnLoad(loaderLocal, loaderServer);
        Inbox.OnLoad("Quest.Inbox.", loaderLocal, loaderServer);
        TimeBoxesQuest.OnLoad("Quest.TimeBoxes.", loaderLocal, loaderServer);
        RouletteQuest.OnLoad("Quest.Roulette.", loaderLocal, loaderServer);
        WeeklyEventQuest.OnLoad("Quest.WeeklyEvent.", loaderLocal, loaderServer);
        OffersQuest.OnLoad("Quest.Offers.", loaderLocal, loaderServer);
        RateGameQuest.OnLoad("Quest.RateGame.", loaderLocal, loaderServer);
        DailyQuest.OnLoad("Quest.Daily.", loaderLocal, loaderServer);
        ValuePackQuest.OnLoad("Quest.ValuePack.", loaderLocal, loaderServer);

        if (!didCheckCrash)
        {
            didCheckCrash = true;
            // Checked after CrashQuest.OnLoad, so the loaded state can't overwrite a new
            // activation.
            if (CrashHandler.Instance.PreviousRunCrashed)
            {
                CrashQuest.ActivateNew();
            }
        }
    }
}
