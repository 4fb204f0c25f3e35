/*
 * A rage-event human that runs its own loop instead of the usual one. Once initialised it walks
 * towards the right edge of the left team's base and fights only a melee target within reach. When
 * it reaches that edge it raises HumanAchievesBusDoor and removes itself from the battle.
 */
using System;
using System.Collections;
using UnityEngine;

// A survivor of the rage event: runs for the bus, fighting only what blocks its way, and is saved when it reaches the door.
public class RageEventHumanBehaviour : HumanBehaviour
{
    public event Action<RageEventHumanBehaviour> HumanAchievesBusDoor = a => { };

    public override void InitHuman(Spawner.SpawnInfo info)
    {
        DenyStartMainCoroutineOnInit = true;
        base.InitHuman(info);
        StartCoroutine(CoRunToBus());
    }

    private float BusDoorX
    {
        get { return GameController.Instance.LeftTeam.Base.Right; }
    }

    private IEnumerator CoRunToBus()
    {
        // The direction is fixed once. A unit at x 12 with the door at 4 gets -1 and walks left,
        // and its sprite's x scale is flipped to match.
        Targeter.MoveDirectionX = XYZ.x > BusDoorX ? -1 : 1;
        BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1f, 1f);

        while (!IsDead)
        {
            CheckTimelessWhileInMainCoroutine();

            if (Target != null && Target.IsDead)
            {
                ClearTarget();
            }

            // The product is positive or zero once the unit has reached or passed the door in its
            // direction. For example, x 3.5 with the door at 4 and direction -1 gives 0.5, so the
            // unit is saved.
            if ((XYZ.x - BusDoorX) * Targeter.MoveDirectionX >= 0f)
            {
                HumanAchievesBusDoor(this);
                GameController.Instance.UnitRegister.UnregisterUnit(this);
                MarkDisintegrated();
                Destroy();
                yield break;
            }

            ICommonBehaviour meleeTarget = Targeter.GetMeleeTarget(Target, ExtraMoveX);
            // Each action runs to its end here before death and the door are checked again.
            IEnumerator action = meleeTarget != null ? CoAttackMelee(meleeTarget, ClipIdle) : CoMoveWithoutTarget();
            while (action.MoveNext())
            {
                yield return action.Current;
            }
        }
    }
}
