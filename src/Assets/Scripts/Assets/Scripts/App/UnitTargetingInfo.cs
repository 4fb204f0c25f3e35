using System.Collections.Generic;

// How far a unit sees and which unit types it attacks first.
public class UnitTargetingInfo
{
	public UnitTargetingInfo(int visRadius, List<CreatureTemplate.CreatureType> priorityTargets)
	{
		this.VisRadius = visRadius;
		this.PriorityTargets = priorityTargets;
	}

	public int VisRadius { get; private set; }

	public List<CreatureTemplate.CreatureType> PriorityTargets { get; private set; }

	public bool IsEnemyBaseAttacker
	{
		get
		{
			return this.PriorityTargets.Exists((CreatureTemplate.CreatureType t) => UnitsManager.IsBase(t));
		}
	}
}
