// The battle's debug switches: a simulation runs battles with no tutorials, for balance checks in development builds.
public class DebugManager
{
    public bool IsSimulationInProgress()
    {
        return !Game.IsProduction && Settings.Instance.LocalSave.DebugSimulation;
    }
}
