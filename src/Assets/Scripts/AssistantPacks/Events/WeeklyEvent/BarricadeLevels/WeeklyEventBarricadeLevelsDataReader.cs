/*
 * Buffers the numbered level entries found under the "barricadeLevel_" prefix. When
 * ConfigAndDateLoader raises Loaded, it pushes each entry into WeeklyEventManager.BarricadeLevels.
 * The singleton is built in a static field initializer, so the Loaded subscription happens when
 * the type initializes.
 */
using System.Collections.Generic;

class WeeklyEventBarricadeLevelsDataReader : CommonReader
{
    static WeeklyEventBarricadeLevelsDataReader instance = new WeeklyEventBarricadeLevelsDataReader();

    List<Dictionary<string, object>> hackLevelList = new List<Dictionary<string, object>>();

    public static WeeklyEventBarricadeLevelsDataReader Instance
    {
        get
        {
            return instance;
        }
    }

    public WeeklyEventBarricadeLevelsDataReader()
        :base("barricadeLevel_")
    {
        ConfigAndDateLoader.Instance.Loaded += Instance_Loaded;
    }

    void Instance_Loaded()
    {
        foreach (var entry in hackLevelList)
        {
            WeeklyEventManager.BarricadeLevels.AddLevel(entry);
        }

    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        var index = -1;
        while (true)
        {
            // Keys are probed as "0", "1", "2" and so on, stopping at the first missing one. With
            // entries 0, 1 and 3, only 0 and 1 are loaded.
            var hackEntry = GetPrefixedValue(dict, (++index).ToString()) as Dictionary<string, object>;
            if (hackEntry == null)
            {
                break;
            }

            hackLevelList.Add(hackEntry);
        }

        // After the loop, index equals the number of entries found, so the result is false only
        // when entry "0" is absent.
        return index != 0;
    }

    public override void ClearLoadedItems()
    {
        hackLevelList.Clear();
    }
}
