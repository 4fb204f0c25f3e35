/*
 * Reads shop offers from a config dictionary whose entries use numbered keys such as
 * shop_coinpack1, shop_coinpack2 and so on, and turns each entry into a typed pack. Both loaders
 * count up from 1 and stop at the first number for which CommonReader.GetValues returns null, so a
 * gap in the numbering drops every later entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class ShopConfig
{

	public ShopConfig(Dictionary<string, object> config)
	{
		CoinPacks = LoadPacks(config, "coinpack");
		BoxPacks = LoadPacks(config, "boxpack");
		LegendaryBoxesIaps = LoadLegendaryBoxesIaps(config);
	}

	public List<PackForCurrency> CoinPacks { get; set; }
	public List<PackForCurrency> BoxPacks { get; set; }
	public List<IapLegendaryBoxes> LegendaryBoxesIaps { get; set; }

    private List<PackForCurrency> LoadPacks(Dictionary<string, object> dict, string key)
	{
		var packs = new List<PackForCurrency>();
		int counter = 1;
		while (true)
		{
			// firstTime is true only for the first key of each series.
			var packData = CommonReader.GetValues(dict, "shop_" + key + counter, firstTime: counter == 1);
			if (packData == null) return packs;
			packs.Add(PackForCurrency.Parse(packData));
			counter++;
		}
	}

	private List<IapLegendaryBoxes> LoadLegendaryBoxesIaps(Dictionary<string, object> dict)
	{
		var boxes = new List<IapLegendaryBoxes>();
		int counter = 1;
		while (true)
		{
			var boxData = CommonReader.GetValues(dict, "iap_legboxes" + counter, firstTime: counter == 1);
			if (boxData == null) return boxes;
			boxes.Add(IapLegendaryBoxes.Parse(boxData));
			counter++;
		}
	}

    public class PackForCurrency
    {
        public PackForCurrency()
		{
		}

	    public QuestReward Cost { get; private set; }

	    public QuestReward Reward { get; private set; }

	    /// <summary>
	    /// Throws if cost or reward is missing or is not a string; QuestReward.Parse then parses
	    /// each string.
	    /// </summary>
	    public static PackForCurrency Parse(Dictionary<string, object> dict)
	    {
		    QuestReward cost = QuestReward.Parse((string)dict["cost"]);
		    QuestReward reward = QuestReward.Parse((string)dict["reward"]);
		    return new PackForCurrency
		    {
		    	Cost = cost,
			    Reward = reward,
		    };
	    }
    }

    public class IapLegendaryBoxes
    {
        public IapLegendaryBoxes() { }

        public int BoxCount { get; private set; }

        public int Discount { get; private set; }

        public static IapLegendaryBoxes Parse(Dictionary<string, object> dict)
        {
	        // Convert.ToInt32 accepts both numbers and numeric strings, so the config may store
	        // either form.
	        int boxCount = Convert.ToInt32(dict["BoxCount"]);
	        int discount = Convert.ToInt32(dict["Discount"]);
	        return new IapLegendaryBoxes
	        {
		        BoxCount = boxCount,
		        Discount = discount,
	        };
        }
    }
}
