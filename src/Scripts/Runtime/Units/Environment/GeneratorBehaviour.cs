/*
 * Runs a stationary support unit that keeps dropping water loot and damages itself each time it
 * does so. Init reads its health and interval from the battle item upgrade values, registers it
 * and starts CoStates. CoStates plays the spawn clip once, then alternates CoIdle and
 * CoSpawnResource until IsDead. Attacked starts CoDie when CommonAttacked returns true. It picks
 * an explosive death for damage from any other dealer, and a quieter one when the generator's own
 * spawn damage caused the hit.
 */
using System.Collections;
using UnityEngine;

public class GeneratorBehaviour : CommonBaseBehaviour
{
    [SerializeField]
    private Animator animator;

    [SerializeField]
    private BoxCollider boxCollider;

    [SerializeField]
    private Sprite afterDeath;

    [SerializeField]
    private Sprite afterSuicide;

    /// <summary>
    /// Overwritten in Init from the CreateInterval upgrade value before CoIdle first reads it.
    /// </summary>
    private float spawnWaterIntervalInSeconds = 1073741824f;

    public override CreatureTemplate.CreatureType CreatureType => CreatureTemplate.CreatureType.item_generator;

    /// <summary>
    /// Checks layer 0 only. Requiring the state name as well keeps a finished previous clip from
    /// counting as the end of a clip just requested with Play.
    /// </summary>
    private bool IsClipEnded(string clipName)
    {
        AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
        return currentAnimatorStateInfo.normalizedTime >= 1f && currentAnimatorStateInfo.IsName(clipName);
    }

    protected override void Awake()
    {
        base.Awake();
        // Bounds extents are half sizes, so doubling them gives the collider's full world-space
        // width and depth.
        Width = boxCollider.bounds.extents.x * 2f;
        Depth = boxCollider.bounds.extents.z * 2f;
    }

    public override void Init(UnitTeam team)
    {
        base.Init(team);

        Creature = new CreatureInstance(UnitsManager.Instance.GetCreature(CreatureType), UnitUpgradeManager.Instance.GetBonusBattle(CreatureType), false);
        spawnWaterIntervalInSeconds = BattleItemUpgradeManager.Instance.GetParameterValue(CreatureType, BattleItemUpgradeManager.UpgradeType.CreateInterval);
        animator.Play("Idle");

        AudioSource = gameObject.AddComponent<AudioSource>();
        SoundManager.Instance.SetMasterMixerGroupToSource(AudioSource);

        // The upgrade value is a float and is truncated to int for the health pool.
        int hp = (int)BattleItemUpgradeManager.Instance.GetParameterValue(CreatureType, BattleItemUpgradeManager.UpgradeType.HealthPoints);
        HealthPoints = new HealthPoints(hp, 0);
        HealthBar.Init(HealthPoints, false, false);

        Type = UnitType.Support;

        // Registered here and again in CoSpawn once the spawn clip ends; OnDisable unregisters it.
        GameController.Instance.UnitRegister.RegisterUnit(this);

        StartCoroutine(CoStates());
    }

    private IEnumerator CoStates()
    {
        // Nested coroutines are stepped by hand, so the whole lifecycle runs inside one
        // StartCoroutine and stops together with it.
        IEnumerator iter = CoSpawn();
        while (iter.MoveNext())
        {
            yield return iter.Current;
        }

        // Each sub-coroutine also checks IsDead, so a death during a wait ends the cycle within
        // one fixed step.
        while (!IsDead)
        {
            iter = CoIdle();
            while (iter.MoveNext())
            {
                yield return iter.Current;
            }
            iter = CoSpawnResource();
            while (iter.MoveNext())
            {
                yield return iter.Current;
            }
        }
    }

    private void OnDisable()
    {
        if (GameController.Instance != null)
        {
            GameController.Instance.UnitRegister.UnregisterUnit(this);
        }
    }

