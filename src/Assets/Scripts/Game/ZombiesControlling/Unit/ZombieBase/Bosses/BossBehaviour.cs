/*
 * Drives a boss zombie through a repeating cycle of walking, an optional rest, attacking and
 * idling, with its vulnerability tied to the current phase. CoMain runs each phase in turn by
 * stepping it by hand. Each phase sets IsMortal before it does anything else, so Attacked sees the
 * right mortality for the whole phase. Walking and the god idle make the boss invulnerable, while
 * the plain idle and the attacks make it mortal. Every attack is a ground hit that damages all
 * registered non-boss units at once, and both base types take a fixed amount.
 */
using System.Collections;
using UnityEngine;

public class BossBehaviour : ZombieBehaviour
{
    //==========================================================================================
    const float ShakeDuration = 2f;

    //Это чтоб у босса всегда было достаточно области для нападения, когда он у самых укреплений
    const float ColliderRadius = 25f;

    /// <summary>
    /// Fixed damage that both base types take from each attack, used instead of the boss's melee
    /// damage.
    /// </summary>
    const int DamageToBase = 5;

    /// <summary>
    /// With both bounds at 2, Random.Range(2, 3) always yields 2, so each walk phase counts exactly
    /// two walk steps.
    /// </summary>
    const int MoveMin = 2;
    const int MoveMax = 2;

    /// <summary>
    /// The maximum is passed as Max + 1 because Unity's integer Random.Range excludes its upper
    /// bound, so this range gives 3 to 10 steps.
    /// </summary>
    const int IdleGodMin = 3;
    const int IdleGodMax = 10;

    const int IdleMin = 3;
    const int IdleMax = 10;

    //==========================================================================================
    int moveStepsLeft;

    //==========================================================================================
    int idleGodStepsLeft;

    //==========================================================================================
    int idleStepsLeft;

    //==========================================================================================
    private int ClipIdleGod { get; set; }

    //==========================================================================================
    bool isMortal = true;

    //==========================================================================================
    private bool IsMortal
    {
        get { return isMortal; }

        set
        {
            isMortal = value;
            // Shield effects are on exactly while the boss is immortal, so the visual matches
            // whether Attacked will zero the damage.
            BattleUnit.SetShieldEffects(!isMortal);
        }
    }

    //==========================================================================================
    public override void SpawnerInitialization(Spawner.SpawnInfo info)
    {
        // Set before calling the base, so base initialization already works with the enlarged
        // collider.
        info.BattleUnit.CapsuleCollider.radius = ColliderRadius;

        base.SpawnerInitialization(info);
    }

    //==========================================================================================
    protected override void CustomZombieInit()
    {
        // The animation freeze callback is used as the moment of impact to play the kick sound.
        BattleUnit.AnimationHandler.AnimationFreeze = OnKick;

        // Uses the move direction as the X scale, so a direction of -1 mirrors the sprite.
        BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1f, 1f);

        ClipIdleGod = BattleUnit.GetClip(ClipData.HashIdle2);

