/*
 * Shared base for base units. It holds HealthPoints and counts the unit dead when they are empty,
 * and it lazily fetches the health bar and level indicator from prefab instances. Subclasses get
 * hit effects from it: a mask blink tween, damage text and sparks, plus a pool of hit-sound
 * sources and one explosion source. Subclasses set HealthPoints and call InitSounds in their own
 * init, then use these helpers from Attacked. CommonAttacked is a simpler hit path that applies
 * resistance before subtracting.
 */
using System;
using System.Collections.Generic;
using PRILEVIO.Battle.Units.Stats;
using DG.Tweening;
using UnityEngine;

public class CommonBaseBehaviour : CommonBehaviour
{
    public const float DefaultDamagetTextOffetY = -10;
    
    [SerializeField] private List<SpriteRenderer> masks = new List<SpriteRenderer>();
    
    [SerializeField] private PrefabInstance healthBar;
    [SerializeField] private PrefabInstance level;
    [SerializeField] private GameObject sparkPref;

    /// <summary>
    /// Raised by subclasses through RaiseBaseDestroyed; the empty default handler allows raising it
    /// with no subscribers.
    /// </summary>
    public event Action BaseDestroyed = () => { };

    private HealthPoints healthPoints = new HealthPoints(0, 0);
    public override bool IsDead
    {
        get { return healthPoints.IsEmpty; }
    }

    
    public HealthPoints HealthPoints
    {
        get { return healthPoints; }
        protected set { healthPoints = value; }
    }
    
    
    /// <summary>
    /// Kept alive with SetAutoKill(false) so every hit can Restart it; it is killed in OnDestroy.
    /// </summary>
    private Sequence maskAnim;
    
    private FxHealthBar healthBarInstance;
    /// <summary>
    /// Created from the healthBar prefab instance on first access, then cached.
    /// </summary>
    public FxHealthBar HealthBar
    {
        get
        {
            if (healthBarInstance == null)
                healthBarInstance = healthBar.GetInstance<FxHealthBar>();
            return healthBarInstance;
        }
    }

    private FxBarricadeLevel barricadeLevel;
    public FxBarricadeLevel BarricadeLevel
    {
        get
        {
            if (barricadeLevel == null)
                barricadeLevel = level.GetInstance<FxBarricadeLevel>();
            return barricadeLevel;
        }
    }


    private List<AudioSource> audioSources;
    private AudioSource audioSource;
    protected AudioSource AudioSource
    {
        get { return audioSource; }
        set { audioSource = value; }
    }


    /// <summary>
    /// Base units always report unit scale and ignore assignments.
    /// </summary>
    public override Vector3 Scale
    {
        get { return Vector3.one; }
        set { }
    }
    
    public override CreatureInstance Creature { get; protected set; }

    protected virtual void Awake()
    {
    }

    private void OnDestroy()
    {
        if (maskAnim != null)
        {
            maskAnim.Kill(false);
        }
    }

    /// <summary>
    /// Unity destroys the GameObject at the end of the frame, so base.Destroy still runs on a live
    /// object.
    /// </summary>
    public override void Destroy()
    {
        GameObject.Destroy(gameObject);
        base.Destroy();
    }

    /// <summary>
    /// With no masks, nothing is built and maskAnim stays null. Otherwise the sequence shows each
    /// mask fully transparent, fades it to alpha 1 over 0.05 s, then back to 0 over 0.5 s starting
    /// at 0.05 s, so one blink lasts 0.55 s. When it completes, the masks are hidden.
    /// </summary>
    protected void InitMasksTween()
    {
        if (masks.Count > 0)
        {
            maskAnim = DOTween.Sequence().Pause().SetAutoKill(false).AppendCallback(() =>
            {
                foreach (var mask in masks)
                {
                    mask.gameObject.SetActive(true);
                    mask.color = new Color(1, 1, 1, 0);
                }
            });

            foreach (var mask in masks)
            {
                // Each tween captures its own mask variable.
                var temp = mask;

                maskAnim.Insert(0f,
                    DOTween.ToAlpha(() => temp.color, x => temp.color = x, 1f,
                        0.05f));
                maskAnim.Insert(0.05f,
                    DOTween.ToAlpha(() => temp.color, x => temp.color = x, 0f,
                        0.5f));
            }

            maskAnim.OnComplete(() =>
            {
                foreach (var mask in masks)
                {
                    mask.gameObject.SetActive(false);
                }
            });
        }
    }

