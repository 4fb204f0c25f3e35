/*
 * Reads collected head-part counts for four fixed unit types from server save data and unlocks the
 * units that have any. CleanupBeforeOnLoad resets the list, and OnLoad fills it. After the save
 * service raises LoadedMultiple, the handler that Init subscribed marks still-locked units as
 * bought through the Heads method. Init must therefore run before loading, or nothing is unlocked.
 * OnSave writes nothing.
 */
using System.Linq;
using System.Collections.Generic;

public class UnitsHeadPartsManager : SaveGame.ISaveable
{
    private List<CreatureTemplate.CreatureType> unitsWithCollectedParts; 

    static UnitsHeadPartsManager instance = new UnitsHeadPartsManager();
    public static UnitsHeadPartsManager Instance 
    {
        get
        {
            return instance;
        }
    }

    public void Init()
    {
        SaveGame.SaveGameService.Instance.LoadedMultiple += OnSaveGameLoaded;
    }

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
        // A fresh list on each load keeps units from an earlier load from carrying over.
        unitsWithCollectedParts = new List<CreatureTemplate.CreatureType>();
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        CreatureTemplate.CreatureType[] oldHumans = {
            CreatureTemplate.CreatureType.h_charlotte,
            CreatureTemplate.CreatureType.h_cheechmarin,
            CreatureTemplate.CreatureType.h_carlos,
            CreatureTemplate.CreatureType.h_cop
        };

        for (int i = 0; i < oldHumans.Length; ++i)
		{
            // The key is "UnitHeadParts." plus the enum name; a missing key yields 0, so that unit
            // is not added.
            int count = loaderServer.LoadItem<int>("UnitHeadParts." + oldHumans[i].ToString(), 0);
            if (count > 0)
            {
                unitsWithCollectedParts.Add(oldHumans[i]);
            }
        }
    }

    private void OnSaveGameLoaded()
    {
        // Skips unit types with no template, and units that are already unlocked.
        IEnumerable<CreatureTemplate> units = 
            unitsWithCollectedParts.Select(u => UnitsManager.Instance.GetCreature(u)).Where(c => c != null).Where(c => UnitsManager.Instance.GetUnitUnlockInfo(c).IsLocked);
        foreach (CreatureTemplate unit in units)
        {
            UnitsManager.Instance.SetUnitBought(unit.UnitId, false, UnitsManager.UnitBuyMethod.Heads, null, 0);
        }
    }
}