    private IEnumerator CoSpawn()
    {
        animator.Play("Spawn");
        while (!IsDead && !IsClipEnded("Spawn"))
        {
            yield return WaitFor.FixedUpdate;
        }

        if (IsDead)
        {
            yield break;
        }

        // The collider is enabled only after the spawn clip has finished while the unit is still
        // alive.
        GameController.Instance.UnitRegister.RegisterUnit(this);
        boxCollider.enabled = true;
    }

    private IEnumerator CoIdle()
    {
        if (IsDead)
        {
            yield break;
        }

        animator.Play("Idle");
        // Example: with a 10 s interval that starts at fixedTime 3, the idle wait ends at
        // fixedTime 13.
        float endTime = Time.fixedTime + spawnWaterIntervalInSeconds;
        while (!IsDead && Time.fixedTime < endTime)
        {
            yield return WaitFor.FixedUpdate;
        }
    }

    private IEnumerator CoSpawnResource()
    {
        // No water is made outside an in-progress battle; CoStates just starts another idle wait.
        if (IsDead || GameController.Instance.BattleState != GameController.BattleStateEnum.InProgress)
        {
            yield break;
        }

        animator.Play("Action");
        while (!IsDead && !IsClipEnded("Action"))
        {
            yield return WaitFor.FixedUpdate;
        }

        // Loot worth 25 water lands within 8 units of the generator along x, and 1 to 9 units
        // toward negative z.
        FxLoot lootWater = Instantiate(GameController.Instance.BattleEffects.FxLoot);
        lootWater.Init(BattleLoot.InBattleItemType.Water, 25);
        Events.Instance.RaiseGeneratedWater(25);
        lootWater.transform.position = XYZ + new Vector3(Random.Range(-8f, 8f), 0f, Random.Range(-1f, -9f));

        if (!IsDead)
        {
            // Each production costs the generator GeneratorOnSpawnDamage, dealt by itself as the
            // dealer, so its health limits how many cycles it can run. A death from this hit takes
            // the suicide path in Attacked.
            AttackManager.DoAttack(this, this, BattleParams.Instance.GeneratorOnSpawnDamage, DamageType.Melee, 1);
        }
    }

    private IEnumerator CoDie(bool explode)
    {
        SoundManager.Instance.TryPlayOn<SoundsBattle>(delegate (SoundsBattle m)
        {
            m.ObjectExplosion(AudioSource);
        });

        string clipDeathName = "Suicide";
        Sprite spriteAfterDeath = afterSuicide;

        if (explode)
        {
            GameController.Instance.AoeTemplates.Spawn(Aoe.Template.SmallFireExplosion, XYZ);
            clipDeathName = "Death";
            spriteAfterDeath = afterDeath;
        }

        BoxCollider component = GetComponent<BoxCollider>();
        if (component != null)
        {
            component.enabled = false;
        }

        animator.Play(clipDeathName);

        // There is no IsDead check here because the unit is already dead; the loop ends when the
        // chosen death clip completes.
        while (!IsClipEnded(clipDeathName))
        {
            yield return WaitFor.FixedUpdate;
        }

        // Leaves a corpse decal with the matching sprite at the same spot before the object is
        // removed.
        GameController.Instance.CorpseManager.SpawnDecal(spriteAfterDeath, XYZ, 1f, animator.transform.localPosition);
        Destroy();
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        if (IsDead)
        {
            return false;
        }

        bool flag = CommonAttacked(dealer, damage, dmgType, dmgDirX, options);
        if (flag)
        {
            // explode is false only when the dealer is this same generator, i.e. the damage from
            // its own spawn.
            StartCoroutine(CoDie(dealer as GeneratorBehaviour != this));
        }

        // Base handling runs after the death coroutine is started, whether or not CommonAttacked
        // returned true.
        base.Attacked(dealer, damage, dmgType, dmgDirX, options);
        return flag;
    }
}
