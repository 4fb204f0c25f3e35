/*
 * Drives a hidden shooter that cannot be damaged: it appears, fires a burst and hides again.
 * InitBandit sets it up hidden and takes it out of the unit register. SetShouldEngage moves it
 * between Hidden, Engaging and Hiding, and CoStates acts on that state each fixed step. Each shot
 * rolls a hit chance that falls with distance along x. A miss spawns a bullet-hit effect near the
 * last real target position instead of dealing damage.
 */
using System.Collections;
using UnityEngine;

public class BanditBillBehaviour : HumanRangeBehaviour
{
    public enum LocationState
    {
        Hidden,
        Engaging,
        Hiding
    }

    /// <summary>
    /// Seconds to wait after a burst that fired at least once before the next appearance.
    /// </summary>
    private const int ShootCooldown = 3;

    /// <summary>
    /// Upper bound on shots per appearance; the burst also ends early on Hiding or when no target
    /// is found.
    /// </summary>
    private const int MaxShootCount = 7;

    private int clipAppear;

    private int clipDisappear;

    /// <summary>
    /// Starts at float.MinValue so IsOnCooldown is false at the first check.
    /// </summary>
    private float lastShootingTime;

    /// <summary>
    /// Holds the target's x in x and its z in y; it is seeded at random in InitBandit so a miss
    /// before any hit still has a place to land.
    /// </summary>
    private Vector2 lastShootTargetPosition;

    private SpriteRenderer billSprite;

    private LocationState state;

    /// <summary>
    /// Set while the appear clip has the sprite shown; SetShouldEngage uses it to choose between
    /// hiding at once and letting the disappear clip play.
    /// </summary>
    private bool isSpriteVisible;

    public LocationState State => state;

    public void InitBandit(UnitTeam team, CreatureTemplate.CreatureType humanType, BattleUnit battleUnit)
    {
        lastShootingTime = float.MinValue;

        // Float Random.Range draws x from -197 up to the unit's own x, and z from 0 to 92.
        float x = Random.Range(-197f, transform.position.x);
        float z = Random.Range(0f, 92f);
        lastShootTargetPosition = new Vector2(x, z);
        
        clipAppear = battleUnit.GetClip(ClipData.HashAppear);
        clipDisappear = battleUnit.GetClip(ClipData.HashDisappear);

        billSprite = battleUnit.Animator.GetComponent<SpriteRenderer>();
        state = LocationState.Hidden;
        billSprite.enabled = false;
        var spawnInfo = new Spawner.SpawnInfo {
            Team = team,
            RealType = humanType, 
            BattleUnit = battleUnit, 
            SpawnLookDirectionX = Spawner.TeamToDir(team)
        };

        InitHuman(spawnInfo);
        // Unregistered after InitHuman rather than before, so any registration made during setup
        // is undone.
        GameController.Instance.UnitRegister.UnregisterUnit(this);
    }

    /// <summary>
    /// true always switches to Engaging. false hides at once while the sprite is off. While the
    /// sprite is showing, false turns Engaging into Hiding, so CoStates stops the burst, plays the
    /// disappear clip and then sets Hidden.
    /// </summary>
    public void SetShouldEngage(bool shouldEngage)
    {
        if (shouldEngage)
        {
            state = LocationState.Engaging;
        }
        else if (!isSpriteVisible)
        {
            state = LocationState.Hidden;
        }
        else if (state == LocationState.Engaging)
        {
            state = LocationState.Hiding;
        }
    }

