/*
 * Drives the visual side of a battle creature. Init loads the animator controller for a creature
 * type, and the unit then plays clips by state hash and runs per-clip callbacks when animation
 * events fire. A CommonBehaviour on the same object is linked later through BehaviourAdded; from
 * then on its attack, death and freeze events drive burning smoke, corpse handling and teardown.
 * TrackSpeed mirrors a CreatureSpeed into the animator's move rate and playback speed. The unit
 * also switches rage, shield, glow and morale effects on and off, and hides or destroys itself
 * after death.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class BattleUnit : MonoBehaviour
{
    public delegate void AnimationEventDelegate();
    
    public enum GlowType
    {
        Red     = 0,
        Blue    = 1,
    }
    
    [SerializeField]
    private Animator animator;
    

    [SerializeField]
    private ApplySpriteOffsetY spriteContainer;
    
    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private CapsuleCollider capsuleCollider;

    [SerializeField]
    private AnimationEventHandler animationEventHandler;

    [SerializeField]
    private ParticleSystem rageParticleSystem;
    [SerializeField]
    private ParticleSystem shieldParticleSystem;
    [SerializeField]
    private SpriteRenderer glow;
    [SerializeField]
    private Sprite redGlowSprite;
    [SerializeField]
    private Sprite blueGlowSprite;
    
    [SerializeField]
    private Color burningDarkest;
    
    [SerializeField]
    private Color burningInitial;
    
    [SerializeField]
    private RuntimeAnimatorController burningController;

    [SerializeField]
    private Vector3 blackSmokeOffset;

    [SerializeField] private BattleUnitEffects battleUnitEffects;
    
    [SerializeField]
    private Transform fearAnimationPlace;

    [SerializeField]
    private BattleUnitButton battleUnitButtonPrefab;
    
    private CommonBehaviour behaviour;

    private bool wasBurned;
    public SpriteRenderer AnimatorSprite { get { return animatorSprite; }}

    public Animator Animator
    {
        get { return animator; }
    }

    public AnimationEventHandler AnimationHandler
    {
        get { return animationEventHandler; }
    }

    public ApplySpriteOffsetY SpriteContainer 
    { 
        get { return spriteContainer; }
    }
    
    public AudioSource AudioSource
    {
        get { return audioSource; }
    }
    
    public CapsuleCollider CapsuleCollider
    {
        get { return capsuleCollider; }
    }
    
    public CommonBehaviour Behaviour
    {
        get { return behaviour; }
    }

    public BattleUnitColorController ColorController
    {
        get;
        private set;
    }

    public Transform FearAnimationPlace { get { return fearAnimationPlace; } }
    
    private CreatureSpeed TrackingCreatureSpeed
    {
        get;
        set;
    }

    /// <summary>
    /// Set only while an animation event delegate runs. PlayClip reads it to skip the forced
    /// animator update when it is called from inside that callback.
    /// </summary>
    private bool isInAnimationEvent;

    /// <summary>
    /// Keyed by state short-name hash, the same value OnAnimationEvent reads from layer 0. An entry
    /// stays until PlayClip overwrites it or ClearEventDelegate removes it, so replaying a clip
    /// without passing a delegate still fires the stored one.
    /// </summary>
    private Dictionary<int, AnimationEventDelegate> eventDelegates = new Dictionary<int, AnimationEventDelegate>();

    private SpriteRenderer animatorSprite;

    private FxBuff rageEffect;
    private FxBlackSmoke blackSmoke;

    private bool denyChangeAnimatorColor;

    private FearAndRageAnimation fearAndRageAnimation;
    
    private BattleUnitButton battleUnitButtonInstance;
    
    public Color BurningInitial { get { return burningInitial; } set { burningInitial = value; } }
    
    public Color BurningDarkest { get { return burningDarkest; } set { burningDarkest = value; } }

    /// <summary>
    /// One-way flag: setting true marks the unit as burned, and setting false always throws, so it
    /// can never be cleared.
    /// </summary>
    public bool WasBurned
    {
        get
        {
            return wasBurned;
        }
        set
        {
            if (!value)
            {
                throw new Exception("Can't return was burned to false");
            }

            wasBurned = true;
        }
    }

    public Vector3 SpriteScale 
    { 
        get { return animator.transform.localScale; } 
        set { animator.transform.localScale = value; }
    }

    private float AnimatorMovePPS
    {
        get { return animator.GetFloat(ClipData.HashMovePPS); }
        set { animator.SetFloat(ClipData.HashMovePPS, value); }
    }

    /// <summary>
    /// Runs before Init can be called, which matters because Init uses ColorController. It also
    /// routes every animation event of the handler into OnAnimationEvent.
    /// </summary>
    private void Awake()
    {
        animationEventHandler.AnimationEvent = OnAnimationEvent;
        
        ColorController = gameObject.AddComponent<BattleUnitColorController>();
        ColorController.Init(this);
    }

    /// <summary>
    /// Removes the attack and freeze subscriptions made in BehaviourAdded and the speed
    /// subscription. Died is removed earlier, inside OnUnitDied.
    /// </summary>
    private void OnDestroy()
    {
        animationEventHandler.AnimationEvent = null;
        if (Behaviour != null)
        {
            Behaviour.WasAttacked -= OnUnitAttacked;
            Behaviour.FreezeEffectChanged -= OnFreezeChanged;
        }

        if (TrackingCreatureSpeed != null)
        {
            TrackingCreatureSpeed.ValueChanged -= OnSpeedChanged;
            TrackingCreatureSpeed = null;
        }
    }

    /// <summary>
    /// Returns false and logs a warning when the unit data or its animator controller is missing,
    /// leaving the animator untouched; BattleBus.CreateBill abandons the unit in that case. On
    /// success the sprite renderer is cached for later hiding, and z_blackSkeleton starts with
    /// shield particles running.
    /// </summary>
    public bool Init(CreatureTemplate.CreatureType unitType, Color overrideColor)
    {
        UnitDataScriptableObject unitData = GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(unitType);
        RuntimeAnimatorController unitController = unitData != null ? unitData.Animator : null;
        if (unitController == null)
        {
            Debug.LogWarning("Animator controller not found: " + unitType);
            return false;
        }

        animator.runtimeAnimatorController = unitController;
        animatorSprite = Animator.GetComponent<SpriteRenderer>();

        ColorController.SetBackgroundColor(overrideColor);
        
        if (unitType == CreatureTemplate.CreatureType.z_blackSkeleton)
        {
            SetShieldEffects(true);
        }
       
        BattleDebugEffects.Instance.ShowForUnitCollider(unitType, this);
        
        return true;
    }
    
    /// <summary>
    /// Drops any earlier subscription first, so only one CreatureSpeed drives the animator at a
    /// time. It then applies the current values at once instead of waiting for a change. A null
    /// argument throws at the subscription.
    /// </summary>
    public void TrackSpeed(CreatureSpeed speed)
    {
        if (TrackingCreatureSpeed != null)
        {
            TrackingCreatureSpeed.ValueChanged -= OnSpeedChanged;
            TrackingCreatureSpeed = null;
        }
        
        TrackingCreatureSpeed = speed;
        TrackingCreatureSpeed.ValueChanged += OnSpeedChanged;
        OnSpeedChanged();
    }

    private void OnSpeedChanged()
    {
        AnimatorMovePPS = TrackingCreatureSpeed.AnimatorMovePPS;
        Animator.speed = TrackingCreatureSpeed.AnimatorSpeed;
    }

    /// <summary>
    /// While active, the buff effect is created once and reused. On deactivation it is destroyed;
    /// Unity's overloaded null check then treats the field as null, so the next activation creates
    /// a new one. The rage particles fade over 0.5 s before they are stopped.
    /// </summary>
    public void SetBonusRageEffects(bool isActive)
    {
        if (isActive)
        {
            if (rageEffect == null)
            {
                rageEffect = Instantiate(GameController.Instance.BattleEffects.FxBuff);
                rageEffect.transform.SetParent(SpriteContainer.transform, false);
                rageEffect.Init(BuffManager.Type.EnhancedTeam, false, 0.47f);
            }

            rageParticleSystem.gameObject.SetActive(true);
            rageParticleSystem.Play();
        }
        else
        {
            if (rageEffect != null)
            {
                Destroy(rageEffect.gameObject);
            }

            Colors.HideParticles(rageParticleSystem, 0.5f, () =>
            {
                rageParticleSystem.Stop();
            });
        }
    }

    /// <summary>
    /// When deactivating, the sprite is left as it is and only the glow object is hidden.
    /// </summary>
    public void SetGlowEffect(bool isActive, GlowType glowType)
    {
        if (isActive)
        {
            switch(glowType)
            {
                case GlowType.Red:
                    glow.sprite = redGlowSprite;
                    break;
                case GlowType.Blue:
                    glow.sprite = blueGlowSprite;
                    break;
            }
        }
        
        glow.gameObject.SetActive(isActive);
    }

    public void SetShieldEffects(bool isActive)
    {
        if (isActive)
        {
            shieldParticleSystem.gameObject.SetActive(true);
            shieldParticleSystem.Play();
        }
        else
        {
            shieldParticleSystem.Stop();
        }
    }
    
    public int GetClip(string name)
    {
        return GetClip(Animator.StringToHash(name));
    }
    
    /// <summary>
    /// Returns the hash if layer 0 has that state and 0 otherwise, so 0 serves as "no such clip". A
    /// real state whose hash is 0 would be indistinguishable from that, so it throws.
    /// </summary>
    public int GetClip(int stateHash)
    {
        if (animator.HasState(0, stateHash))
        {
            if (stateHash == 0)
            {
                throw new UnityException("State hash is 0");
            }
            
            return stateHash;
        }
        return 0;
    }

    /// <summary>
    /// The callback is chosen by whatever state layer 0 is in when the event fires, not by the clip
    /// that raised it. If no delegate is stored for that state, nothing runs.
    /// </summary>
    private void OnAnimationEvent()
    {
        isInAnimationEvent = true;
        
        int clipEvent = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
        AnimationEventDelegate eventDelegate;
        
        eventDelegates.TryGetValue(clipEvent, out eventDelegate);

        if (eventDelegate != null)
        {
            eventDelegate();
        }
        
        isInAnimationEvent = false;
    }

    private int? lastPlayClip;
    /// <summary>
    /// Plays from layer 0 at normalized time 0.0001. Outside an event callback, Update(0) applies
    /// the state at once, so IsPlayingClip and the state info reflect the new clip in the same
    /// frame.
    /// </summary>
    public void PlayClip(int clip, AnimationEventDelegate eventDelegate = null)
    {
        if (eventDelegate != null)
        {
            eventDelegates[clip] = eventDelegate;
        }
        
        animator.Play(clip, 0, 0.0001f);

        if (!isInAnimationEvent)
        {
            animator.Update(0.0f);
        }

        // Remembered so that a behaviour linked later through BehaviourAdded is told the current
        // clip.
        lastPlayClip = clip;
        
        if (Behaviour != null)
        {
            Behaviour.ClipChangingCallback(clip);
        }
    }
    
    public void PlayClipIfNotPlaying(int clip)
    {
        if (!IsPlayingClip(clip)) 
        {
            PlayClip(clip);
        }
    }

    public void ClearEventDelegate(int clip)
    {
        bool removeResult = eventDelegates.Remove(clip);
        if (!removeResult)
        {
            Debug.LogWarning("BattleUnit.ClearEventDelegate, event delegate not found for unit" + name);
        }
    }

    public bool IsPlayingClip(int clip)
    {
        return animator.GetCurrentAnimatorStateInfo(0).shortNameHash == clip;
    }

    /// <summary>
    /// Unity's normalizedTime keeps growing across loops, so a looping clip reports ended from its
    /// first full pass onward.
    /// </summary>
    public bool IsClipEnded
    {
        get
        {
            if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
            {
                return true;
            }
            return false;
        }
    }
    
    /// <summary>
    /// Must be called after the CommonBehaviour component is on this object. If GetComponent finds
    /// none, the subscriptions throw.
    /// </summary>
    public void BehaviourAdded()
    {
        behaviour = GetComponent<CommonBehaviour>();
        Behaviour.WasAttacked += OnUnitAttacked;
        Behaviour.Died += OnUnitDied;
        Behaviour.FreezeEffectChanged += OnFreezeChanged;
        if (lastPlayClip != null)
        {
            Behaviour.ClipChangingCallback(lastPlayClip.Value);
        }
    }

    /// <summary>
    /// Reacts only to fire damage on a target that FireManager reports as burning. It updates the
    /// fire tint and creates at most one smoke instance, parented to the sprite container at
    /// blackSmokeOffset.
    /// </summary>
    private void OnUnitAttacked(ICommonBehaviour dealer, ICommonBehaviour attacked, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        if (dmgType == DamageType.Fire)
        {
            if (Behaviour == null || !GameController.Instance.FireManager.IsTargetBurning(Behaviour))
            {
                return;
            }
            ColorController.UpdateFireColor();

            if (blackSmoke == null)
            {
                blackSmoke = Instantiate(GameController.Instance.BattleEffects.FxBlackSmoke);
                blackSmoke.transform.SetParent(spriteContainer.transform, false);
                blackSmoke.transform.localPosition = blackSmokeOffset;
            }
        }
    }

    /// <summary>
    /// Unsubscribes itself, so it runs once. A disintegrated unit loses its smoke and morale
    /// indicators and is hidden and destroyed after the corpse lifetime for its creature type.
    /// Otherwise the smoke moves to the corpse and the behaviour is destroyed at once.
    /// </summary>
    private void OnUnitDied(ICommonBehaviour behaviour, bool disintegrated)
    {
        Behaviour.Died -= OnUnitDied;
        if (Behaviour.Disintegrated)
        {
            KillSmoke();
            StopAllMoraleIndications();
            StartCoroutine(CoHideAndDestroy(CorpseManager.GetCorpseLifeTime(behaviour.CreatureType)));
        }
        else
        {
            MoveSmokeToCorpse();
            Behaviour.Destroy();
        }
    }

    private void OnFreezeChanged(ICommonBehaviour unit)
    {
        if (unit.IsFrozen)
        {
            KillSmoke();
        }
    }

    /// <summary>
    /// Nulling the field lets a later fire hit create fresh smoke.
    /// </summary>
    public void KillSmoke()
    {
        if (blackSmoke != null)
        {
            blackSmoke.Kill();
            blackSmoke = null;
        }
    }

    /// <summary>
    /// Stops speed tracking first so OnSpeedChanged no longer writes to the animator, then swaps in
    /// the burning controller with the disintegration tint.
    /// </summary>
    public void SetBurningDisintegation()
    {
        if (TrackingCreatureSpeed != null)
        {
            TrackingCreatureSpeed.ValueChanged -= OnSpeedChanged;
            TrackingCreatureSpeed = null;
        }
        
        ColorController.SetFireDisintegrationColor();
        animator.runtimeAnimatorController = burningController;
    }

    /// <summary>
    /// Reparents the smoke to this unit's parent, keeping its world position, so it outlives the
    /// unit, and kills it after 4.6 s. For a CommonUnitBehaviour it also slides toward the death
    /// offset. The clamp keeps the slide shorter than the smoke's life; with 0.5 and 4.6 the slide
    /// stays 0.5 s.
    /// </summary>
    private void MoveSmokeToCorpse()
    {
        if (blackSmoke == null)
        {
            return;
        }
        
        const float timeAnimationMove = 0.5f;
        const float aliveTime = 4.6f;
        
        blackSmoke.transform.SetParent(transform.parent, true);
        blackSmoke.DelayedKill(aliveTime);

        CommonUnitBehaviour commonUnit = Behaviour as CommonUnitBehaviour;
        if (commonUnit != null)
        {
            var positionFx = blackSmoke.transform.localPosition + FireManager.GetDeadFireOffset(commonUnit.PositionDirectionOffsetOnDeath);

            float timeAnimation = timeAnimationMove;
            if (timeAnimation >= aliveTime)
            {
                timeAnimation = aliveTime - 0.1f;
            }
            
            blackSmoke.transform.DOLocalMove(positionFx, timeAnimation);
        }
    }

    /// <summary>
    /// Created lazily, once. offsetY is applied only on that first call, and later calls return the
    /// existing button wherever it was placed. The world position is set with z 0.
    /// </summary>
    public BattleUnitButton GetBattleUnitButtonInstance(float offsetY)
    {
        if (battleUnitButtonInstance == null)
        {
            battleUnitButtonInstance = Instantiate(battleUnitButtonPrefab);
            battleUnitButtonInstance.transform.SetParent(SpriteContainer.transform, false);

            battleUnitButtonInstance.transform.position = new Vector3(transform.position.x, transform.position.y + offsetY, 0);
        }

        return battleUnitButtonInstance;
    }

    /// <summary>
    /// When a sprite was cached by Init, ColorController hides the unit first and then destroys it;
    /// otherwise it is destroyed right away.
    /// </summary>
    private IEnumerator CoHideAndDestroy(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        if (animatorSprite != null)
        {
            ColorController.Hide(DestroyBattleUnit);
        }
        else
        {
            DestroyBattleUnit();
        }
    }

    /// <summary>
    /// When a behaviour is linked, its own Destroy handles removal; otherwise only this game object
    /// is destroyed.
    /// </summary>
    private void DestroyBattleUnit()
    {
        if (behaviour != null)
        {
            behaviour.Destroy();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// The morale animation is created once under fearAnimationPlace and reused for every
    /// indication type.
    /// </summary>
    public void StartMoraleIndication(FearAndRageAnimation.AnimationType type)
    {
        if (fearAndRageAnimation == null)
        {
            fearAndRageAnimation = Instantiate(battleUnitEffects.FearAndRageAnimation, fearAnimationPlace, false);
        }
        
        fearAndRageAnimation.StartIndication(type);
    }

    public void StopMoraleIndication(FearAndRageAnimation.AnimationType type)
    {
        if (fearAndRageAnimation != null)
        {
            fearAndRageAnimation.StopIndication(type);
        }
    }

    public void StopAllMoraleIndications()
    {
        if (fearAndRageAnimation != null)
        {
            fearAndRageAnimation.StopAllIndications();
        }
    }
    
    /// <summary>
    /// Disabling first stops the collider acting for the rest of the frame, because Destroy is
    /// deferred to the end of the frame. Nulling the field makes the other null checks skip it.
    /// </summary>
    public void DestroyCollider()
    {
        if (capsuleCollider != null)
        {
            capsuleCollider.enabled = false;
            Destroy(capsuleCollider);
            capsuleCollider = null;
        }
    }

    void OnDrawGizmos()
    {
        if (capsuleCollider != null)
        {
            Gizmos.color = Color.white;
            Gizmos.DrawSphere(transform.position, capsuleCollider.radius);
        }
    }
}