        // Initial lengths for all three phases; each phase refills its own counter when it ends,
        // so later cycles draw fresh lengths.
        moveStepsLeft = Random.Range(MoveMin, MoveMax + 1);
        idleGodStepsLeft = Random.Range(IdleGodMin, IdleGodMax + 1);
        idleStepsLeft = Random.Range(IdleMin, IdleMax + 1);
    }

    //==========================================================================================
    protected override IEnumerator CoMain()
    {
        // If the position is still the zero vector, waits one fixed update before the first cycle.
        if (XYZ == Vector3.zero)
            yield return WaitFor.FixedUpdate;

        while (!IsDead)
        {
            CheckTimelessWhileInMainCoroutine();

            // The target is refreshed once per cycle, before walking, and that value decides below
            // whether the god idle runs.
            var meleeTarget = Targeter.GetMeleeTarget(Target, ExtraMoveX);
            SetTarget(meleeTarget);

            //по умолчанию - ходим до базы
            IEnumerator action = null;

            // Each phase is stepped with MoveNext and its yields are passed straight up, so the
            // whole cycle stays in one coroutine and continues as soon as a phase finishes.
            action = DoWalk();
            while (action.MoveNext()) yield return action.Current;

            //если врагов перед собой не видим - можем чуток подремать
            if (Target == null)
            {
                action = DoIdleGod();
                while (action.MoveNext()) yield return action.Current;
            }

            // The cycle is walk, an optional god idle, attack, plain idle, then attack again; only
            // the attacks and the plain idle leave the boss open to damage.
            action = DoAttack();
            while (action.MoveNext()) yield return action.Current;

            //и снова дрыхнем/атакуем
            action = DoIdle();
            while (action.MoveNext()) yield return action.Current;

            action = DoAttack();
            while (action.MoveNext()) yield return action.Current;

            // Checked once per full cycle, after the second attack.
            if (IsAwayFromBattlefield())
            {
                Destroy();
                yield break;
            }
        }
    }

    //==========================================================================================
    IEnumerator DoWalk()
    {
        if (IsDead)
            yield break;

        IsMortal = false;

        // A walk step is counted only while the boss is left of the zombie base's x position; to
        // the right of it, walk steps repeat without using up the count.
        while (!IsDead && moveStepsLeft > 0)
        {
            if (XYZ.x < GameController.Instance.ZombieBase.transform.position.x)
            {
                moveStepsLeft--;
            }

            IEnumerator action = CoWalk();
            while (action.MoveNext()) yield return action.Current;
        }

        // Refilled here, so the next walk phase again counts two steps.
        moveStepsLeft = Random.Range(MoveMin, MoveMax + 1);
    }

    //==========================================================================================
    IEnumerator DoIdleGod()
    {
        if (IsDead)
            yield break;

        IsMortal = false;

        while (!IsDead && idleGodStepsLeft > 0)
        {
            // Decremented before the clip plays, so exactly as many god idle clips play as the
            // counter held; for example, 3 plays ClipIdleGod three times.
            idleGodStepsLeft--;

            IEnumerator action = CoIdle(ClipIdleGod);
            while (action.MoveNext()) yield return action.Current;
        }

        idleGodStepsLeft = Random.Range(IdleGodMin, IdleGodMax + 1);
    }

    //==========================================================================================
    IEnumerator DoIdle()
    {
        if (IsDead)
            yield break;

        // The plain idle is a vulnerable window, unlike the god idle.
        IsMortal = true;

        while (!IsDead && idleStepsLeft > 0)
        {
            idleStepsLeft--;

            IEnumerator action = CoIdle(ClipIdle);
            while (action.MoveNext()) yield return action.Current;
        }

        idleStepsLeft = Random.Range(IdleMin, IdleMax + 1);
    }

    //==========================================================================================
    IEnumerator DoAttack()
    {
        if (IsDead)
            yield break;

        // The boss can be hurt during every attack, including the one right after walking.
        IsMortal = true;

        IEnumerator action = CoAttack();
        while (action.MoveNext()) yield return action.Current;
    }

    //==========================================================================================
    void OnKick()
    {
        // The kick sound plays through the boss's own audio source.
        SoundManager.Instance.TryPlayOn<SoundsBattle>((m) =>
        {
            m.PlayBossKick(BattleUnit.AudioSource);
        });
    }

    //==========================================================================================
    protected override bool Attack(bool isCritical)
    {
        // Noise and camera shake happen on every attack, however many units are hit.
        Events.Instance.RaiseBattleNoise(0);
        GameController.Instance.CameraController.ShakeOnGroundHit(ShakeDuration, 1);

        // Collects every registered non-boss unit first and deals damage only afterwards, so the
        // register is not iterated while hits are being applied.
        var targets = new System.Collections.Generic.List<ICommonBehaviour>();
        foreach (var item in GameController.Instance.UnitRegister.Units)
        {
            if (item.CreatureType != CreatureTemplate.CreatureType.z_boss)
                targets.Add(item);
        }

        foreach (var target in targets)
        {
            var dmgType = DamageType.Melee;
            // Every target gets the same direction, which is the boss's move direction, wherever
            // that target stands.
            var dirX = Targeter.MoveDirectionX;
            var isHuman = target.CreatureType == CreatureTemplate.CreatureType.h_base;
            var isZombie = target.CreatureType == CreatureTemplate.CreatureType.z_base;
            var isBoss = target.CreatureType == CreatureTemplate.CreatureType.z_boss;

            //Базам фиксированный урон, остальным - как всем юнитам
            if (isHuman || isZombie)
            {
                // Human and zombie bases both take DamageToBase, which is 5 per hit whatever the
                // boss's melee stat is.
                AttackManager.DoAttack(this, target, DamageToBase, dmgType, dirX);
            }
            else if (!isBoss)
            {
                // All other non-boss units take the boss's current melee damage value.
                AttackManager.DoAttack(this, target, Creature.MeleeDamage.Value, dmgType, dirX);
            }
        }

        return true;
    }

    //==========================================================================================
    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        //когда босс в "дреме" - неуязвим
        if (!IsMortal)
        {
            // While the boss is immortal the hit is still passed to the base handler, but as an
            // ImmortalBoss hit with zero damage and the critical flag cleared.
            dmgType = DamageType.ImmortalBoss;
            damage = 0;

            options[AttackOption.Critical] = false;
        }

        return base.Attacked(dealer, damage, dmgType, dmgDirX, options);
    }
}
