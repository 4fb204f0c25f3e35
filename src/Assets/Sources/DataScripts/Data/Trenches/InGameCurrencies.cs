/// <summary>
/// None is -1, and Coins through EC take 0 to 5, so Count equals 6, the number of real currencies.
/// </summary>
public enum InGameCurrencies
{
    None = -1,
    Coins,
    Spins,
    Prem,
    Badges,
    Tickets,
    EC,
    Count
}
