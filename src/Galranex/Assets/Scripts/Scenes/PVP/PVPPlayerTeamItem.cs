/*
 * Holds a PVP team's unit types, battle bonuses, positions and levels; each list stays null until
 * assigned.
 */
using System.Collections.Generic;
using UnityEngine;

public class PVPPlayerTeamView
{
    public PVPPlayerTeamView()
    {
    }

    public List<CreatureTemplate.CreatureType> Units { get; set; }
    public List<UnitUpgradeManager.BonusBattle> Bonuses { get; set; }
    public List<int> Positions { get; set; }
    public List<int> Levels { get; set; }
}
