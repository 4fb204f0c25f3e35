/// <summary>
/// Builds a QuestReward that holds one entry: a currency amount, or exactly one shop box of the
/// given type.
/// </summary>
public static class QuestRewardFactory
{
	public static QuestReward FromCurrency(InGameCurrencies currencyType, int amount)
	{
		return new QuestReward
		{
			Currencies =
			{
				[currencyType] = amount
			}
		};
	}

    public static QuestReward OneShopBox(Shop.Box boxType)
    {
        return new QuestReward
        {
            Packs =
            {
                [boxType] = 1
            }
        };
    }
}
