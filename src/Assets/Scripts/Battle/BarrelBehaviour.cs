/*
 * A destructible barrel unit that builds its creature data and health in Init, registers itself,
 * and starts its idle animation. Attacked lowers health by the resisted damage and calls Die on
 * the hit that empties it. Die plays the death clip and points the animation handler at
 * DeadComplete, so the clip's event later runs Destroy. The barrel leaves the unit register in Die
 * and again in OnDisable.
 */
using UnityEngine;

public class BarrelBehaviour : CommonBaseBehaviour
{
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private AnimationEventHandler animationHandler;

    private BoxCollider boxCollider;

    private bool isDeathAnimationStarts;

    #region Properties
    public override CreatureTemplate.CreatureType CreatureType
    {
        get { return CreatureTemplate.CreatureType.item_barrel; }
    }
    protected Animator Animator
    {
        get { return this.animator; }
    }
    protected AnimationEventHandler AnimationHandler
    {
        get { return this.animationHandler; }
    }
    protected string AnimationDeath
    {
        // The enum name is joined to a suffix, so item_barrel gives the clip name
        // "item_barrel_death"; AnimationAfterInit builds "item_barrel_idle" the same way.
        get { return this.CreatureType + "_death"; }
    }
    protected virtual string AnimationAfterInit
    {
        get { return this.CreatureType + "_idle"; }
    }
    /// <summary>
    /// Defaults to null, and Init only installs a non-null value, so a subclass overrides this to
    /// react to events fired by its idle clip.
    /// </summary>
    protected virtual AnimationEventHandler.AnimationEventDelegate AnimationAfterInitEvent
    {
        get { return null; }
    }

    public bool IsMissionObject { get; set; }
    public bool IsBuffObject { get; set; }
    #endregion

    #region Unity lifecycle

    protected override void Awake()
    {
        base.Awake();

        boxCollider = GetComponent<BoxCollider>();

        // Width is half the collider's x size, so a collider 40 wide gives a Width of 20; Depth is
        // a fixed 19 whatever the collider size.
        Width = boxCollider.size.x / 2;
        Depth = 19;
    }

    #endregion

    #region Public methods

    public override void Init(UnitTeam team)
    {
        base.Init(team);

        Creature = new CreatureInstance(UnitsManager.Instance.GetCreature(CreatureType),
                                        UnitUpgradeManager.Instance.GetBonusBattle(CreatureType));

        if (Creature == null)
        {
            throw new UnityException(CreatureType + " barrel failed to init");
        }

        int defaultHp = 0;
        // Mission objects pass an explicit 0 as the third argument, while others use the
        // two-argument call; either result is cast to int before it becomes the starting health.
        if (IsMissionObject)
        {
            defaultHp = (int)BattleItemUpgradeManager.Instance.GetParameterValue(CreatureType, BattleItemUpgradeManager.UpgradeType.HitPoints, 0);
        }
        else
        {
            defaultHp = (int)BattleItemUpgradeManager.Instance.GetParameterValue(CreatureType, BattleItemUpgradeManager.UpgradeType.HitPoints);
        }
        HealthPoints = new HealthPoints(defaultHp);
        HealthBar.Init(HealthPoints, false);

        Type = UnitType.Support;
        GameController.Instance.UnitRegister.RegisterUnit(this);

        // The idle clip starts only after the unit is registered; its event handler is set only
        // when a subclass supplies one.
        animator.Play(AnimationAfterInit);
        if (AnimationAfterInitEvent != null)
        {
            AnimationHandler.AnimationEvent = AnimationAfterInitEvent;
        }
    }

    private void OnDisable()
    {
        // GameController.Instance is checked first because the barrel can be disabled after the
        // controller instance is gone.
        if (GameController.Instance != null)
        {
            GameController.Instance.UnitRegister.UnregisterUnit(this);
        }
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        // A dead barrel ignores further hits and reports that it was not killed by them.
        if (IsDead)
        {
            return false;
        }

        // Health, blink and damage text react only when some damage is left after resistance, but
        // base.Attacked is still called with the resisted value even when that value is 0.
        int dealDamage = ApplyResistToDamage(dealer, dmgType, damage);
        if (dealDamage > 0)
        {
            HealthPoints.Subtract(dealDamage, options.TryGet<bool>(AttackOption.DamagePastShield));
            DoBlinkOnHit();
            SpawnDamageTextOnHit(transform.position + new Vector3(0, -10, 0), dealDamage);
        }
        base.Attacked(dealer, dealDamage, dmgType, dmgDirX, options);

        // Returns true only for the hit that empties health; that hit plays the explosion sound in
        // place of the hit sound.
        if (HealthPoints.IsEmpty)
        {
            Die();
            SoundManager.Instance.TryPlayOn<SoundsBattle>(m => { m.BarrelExplosion(); });
            return true;
        }

        // PlaySound defaults to true, so the hit sound plays unless the caller sets the option to
        // false.
        if (options.TryGet<bool>(AttackOption.PlaySound, true))
        {
            SoundManager.Instance.TryPlayOn<SoundsBattle>(m => { m.BarrelHit(); });
        }
        return false;
    }

    /// <summary>
    /// Disabling the collider stops further contacts while the death clip plays; the next animation
    /// event then reaches DeadComplete, which calls Destroy.
    /// </summary>
    public virtual void Die()
    {
        animator.Play(AnimationDeath);
        animationHandler.AnimationEvent = DeadComplete;
        if (boxCollider != null)
        {
            boxCollider.enabled = false;
        }

        GameController.Instance.UnitRegister.UnregisterUnit(this);
    }
    public override void Destroy()
    {
        MarkDisintegrated();
        RaiseDied();

        // The animation callback is cleared before base.Destroy, so a late event from the death
        // clip cannot call DeadComplete and enter Destroy again.
        animationHandler.AnimationEvent = null;

        base.Destroy();
    }
    #endregion

    #region protected

    protected void DeadComplete()
    {
        Destroy();
    }

    #endregion
}
