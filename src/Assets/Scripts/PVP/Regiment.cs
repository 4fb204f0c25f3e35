using System.Collections.Generic;

namespace Regiment
{
    /// <summary>
    /// A rival of the PVP room kept by PVPServerStub: its score and its team.
    /// </summary>
    public class Rival
    {
        public string Gcid;
        public string Nick;
        public int Score;
        public bool DefeatedByMe;
        public PVPPlayerTeamView Team = new PVPPlayerTeamView
        {
            Units = new List<CreatureTemplate.CreatureType>(),
            Bonuses = new List<UnitUpgradeManager.BonusBattle>(),
            Positions = new List<int>(),
            Levels = new List<int>()
        };
    }
}
