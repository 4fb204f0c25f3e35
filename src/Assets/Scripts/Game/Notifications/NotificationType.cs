/// <summary>
/// Виды локальных уведомлений; значение служит идентификатором уведомления на устройстве
/// </summary>
public enum NotificationType
{
    StaminaFull = 1,
    ClaimTimeBox,
    ClaimBuff,
    SpinsRestored,
    Roulette,
    ShopBundleEnd,
    ValuePackEnd,
    EventStarted,
    EventFinished,
    NoOneEventTry,
    PVPLeagueEnded,
    PVPLeagueEndedSoon,
}
