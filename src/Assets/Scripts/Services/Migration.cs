using SaveGame;

// The gift for the players of the versions before the big update: a save game older than UpdateVersion owes them
// military packs, kept in the save game until they are claimed.
public class Migration : ISaveable
{
    private const int UpdateVersion = 20000;
    private const int GiftPacks = 3;
    private const string PacksToClaimKey = "Migration.PacksToClaim";

    private static readonly Migration instance = new Migration();

    public static Migration Instance
    {
        get { return instance; }
    }

    private int packsToClaim;

    public void ClaimPacks()
    {
        Shop.Instance.AddUnopenedPack(Shop.Box.Shop_Box1, packsToClaim);
        packsToClaim = 0;
    }

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverServer.SaveItem(PacksToClaimKey, packsToClaim);
    }

    void ISaveable.CleanupBeforeOnLoad()
    {
        packsToClaim = 0;
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        if (!SaveGameService.Instance.IsFirstLaunch && loaderServer.LoadedVersion < UpdateVersion)
            packsToClaim = GiftPacks;
        else
            packsToClaim = loaderServer.LoadItem(PacksToClaimKey, 0);
    }
}
