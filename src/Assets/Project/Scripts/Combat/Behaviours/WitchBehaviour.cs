/*
 * A zombie that runs slowly forward until a target is detected within 300 units ahead. It then
 * cries once, with an effect and a sound, and switches to fast running. A target in melee range is
 * attacked, after which speed drops back to slow. Both speeds are randomized around 110 and 200 at
 * init. Subclasses can hook CoTargetFound and Cry or change IgnoreRunToBase and CanWalk, and the
 * unit is destroyed once it is away from the battlefield.
 */
using System.Collections;
using UnityEngine;

public class WitchBehaviour : ZombieBehaviour
{
    private FxDustExplosion cry;
    /// <summary>
    /// Set only by the distance-based cry. Targets found in melee run CoTargetFound but leave this
    /// false, so the hook can run again later.
    /// </summary>
    private bool DidCry { get; set; }

    protected bool IsRunningFast { get; set; }

    protected int ClipRunSlow { get; set; }
    protected int ClipRunFast { get; set; }

    protected float SpeedSlowPPS { get; set; }
    protected float SpeedFastPPS { get; set; }

    protected bool IgnoreRunToBase { get; set; }

    protected bool CanWalk { get; set; }

    #region Battle

    protected override void CustomZombieInit()
    {
        ClipRunSlow = BattleUnit.GetClip(ClipData.HashMove);
        ClipRunFast = BattleUnit.GetClip(ClipData.HashMove2);
        SpeedSlowPPS = UnitRandomizer.GetRandomizedMoveSpeed(110f);

        SpeedFastPPS = UnitRandomizer.GetRandomizedMoveSpeed(200f);

        cry = Instantiate(GameController.Instance.BattleEffects.WitchCry);
        cry.transform.SetParent(BattleUnit.SpriteContainer.transform, false);

        // The X scale is set to the move direction (-1 or 1), so the sprite faces its run.
        BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1f, 1f);
        Slow();
        BattleUnit.PlayClip(ClipRunSlow);
        IgnoreRunToBase = true;
        CanWalk = false;
    }

    #endregion

    #region FSM

    protected override IEnumerator CoMain()
    {
        yield return CoBeforeMainLoop();

        while (!IsDead)
        {
            CheckTimelessWhileInMainCoroutine();

            if (Target != null && Target.IsDead)
                ClearTarget();

            //check for melee target
            bool hasMeleeTarget;

            // The current target is kept while it is being attacked and stays in the melee zone
            // widened by ExtraMoveX; otherwise a new melee target is requested.
            if (Target != null && IsAttackingMeleeTarget && Targeter.IsTargetInMeleeZone(Target, ExtraMoveX))
            {
                hasMeleeTarget = true;
            }
            else
            {
                var target = Targeter.GetMeleeTarget(Target, ExtraMoveX);
                if (target != null)
                    SetTarget(target);

                hasMeleeTarget = target != null;
            }

            if (hasMeleeTarget)
            {
                if (!DidCry)
                    yield return CoTargetFound();

                yield return CoAttack();
                // Cry is only reached while DidCry is false, so after the cry has happened, every
                // attack leaves the witch slow for good.
                Slow();
            }
            else
            {
                //check on dist
                if (!DidCry && HasTargetOnDist())
                {
                    yield return CoTargetFound();

                    DidCry = true;
                    Cry();
                }

                var clipRun = IsRunningFast ? ClipRunFast : ClipRunSlow;
                var run = CoRun(clipRun);
                // CoRun is stepped by hand so that a death mid-run ends it at the next step.
                while (!IsDead && run.MoveNext())
                    yield return run.Current;

                if (IsAwayFromBattlefield())
                {
                    Destroy();
                    yield break;
                }
            }
        }
    }

    protected virtual IEnumerator CoTargetFound()
    {
        yield break;
    }

    protected void Slow()
    {
        IsRunningFast = false;
        Creature.Speed.SetCustomSpeed(SpeedSlowPPS);
    }

    protected virtual void Cry()
    {
        IsRunningFast = true;
        Creature.Speed.SetCustomSpeed(SpeedFastPPS);

        cry.gameObject.SetActive(true);

        SoundManager.Instance.TryPlayOn<SoundsBattle>(m =>
        {
            m.WitchCry(BattleUnit.AudioSource);
        });
    }

    private bool HasTargetOnDist()
    {
        if (Targeter.ChargerHasTargetsOnWay(300f, IgnoreRunToBase))
            return true;

        return false;
    }

    #endregion

    private IEnumerator CoRun(int clip)
    {
        // With CanWalk false, as set at init, or while running fast, each call moves forward for
        // one physics step. Otherwise it walks or plays the idle clip once.
        if (!CanWalk || IsRunningFast)
        {
            if (!BattleUnit.IsPlayingClip(clip))
                BattleUnit.PlayClip(clip);

            UnitMover.MoveForward();
            yield return WaitFor.FixedUpdate;
        }
        else if (NeedWalk())
        {
            yield return CoWalk();
            if (IsAwayFromBattlefield())
            {
                Destroy();
                yield break;
            }
        }
        else
        {
            yield return CoPlayClipOnce(ClipIdle);
        }
    }
}