    /// <summary>
    /// Builds the tween if no init call has; with no masks it stays null and the blink is skipped.
    /// </summary>
    protected void DoBlinkOnHit()
    {
        if (maskAnim == null)
        {
            InitMasksTween();
        }

        if (maskAnim != null)
        {
            maskAnim.Restart();
        }
    }

    protected void SpawnDamageTextOnHit(Vector3 pos, int dmgValue)
    {
        FxDamageText text = Instantiate(GameController.Instance.BattleEffects.FxDamageText);

        // Integer Random.Range excludes the maximum, so x shifts by -10 to 9 and y by 55 to 69,
        // plus the depth-based offset for this unit's z; z moves 0.02 toward negative z.
        text.transform.position = new Vector3(
            pos.x + UnityEngine.Random.Range(-10, 10), 
            pos.y + UnityEngine.Random.Range(55, 70) + ApplySpriteOffsetY.Get(XYZ.z),
            pos.z - 0.02f);

        text.Init(dmgValue);
    }

    protected void SpawnSparkOnHit(Vector3 pos)
    {
        GameObject sparkEffect = Instantiate(sparkPref);
        sparkEffect.transform.position = new Vector3(
            pos.x + UnityEngine.Random.Range(-10, 10),
            pos.y + UnityEngine.Random.Range(5, 10),
            pos.z - 0.02f);
    }

    /// <summary>
    /// Five sources on the battle mixer group form the pool passed to the hit sound, and one
    /// separate source on the master group plays the explosion; both Play methods use the sources
    /// made here.
    /// </summary>
    protected void InitSounds()
    {
        audioSources = new List<AudioSource>();
        for (int i = 0; i < 5; i++)
        {
            AudioSource source = gameObject.AddComponent<AudioSource>();

            SoundManager.Instance.SetBattleMixerGroupToSource(source);

            audioSources.Add(source);
        }

        audioSource = gameObject.AddComponent<AudioSource>();
        SoundManager.Instance.SetMasterMixerGroupToSource(audioSource);
    }

    protected void PlayBarricadeAttackedSound()
    {
        SoundManager.Instance.TryPlayOn<SoundsBattle>((m) => { m.BarricadeAttacked(audioSources); });
    }

    public void PlayBarricadeExplosionSound()
    {
        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => { m.PlayBaseExplosion(audioSource); });
    }

    protected void RaiseBaseDestroyed()
    {
        BaseDestroyed();
    }

    /// <summary>
    /// Applies resistance and subtracts only if the result is above zero; the hit sound plays
    /// either way. It returns true only when the unit is dead after this hit, and unregisters it
    /// first.
    /// </summary>
    protected bool CommonAttacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        if (IsDead)
        {
            return false;
        }

        int newDamage = ApplyResistToDamage(dealer, dmgType, damage);
        if (newDamage > 0)
        {
            bool isPastShield = options.TryGet(AttackOption.DamagePastShield, false);
            HealthPoints.Subtract(newDamage, isPastShield);
            SpawnDamageTextOnHit(XYZ + new Vector3(0f, DefaultDamagetTextOffetY, 0f), newDamage);
        }

        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => { m.ObjectHit(); });

        if (IsDead)
        {
            GameController.Instance.UnitRegister.UnregisterUnit(this);
            return true;
        }

        return false;
    }
}
