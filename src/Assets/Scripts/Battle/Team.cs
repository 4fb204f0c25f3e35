// One side of the battle: its base, the spawner that brings its units, and for the player's side the bus and the courage.
public class Team
{
    public Team(UnitTeam side)
    {
        Side = side;
    }

    public UnitTeam Side { get; private set; }
    public CommonBaseBehaviour Base { get; set; }
    public Spawner Spawner { get; set; }
    public BattleBus BattleBus { get; set; }
    public WaterManager WaterManager { get; set; }
}
