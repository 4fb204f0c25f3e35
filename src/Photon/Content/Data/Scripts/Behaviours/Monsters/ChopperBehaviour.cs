/*
 * Spawns a dust explosion 35 units ahead, in the move direction, each time its attack animation
 * event fires.
 */
using UnityEngine;

public class ChopperBehaviour : ZombieBehaviour
{
    protected override void OnAttackTriggered()
    {
        base.OnAttackTriggered();
        
        Vector3 moveForward = new Vector3(Targeter.MoveDirectionX * 35f, 0f, 0f);
        Vector3 pos = XYZ + moveForward;
        Instantiate(GameController.Instance.BattleEffects.FxDustExplosion, pos, Quaternion.identity);
    }
}
