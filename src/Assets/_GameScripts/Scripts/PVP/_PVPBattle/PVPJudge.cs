/*
 * Listens to the unit register and, after each unit removal, checks both teams for units still
 * fighting. A team still fights while its spawner has pending units or it has a living unit that
 * is not its base. When either team stops, the judge unsubscribes and reports one winner through
 * the callback, at most once.
 */
using System;
using System.Linq;

// Decides a PvP fight: when one side has no fighting units left and nothing more to send, the other side wins.
public class PVPJudge : IDisposable
{
    private readonly UnitRegister unitRegister;
    private readonly Action<UnitTeam> judged;
    private bool disposed;

    public PVPJudge(UnitRegister unitRegister, Action<UnitTeam> judged)
    {
        this.unitRegister = unitRegister;
        this.judged = judged;
        unitRegister.UnitRemoved += OnUnitRemoved;
    }

    public void Dispose()
    {
        // Set before unsubscribing, so a removal handled after Dispose does nothing.
        disposed = true;
        unitRegister.UnitRemoved -= OnUnitRemoved;
    }

    private void OnUnitRemoved(ICommonBehaviour unit)
    {
        if (disposed)
        {
            return;
        }

        bool leftFights = IsFighting(UnitTeam.Left);
        bool rightFights = IsFighting(UnitTeam.Right);
        if (leftFights && rightFights)
        {
            return;
        }

        // Disposed before the callback, so removals caused by the callback cannot judge again.
        Dispose();
        // When both teams stop at once, leftFights is false and Right is reported.
        judged(leftFights ? UnitTeam.Left : UnitTeam.Right);
    }

    private bool IsFighting(UnitTeam team)
    {
        var spawner = GameController.Instance.GetTeam(team).Spawner as ZombieSpawner;
        return (spawner != null && spawner.HasPendingUnits)
            || unitRegister.GetUnits(team).Any(u => u.Type != UnitType.Base && !u.IsDead);
    }
}
