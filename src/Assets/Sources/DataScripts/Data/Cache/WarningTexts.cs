/// <summary>
/// Groups string keys for warning messages as compile-time constants; four are dotted paths
/// starting with "gui.", while AlreadyPurchased is a bare key.
/// </summary>
public static class WarningTexts
{
    public const string NeedInsertItems = "gui.menu.upgrade.needItems";

    public const string AlreadyPurchased = "purchasedAlready";

    public const string NotEnoughMoney = "gui.btn.needmoney";

    public const string NoGameCenterLoginView = "gui.gameCenter.noLoginView";

    public const string NoPlayGamesLoginView = "gui.playGames.noLoginView";
}
