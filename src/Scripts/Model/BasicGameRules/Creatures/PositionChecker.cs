/*
 * Helpers for battlefield positions. One marks an object as clickable the first time it lies
 * inside the scrollable field's inner span. The other tests whether a point lies past a team's
 * spawner fire line on that team's side.
 */
using UnityEngine;

public static class PositionChecker
{
    public static void CheckBehaviourInClicableZoneLocating(CommonBehaviour behaviour)
    {
        if (behaviour.InClickableZone)
        {
            return;
        }

        if(GameController.Instance == null)
        {
            return;
        }
        
        if(GameController.Instance.LeftTeam == null || GameController.Instance.LeftTeam.Base == null)
        {
            return;
        }

        if (GameController.Instance.RightTeam == null || GameController.Instance.RightTeam.Base == null)
        {
            return;
        }

        var unit = behaviour as CommonUnitBehaviour;

        // A unit without a creature is skipped here and can be checked again on a later call.
        if (unit != null && unit.Creature == null)
        {
            return;
        }

        // The span shrinks by the scroller's half elastic zone at both ends. With a half size of
        // 32, it is the open interval (-350, 352).
        var minX = -382 + GameController.Instance.Scroller.HalfElasticZoneSize;
        var maxX = 384 - GameController.Instance.Scroller.HalfElasticZoneSize;
        var objectX = behaviour.XZ.x;

        if (minX < objectX && objectX < maxX)
        {
            // The flag and the event fire only once, because a set flag makes the method return
            // early above.
            behaviour.InClickableZone = true;
            Events.Instance.EnteredInClickableZone(behaviour);
        }
    }

    public static bool IsPointInsideBase(UnitTeam team, Vector3 point)
    {
        if (team == UnitTeam.Left)
        {
            // Left base lies below the spawner line and right base above it. Any other team value
            // returns false.
            if (point.x < GameController.Instance.GetTeam(team).Spawner.XPosUnderShooterFire)
            {
                return true;
            }
        }
        else if (team == UnitTeam.Right)
        {
            if (point.x > GameController.Instance.GetTeam(team).Spawner.XPosUnderShooterFire)
            {
                return true;
            }
        }

        return false;
    }
}