    protected override IEnumerator CoStates()
    {
        while (true)
        {
            // Hidden, on cooldown or without a target, the unit waits a fixed step and checks
            // again without showing the sprite.
            if (state == LocationState.Hidden)
            {
                yield return WaitFor.FixedUpdate;
                continue;
            }

            if (IsOnCooldown())
            {
                yield return WaitFor.FixedUpdate;
                continue;
            }

            SetTarget(FindShootableTarget());
            if (Target == null)
            {
                yield return WaitFor.FixedUpdate;
                continue;
            }

            billSprite.enabled = true;
            isSpriteVisible = true;
            BattleUnit.PlayClip(clipAppear);

            // Appear
            do
            {
                yield return WaitFor.FixedUpdate;
            } while (!BattleUnit.IsClipEnded);

            // Only a burst with at least one shot starts the cooldown, so an appearance that finds
            // no target can retry on the next step.
            bool didShoot = false;
            for (int attackCount = 0; attackCount < MaxShootCount; attackCount++)
            {
                // Abort shooting if no longer engaged.
                if (state == LocationState.Hiding)
                {
                    break;
                }

                // Re-acquire target for each shot.
                SetTarget(FindShootableTarget());
                if (Target == null)
                {
                    break;
                }

                didShoot = true;

                IEnumerator shoot = CoShoot();
                while (shoot.MoveNext())
                {
                    yield return shoot.Current;
                }
            }

            ClearTarget();

            if (didShoot)
            {
                lastShootingTime = Time.fixedTime;
            }

            // Disappear
            BattleUnit.PlayClip(clipDisappear);
            do
            {
                yield return WaitFor.FixedUpdate;
            } while (!BattleUnit.IsClipEnded);

            billSprite.enabled = false;
            isSpriteVisible = false;

            // Engaging is kept as it is, so after the cooldown the unit can appear again without a
            // new SetShouldEngage call.
            if (state == LocationState.Hiding)
            {
                state = LocationState.Hidden;
            }
        }
    }

    protected override void Fire(bool spawnBullet, bool playSound = true)
    {
        // base.Fire is passed false so no bullet object is spawned; Attack applies damage or a
        // fake miss directly.
        base.Fire(false);
        Attack(WillBulletHit(), Creature.Template.Weapon.Damage.Value);
    }

    protected bool WillBulletHit()
    {
        if (Target.IsDead)
        {
            return false;
        }

        // Chance increases as target gets closer.
        const int maxHitChance = 100;
        const int minHitChance = 10;
        float maxRange = Creature.Weapon.RangeRadius;
        float currentDistance = Mathf.Abs(Target.XZ.x - XYZ.x);
        // Worked example: with range 230 and a target 130 away on x, lerp is (130 - 30) / 200 =
        // 0.5, giving a 55% chance; at 30 or closer the chance is 100%, and at 230 or more it is
        // 10%.
        float lerp = Mathf.Clamp01((currentDistance - 30f) / (maxRange - 30f));
        float hitChance = Mathf.LerpUnclamped(maxHitChance, minHitChance, lerp);
        return hitChance > Random.Range(0f, 100f);
    }

    // Never takes damage.
    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        return false;
    }

    /// <summary>
    /// Overridden with an empty body so the base handling for morale debuffs does not run.
    /// </summary>
    protected override void OnMoralDebuffApplied(bool debuffApplied)
    {
    }

    private void Attack(bool willBulletHit, int weaponDamage)
    {
        // A failed roll, a dead target or a target outside shooting range all end in a fake miss
        // instead of damage.
        if (!willBulletHit || Target.IsDead || !ShootingUtils.IsTargetInShootRangeRadius(Target))
        {
            FakeMissedShot();
            return;
        }

        // Remembered so that later misses land near this target.
        lastShootTargetPosition = Target.XZ;
        AttackManager.DoAttack(this, Target, weaponDamage, DamageType.Range, Targeter.MoveDirectionX);
    }

    private void FakeMissedShot()
    {
        // x takes the smaller of the last target x and a point 100 units left of this unit, then
        // moves by up to 15; z moves by up to 15 around the last target z. Example: own x 0 and
        // last target x -40 give -100 ± 15.
        float x = Mathf.Min(lastShootTargetPosition.x, transform.position.x - 100f) + Random.Range(-15f, 15f);
        float z = lastShootTargetPosition.y + Random.Range(-15f, 15f);
        FxBulletHit bulletFx = Instantiate(GameController.Instance.BattleEffects.FxBulletHit);
        // The effect's height comes from ApplySpriteOffsetY for that z.
        bulletFx.transform.position = new Vector3(x, ApplySpriteOffsetY.Get(z), z);
    }

    private bool IsOnCooldown() => Time.fixedTime - lastShootingTime < ShootCooldown;

    private ICommonBehaviour FindShootableTarget()
    {
        // A dead current target is cleared before the search so it is not passed to the targeter.
        if (Target != null && Target.IsDead)
        {
            ClearTarget();
        }

        // Closest shootable target.
        ICommonBehaviour newTarget = Targeter.FindBestDistTargetForRangedHumanAttacker(Target,
            ShootingUtils.IsTargetInShootRangeRadius);
        return newTarget;
    }
}
