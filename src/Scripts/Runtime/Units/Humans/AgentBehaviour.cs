/// <summary>
/// After the normal human setup, spawns an extra h_agent002 10 units back on both x and z. The
/// spawn info's direction, colour, resurrection, wave and bonus data are passed on to it, and the
/// visual-type check means a unit spawned as h_agent002 does not spawn another.
/// </summary>
public class AgentBehaviour : HumanRangeBehaviour
{
    public override void InitHuman(Spawner.SpawnInfo info)
    {
        base.InitHuman(info);

        if (info.VisualType != CreatureTemplate.CreatureType.h_agent002)
        {
            info.Spawner.SpawnUnit(CreatureTemplate.CreatureType.h_agent002, XYZ.x - 10f, XYZ.z - 10f, info.SpawnLookDirectionX, info.OverrideColor, info.ResurrectFrom, info.ResurrectCounter, info.FromStartWave, info.FromFinalWave, info.Bonus);
        }
    }
}
