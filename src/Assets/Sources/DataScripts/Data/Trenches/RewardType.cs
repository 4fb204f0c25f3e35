/// <summary>
/// Nine reward categories numbered 0 to 8, from Coins to Paints.
/// </summary>
public enum RewardType
{
    Coins,
    Prem,
    Experience,
    Stamina,
    ShopBox1,
    LegBox,
    Items,
    Buffs,
    Paints
}
