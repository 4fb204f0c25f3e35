/*
 * Builds a barricade base. Awake creates a child zombie spawner and finds the death explosion
 * children. One of the Init methods then sets team, health, health bar, sounds, hit-blink masks
 * and sprites, and registers the unit. Campaign barricades take HP and sprite set from the current
 * mission, while corn farm barricades take HP and level from arguments and always join the right
 * team. Attacked passes hits to the base class and subtracts health unless immortality is on; when
 * health runs out it unregisters the unit, raises BaseDestroyed and starts a staged explosion
 * coroutine that ends by raising ExplosionsFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PRILEVIO.Battle.Units.Stats;
using PRILEVIO.WeeklyEvent.Battle;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Local positions of the three barricade layers for one sprite set, edited in the inspector;
/// ApplySprites places each layer and its mask from these.
/// </summary>
[Serializable]
public class BarricadePositions
{
    [SerializeField] private Vector3 background2;
    [SerializeField] private Vector3 background1;
    [SerializeField] private Vector3 foreground;

    public Vector3 Background2
    {
        get { return background2; }
    }

    public Vector3 Background1
    {
        get { return background1; }
    }

    public Vector3 Foreground
    {
        get { return foreground; }
    }
}

public class BarricadeBehaviour : CommonBaseBehaviour
{
    /// <summary>
    /// Raised after the fourth death explosion's 0.4 second wait, about 1.6 seconds of fixed time
    /// after death; the empty default handler allows raising it with no subscribers.
    /// </summary>
    public event Action<BarricadeBehaviour> ExplosionsFinished = (barricade) => { };

    /// <summary>
    /// Copied into Width and Depth in InitBarricade.
    /// </summary>
    public const float BarricadeWidth = 88f;
    public const float BarricadeDepth = 1000f;

    [SerializeField] private SpriteRenderer bg2;
    [SerializeField] private SpriteRenderer bg2Mask;
    [SerializeField] private SpriteRenderer bg1;
    [SerializeField] private SpriteRenderer bg1Mask;
    [SerializeField] private SpriteRenderer fg;
    [SerializeField] private SpriteRenderer fgMask;

    [SerializeField] private Transform zombieNode;
    [SerializeField] private ZombieSpawner zombieSpawnerPrefab;
    [SerializeField] private List<RuntimeAnimatorController> breakParticles;
    [SerializeField] private BarricadeBreakParticle breakParticlePrefab;

    /// <summary>
    /// Indexed by sprite set id in GetBarricadeOffsets, and campaign missions with bandits always
    /// use entry 0, so the list needs an entry for every set id in use.
    /// </summary>
    [SerializeField]
    private List<BarricadePositions> offsets;
    private GameObject explosionOnDeath;
    private AnimationEventHandler explosion1;
    private AnimationEventHandler explosion2;
    private AnimationEventHandler explosion3;
    private AnimationEventHandler explosion4;
    private ZombieSpawner zombieSpawner;


    /// <summary>
    /// Reset to false in Awake; while true, Attacked still plays effects and shows text but
    /// subtracts no health.
    /// </summary>
    public bool IsImmortal { get; set; }
    public override CreatureTemplate.CreatureType CreatureType { get { return CreatureTemplate.CreatureType.z_base; } }

    public ZombieSpawner ZombieSpawner { get { return zombieSpawner; } }
    public GameObject ParticleContainer { get; private set; }


    /// <summary>
    /// The children ExplosionOnDeath and explosion1 to explosion4 must exist, since the Find
    /// results are used without a null check.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        IsImmortal = false;

        // Parented with worldPositionStays false, so the spawner keeps the prefab's local
        // placement relative to the barricade.
        zombieSpawner = Instantiate(zombieSpawnerPrefab);
        zombieSpawner.transform.SetParent(transform, false);

        explosionOnDeath = transform.Find("ExplosionOnDeath").gameObject;
        explosion1 = explosionOnDeath.transform.Find("explosion1").GetComponent<AnimationEventHandler>();
        explosion2 = explosionOnDeath.transform.Find("explosion2").GetComponent<AnimationEventHandler>();
        explosion3 = explosionOnDeath.transform.Find("explosion3").GetComponent<AnimationEventHandler>();
        explosion4 = explosionOnDeath.transform.Find("explosion4").GetComponent<AnimationEventHandler>();
    }

    public void InitCampaignBarricade(UnitTeam team)
    {
        // Mission HP is cast to int, dropping any fraction.
        InitBarricade(team, (int)GameController.Settings.Mission.HP);
        InitCampaignSprites(GameController.Settings.Mission);
    }

    public void InitCornFarmBarricade(int barricadeLevel, int healthPoints)
    {
        InitBarricade(UnitTeam.Right, healthPoints);

        // Only corn farm barricades set a level on the lazily created level indicator.
        BarricadeLevel.Init(barricadeLevel);
        
        InitCornFarmSprites();
    }

    /// <summary>
    /// HealthPoints is replaced before HealthBar.Init so the bar binds to the new object, and
    /// registration comes last so the register sees a fully set-up unit.
    /// </summary>
    private void InitBarricade(UnitTeam team, int healthPoints)
    {
        Init(team);

        Width = BarricadeWidth;
        Depth = BarricadeDepth;

        HealthPoints = new HealthPoints(healthPoints, 0);
        HealthBar.Init(HealthPoints, true, false);
        
        InitSounds();

        zombieNode.gameObject.SetActive(true);
            
        InitMasksTween();
            
        Type = UnitType.Base;
            
        GameController.Instance.UnitRegister.RegisterUnit(this);
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX,
        AttackOptions options)
    {
        // The hit sound plays before the dead check, so hits on a destroyed barricade are still
        // heard.
        PlayBarricadeAttackedSound();
        
        if (IsDead || dealer == null)
            return false;

        Transform targetObjTransform = options.TryGet(AttackOption.TransformPosition, (Transform)null);
        if (targetObjTransform != null)
        {
            SpawnSparkOnHit(targetObjTransform.position);
        }

        // The base call's result is not used; death is decided below from this barricade's own
        // health.
        base.Attacked(dealer, damage, dmgType, dmgDirX, options);

        // The text goes at the hit transform if one was given, otherwise at a non-boss dealer. For
        // a boss it starts 20 units left of this barricade, and the +20 below brings it back to
        // the barricade's own position.
        Vector3 textSpawnPos;
        if (targetObjTransform != null)
        {
            textSpawnPos = targetObjTransform.position;
        }
        else
        {
            BossBehaviour boss = null;
            if (dealer is BossBehaviour)
                boss = (BossBehaviour)dealer;

            textSpawnPos = (boss == null) ? dealer.XYZ : XYZ - new Vector3(20f, 0);
        }

        // The global immortal-bases setting or this instance's IsImmortal flag skips the
        // subtraction.
        if (Settings.Instance.LocalSave.IsImmortalBasesOn == false && IsImmortal == false)
        {
            bool isPastShield = options.TryGet(AttackOption.DamagePastShield, false);
            HealthPoints.Subtract(damage, isPastShield);
        }

        DoBlinkOnHit();
        SpawnDamageTextOnHit(textSpawnPos + new Vector3(20f, 0f, 0f), damage);

        // Later hits return early on IsDead, so only the hit that empties health reaches this, and
        // the explosions and BaseDestroyed run once.
        if (IsDead)
        {
            StartCoroutine(CoMainBaseExplosions());

            GameController.Instance.UnitRegister.UnregisterUnit(this);
            RaiseBaseDestroyed();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Four explosions fire 0.4 seconds of fixed time apart, with bg1 fading over 0.3 s after the
    /// first and bg2 after the second. Each explosion hides itself from its animation event, and
    /// the fourth also hides the whole ExplosionOnDeath object.
    /// </summary>
    private IEnumerator CoMainBaseExplosions()
    {
        float delay = 0.4f;
        
        explosionOnDeath.SetActive(true);
        // A new root object that collects the fixed break particles, exposed so other code can
        // reach them.
        ParticleContainer = new GameObject("BarricadeDestroyingParticles");
        
        PlayBarricadeExplosionSound();

        explosion1.gameObject.SetActive(true);
        StartCoroutine(SpawnBarricadeParticles(explosion1.gameObject, ParticleContainer.transform));
        explosion1.AnimationEvent = () => { explosion1.gameObject.SetActive(false); };

        // The wait is counted in fixed time, so the steps follow physics time rather than frames.
        float endTime = Time.fixedTime + delay;
        while (Time.fixedTime < endTime)
        {
            yield return WaitFor.FixedUpdate;
        }

        DOTween.ToAlpha(() => bg1.color, x => bg1.color = x, 0, 0.3f);
        explosion2.gameObject.SetActive(true);
        StartCoroutine(SpawnBarricadeParticles(explosion2.gameObject, ParticleContainer.transform));
        explosion2.AnimationEvent = () => { explosion2.gameObject.SetActive(false); };

        endTime = Time.fixedTime + delay;
        while (Time.fixedTime < endTime)
        {
            yield return WaitFor.FixedUpdate;
        }

        DOTween.ToAlpha(() => bg2.color, x => bg2.color = x, 0, 0.3f);
        explosion3.gameObject.SetActive(true);
        StartCoroutine(SpawnBarricadeParticles(explosion3.gameObject, ParticleContainer.transform));
        explosion3.AnimationEvent = () => { explosion3.gameObject.SetActive(false); };

        endTime = Time.fixedTime + delay;
        while (Time.fixedTime < endTime)
        {
            yield return WaitFor.FixedUpdate;
        }
        
        explosion4.gameObject.SetActive(true);
        StartCoroutine(SpawnBarricadeParticles(explosion4.gameObject, ParticleContainer.transform));
        explosion4.AnimationEvent = () =>
        {
            explosion4.gameObject.SetActive(false);
            explosionOnDeath.SetActive(false);
        };

        endTime = Time.fixedTime + delay;
        while (Time.fixedTime < endTime)
        {
            yield return WaitFor.FixedUpdate;
        }

        ExplosionsFinished(this);
    }

    /// <summary>
    /// Bandit missions load the bandits base bundle and use position entry 0; other missions load
    /// the bundle named by their set id and use that set's positions.
    /// </summary>
    private void InitCampaignSprites(MissionInfo missionInfo)
    {
        int setId = missionInfo.SetId;

        SpriteHolder holder = null;
        
        if (missionInfo.MainWaveHasBandits)
        {
            setId = 0;
            holder = GameController.Instance.AssetBundleLoaderBanditsBase.LoadBundle("banditsbase").Sprites;
        }
        else
        {
            holder = GameController.Instance.AssetBundleLoaderSetBattleResources.LoadBundle(missionInfo.SetId.ToString()).Barricade;
        }
        
        ApplySprites(holder, GetBarricadeOffsets(setId));   
    }

    private void InitCornFarmSprites()
    {
        CornFarmResourcesScriptable cornFarmResources = GameController.Instance.AssetBundleLoaderCornFarmBase
            .LoadBundle("cornFarm");

        SpriteHolder holder = cornFarmResources.Resources.Barricade;

        BarricadePositions positions = cornFarmResources.Positions;
        
        ApplySprites(holder, positions);
    }

    /// <summary>
    /// Each mask gets its sprite's position shifted 0.01 along negative z, so the two never share a
    /// depth.
    /// </summary>
    private void ApplySprites(SpriteHolder holder, BarricadePositions positions)
    {
        bg1.sprite = holder.GetSprite("bg1");
        bg1Mask.sprite = holder.GetSprite("bg1_mask");

        bg2.sprite = holder.GetSprite("bg2");
        bg2Mask.sprite = holder.GetSprite("bg2_mask");

        fg.sprite = holder.GetSprite("fg");
        fgMask.sprite = holder.GetSprite("fg_mask");

        bg1.transform.localPosition = positions.Background1;
        bg1Mask.transform.localPosition = positions.Background1 + Vector3.back * 0.01f;

        bg2.transform.localPosition = positions.Background2;
        bg2Mask.transform.localPosition = positions.Background2 + Vector3.back * 0.01f;

        fg.transform.localPosition = positions.Foreground;
        fgMask.transform.localPosition = positions.Foreground + Vector3.back * 0.01f;
    }

    public BarricadePositions GetBarricadeOffsets(int setId)
    {
        return offsets[setId];
    }

    /// <summary>
    /// Integer Random.Range excludes the maximum, so each count is 1 or 2. Each loop step takes one
    /// frame: with 2 rotating and 1 fixed, the first frame spawns one of each and the second only a
    /// rotating one.
    /// </summary>
    private IEnumerator SpawnBarricadeParticles(GameObject parent, Transform container)
    {
        int countRotating = Random.Range(1, 3);
        int countFixed = Random.Range(1, 3);

        for (int i = 0; i < Math.Max(countRotating, countFixed); i++)
        {
            if (i < countFixed)
            {
                SpawnOneParticle(parent, container);
            }

            if (i < countRotating)
            {
                var particle = Instantiate(breakParticlePrefab);
                particle.Init(parent.transform.position, container);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Places the particle 35 to 79 units to a random side of the parent and up to 15 units off in
    /// z, and mirrors its x scale with -side. A random animator controller is assigned and its
    /// first clip played; if the controller has no clips, a warning is logged and the particle
    /// stays unanimated.
    /// </summary>
    private void SpawnOneParticle(GameObject parent, Transform container)
    {
        GameObject particle = new GameObject("BarricadeParticle");
        particle.transform.SetParent(container, true);

        int side = Random.Range(0, 2) == 0 ? 1 : -1;
        float shiftX = Random.Range(35, 80) * side;
        float shiftZ = Random.Range(-15, 16);
        float X = parent.transform.position.x + shiftX;
        float Y = -3f;
        float Z = parent.transform.position.z + shiftZ;
        particle.transform.position = new Vector3(X, Y + ApplySpriteOffsetY.Get(Z), Z);
        particle.transform.localScale = new Vector3(-side, 1, 1);

        particle.AddComponent<SpriteRenderer>();

        Animator particleAnimator = particle.AddComponent<Animator>();
        int randInd = Random.Range(0, breakParticles.Count);
        particleAnimator.runtimeAnimatorController = breakParticles[randInd];
        if (particleAnimator.runtimeAnimatorController.animationClips.Length < 1)
        {
            Debug.LogWarning("Not found animation for broken part of barricade!", this);
            return;
        }

        
        particleAnimator.Play(particleAnimator.runtimeAnimatorController.animationClips[0].name);
    }
}
