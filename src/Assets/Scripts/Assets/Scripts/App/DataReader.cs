using System.Collections.Generic;

// Holds the targeting info of each unit type, as UnitsManager reads it from the config.
public class DataReader
{
	private static DataReader instance = new DataReader();

	private Dictionary<CreatureTemplate.CreatureType, UnitTargetingInfo> targetingInfos = new Dictionary<CreatureTemplate.CreatureType, UnitTargetingInfo>();

	public static DataReader GetInstance()
	{
		return DataReader.instance;
	}

	public void AddUnitTargetingInfo(CreatureTemplate.CreatureType unitId, UnitTargetingInfo info)
	{
		this.targetingInfos[unitId] = info;
	}

	public UnitTargetingInfo GetUnitTargetingInfo(CreatureTemplate.CreatureType unitId)
	{
		return this.targetingInfos[unitId];
	}
}
