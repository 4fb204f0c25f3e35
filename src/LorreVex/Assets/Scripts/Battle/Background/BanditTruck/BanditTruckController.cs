/*
 * Drives a bandit truck that rolls in, rams forward, and sends bandits out through its spawner.
 * Awake sets up layer effects, fire and smoke effects, the wheel prefab and the door event, and
 * Start puts the car in the Slows state. CoSlow places the truck at x 400, tweens the wheel speed
 * down to zero while moveAnimator plays, then sets Waiting. Moving hides Bill, rams 100 units with
 * the attack collider on, backs up 70 units, runs the spawner, returns to the start and sets
 * Waiting. Any change of car state kills the running tween, turns off the collider and the
 * spawner, and CoMove stops stepping Moving.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class BanditTruckController : CommonCar
{
    /// <summary>
    /// GetSafePositionZ subtracts this from the truck's z, so a truck at z 100 gives 72.
    /// </summary>
    private const float SafeOffsetZ = 28;

    /// <summary>
    /// This part key and BusWheels1 are requested in Awake and released with CancelRequestPart in
    /// OnDestroy.
    /// </summary>
    private const string BanditTruckWheels = "bandittruckwheels";

    [SerializeField]
    private Animator moveAnimator;
    [SerializeField]
    private Animator doorAnimator;

    [SerializeField]
    private AnimationEventHandler doorAnimationHandler;

    [SerializeField]
    private BanditTruckBehaviour behaviour;
    [SerializeField]
    private BanditSpawner spawner;
    [SerializeField]
    private AnimatedBattleFx explosionPrefab;

    [SerializeField]
    private BattleUnit unitPrefab;

    [SerializeField]
    private Vector3[] dustOffsets;

    [SerializeField]
    private Transform layerHolder;
    [SerializeField]
    private Transform layerBack;
    [SerializeField]
    private Transform layerMiddle;
    [SerializeField]
    private Transform layerFront;

    /// <summary>
    /// Offsets and duration passed to InsertCorpseOffsetToSequence in both CoSlow and Moving;
    /// DurationCarcassUp is also the pause Moving takes after backing up.
    /// </summary>
    private const float CorpseOffsetCarcassX = -2.0f;
    private const float CorpseOffsetCarcassY = -3.0f;
    private const float DurationCarcassUp = 0.2f;

    [SerializeField]
    private Collider attackCollider;
    [SerializeField]
    private Animator busDamageFirePrefab1;
    [SerializeField]
    private Animator busDamageFirePrefab2;
    [SerializeField]
    private FxBlackSmoke blackSmokePrefab;
    /// <summary>
    /// Holds the tween that Moving is currently waiting on, so KillAttackSequence can stop it; each
    /// sequence's OnKill passes this field to TweenUtils.SetToNull.
    /// </summary>
    private Sequence attackSequence;

    private CarDamageEffects damageEffects;
    /// <summary>
    /// Set by ListenHpChange, so OnDestroy unsubscribes from the health event only when a
    /// subscription was made.
    /// </summary>
    private bool subscribedOnChangeHP;

    private CarPartWheels wheels;
    
    /// <summary>
    /// Starts with an empty delegate, so OnDoorAnimationEvent can invoke it without a null check.
    /// </summary>
    public event Action DoorTrigger = delegate { };

    public AnimationEventHandler DoorAnimationHandler
    {
        get { return doorAnimationHandler; }
    }

    public Animator DoorAnimator
    {
        get { return doorAnimator; }
    }

    public BanditTruckBehaviour Behaviour
    {
        get { return this.behaviour; }
    }

    public BanditSpawner Spawner
    {
        get { return this.spawner; }
    }

    /// <summary>
    /// Read by the CoSlow tween as its starting value, so the slowdown begins from whatever speed
    /// was last set.
    /// </summary>
    private float LastWheelsSpeed { get; set; }

    private Sequence SlowSequence { get; set; }

    public AnimatedBattleFx ExplosionPrefab
    {
        get { return this.explosionPrefab; }
    }

    public BanditBillBehaviour BanditBill { get; private set; }

    private bool DestroyCalled { get; set; }

    /// <summary>
    /// CoMove checks this before each step of Moving; it turns false once OnDestroy runs or the
    /// state leaves Moving.
    /// </summary>
    private bool ContinueAttack
    {
        get { return !this.DestroyCalled && this.CarState == State.Moving; }
    }

    protected override void Awake()
    {
        LastWheelsSpeed = 0;

        // Uses the serialized door animator, so it can run before base.Awake; it restarts the idle
        // state just past its start.
        ResetDoorAnimation();

        this.WheelsDustOffsets = this.dustOffsets;
        this.WheelsDustScaleX = -1;

        // The dust offsets, dust scale and LayerEffects are all assigned before base.Awake runs.
        this.LayerEffects = new CarLayersEffects(this.WheelsTransform, this.layerBack, this.layerMiddle, this.layerFront, this.layerHolder);

        base.Awake();
        
        this.DoorAnimationHandler.AnimationEvent += this.OnDoorAnimationEvent;

        this.InitCarDamageEffects();

        BusManager.Instance.RequestPart(CarPartId.BusWheels1.ToString());
        var prefab = BusManager.Instance.RequestPart(BanditTruckWheels);
        // The wheel prefab is parented under WheelsTransform with worldPositionStays true, and its
        // CarPartWheels component receives every SetWheelsSpeed call.
        this.wheels = Instantiate(prefab, this.WheelsTransform, true).GetComponent<CarPartWheels>();
    }

    /// <summary>
    /// Adds the fire and smoke component at runtime with two fire entries, each given a prefab and
    /// positions on the truck. Fire goes on the front layer and the carcass on the back layer. Once
    /// ListenHpChange has been called, health changes are passed to UpdateEffects.
    /// </summary>
    private void InitCarDamageEffects()
    {
        float fxZ = -0.05f;
        float fxCenterZ = 0.05f;

        CarDamageEffects.FireAndSmokeInitInfo[] carDmgEffectInfo = new CarDamageEffects.FireAndSmokeInitInfo[]
        {
            new CarDamageEffects.FireAndSmokeInitInfo(
                100,
                busDamageFirePrefab1,
                new Vector3(-86 , -96 + 157, fxZ),//front door
                new Vector3(-86 , -96 + 157, fxZ),//front door
                new Vector3(-95,  -92 + 157, fxCenterZ)),
            new CarDamageEffects.FireAndSmokeInitInfo(
                30,
                busDamageFirePrefab2,
                new Vector3(-81, -96 + 156, fxZ),//front window
                new Vector3(-86, -96 + 156, fxZ),//front window
                new Vector3(-66, -96 + 156, fxCenterZ)),
        };

        Transform fxParent = this.layerFront;
        Transform carcassParent = this.layerBack;
        int fxCameraOffsetYCorrection = -1;

        this.damageEffects = gameObject.AddComponent<CarDamageEffects>();

        this.damageEffects.InitFireAndSmoke(this.blackSmokePrefab, carDmgEffectInfo, fxParent, carcassParent, fxCameraOffsetYCorrection);
    }

    public void CreateBanditBill()
    {
        var unit = Instantiate(unitPrefab);
        // If Init fails, the method returns without parenting the new unit or setting BanditBill.
        if (!unit.Init(CreatureTemplate.CreatureType.b_bill, Colors.DefaultUnitColor))
        {
            return;
        }
        
        // Parenting with worldPositionStays false makes UpdateBillPosition's coordinates local to
        // layerHolder.
        unit.transform.SetParent(layerHolder, false);
        unit.gameObject.layer = Layers.LayerDefault;

        var banditBill = unit.gameObject.AddComponent<BanditBillBehaviour>();
        banditBill.InitBandit(this.Behaviour.Team, CreatureTemplate.CreatureType.b_bill, unit);
        unit.SpriteScale = new Vector3(1f, 1f, 1f);

        BanditBill = banditBill;

        UpdateBillPosition();
    }

    private void UpdateBillPosition()
    {
        if (BanditBill == null)
        {
            return;
        }

        // Bill's local y is 79 minus a sprite offset taken from the truck's world z; CoSlow calls
        // this again whenever that z changes.
        BanditBill.transform.localPosition = new Vector3(-37, 79 - ApplySpriteOffsetY.Get(this.transform.position.z), -0.05f);
    }

    public void ListenHpChange()
    {
        this.subscribedOnChangeHP = true;

        Behaviour.HealthPoints.Changed += OnTruckHealthPointsChanged;
    }

    private void OnTruckHealthPointsChanged()
    {
        this.damageEffects.UpdateEffects(Behaviour.HealthPoints);
    }

    protected override void Start()
    {
        base.Start();

        // The state is set to Slows after base.Start.
        this.CarState = State.Slows;
    }

    void OnDoorAnimationEvent()
    {
        this.DoorTrigger();
    }

    public void PlayDoorAnimation()
    {
        this.DoorAnimator.Play(ClipData.HashSpawn, 0, 0.0001f);
    }

    public void ResetDoorAnimation()
    {
        this.DoorAnimator.Play(ClipData.HashIdle, 0, 0.0001f);
    }

    /// <summary>
    /// The carcass stops rolling only in Waiting; in every other state it rolls with direction -1.
    /// </summary>
    protected override void UpdateCarcass()
    {
        if (this.CarState == State.Waiting)
        {
            this.LayerEffects.StopRolling();
        }
        else
        {
            this.LayerEffects.StartRolling(-1);
        }
    }

    /// <summary>
    /// Slows turns the wheels forward, Moving leaves them idle (Moving sets its own speeds), and
    /// other states defer to the base class.
    /// </summary>
    protected override WheelsState GetWheelsAnimationState()
    {
        if (this.CarState == State.Slows)
        {
            return WheelsState.RotateForward;
        }

        if (this.CarState == State.Moving)
        {
            return WheelsState.Idle;
        }

        return base.GetWheelsAnimationState();
    }

    protected override void UpdateWheelsAnimation()
    {
        // The wheel state enum value is cast to int and used directly as the animation speed.
        SetWheelsSpeed((int)GetWheelsAnimationState());
    }

    private void SetWheelsSpeed(float speed)
    {
        this.LastWheelsSpeed = speed;
        this.wheels.SetAnimationSpeed(speed);
    }

    private void KillAttackSequence()
    {
        if (this.attackSequence != null)
        {
            // Kill(false) stops the tween where it is without jumping to its end, and its OnKill
            // callback clears attackSequence.
            this.attackSequence.Kill(false);
            this.attackSequence = null;
        }
    }
    
    /// <summary>
    /// The target x is 384 plus the carcass sprite width plus 100, so a sprite 200 wide gives 684;
    /// the move takes 2 seconds and then starts MoveBackCompleted.
    /// </summary>
    protected override void MoveBack()
    {
        base.MoveBack();

        var offsetX = 100;
        var destinationX = 384 + (int)this.CarcassSprite.sprite.bounds.size.x + offsetX;

        this.transform.DOLocalMoveX(destinationX, 2.0f).SetEase(Ease.InCirc).OnComplete(() => {
            StartCoroutine(this.MoveBackCompleted());
        });
    }

    public float GetSafePositionZ()
    {
        return this.transform.position.z - SafeOffsetZ;
    }

    /// <summary>
    /// x falls within 3 units of the truck, and z between 28 and 35 below it; for a truck at z 100
    /// that is 65 to 72.
    /// </summary>
    public Vector2 GetDoorXZ()
    {
        var offsetX = 3f;
        var offsetZ = 35f;
        var x = this.transform.position.x + Random.Range(-offsetX, offsetX);
        var z = this.transform.position.z - Random.Range(offsetZ - 7, offsetZ);

        return new Vector2(x, z);
    }

    protected override void OnDestroy()
    {
        // DestroyCalled is set first, so ContinueAttack is already false before any tween is
        // killed.
        this.DestroyCalled = true;

        this.KillAttackSequence();

        if (this.DoorAnimationHandler != null)
        {
            this.DoorAnimationHandler.AnimationEvent -= this.OnDoorAnimationEvent;
        }

        LayerEffects.Kill();
        LayerEffects = null;
        
        if (SlowSequence != null)
        {
            SlowSequence.Kill(false);
            SlowSequence = null;
        }

        if (this.subscribedOnChangeHP && this.Behaviour != null)
        {
            this.Behaviour.HealthPoints.Changed -= this.OnTruckHealthPointsChanged;
            this.subscribedOnChangeHP = false;
        }

        BusManager.Instance.CancelRequestPart(CarPartId.BusWheels1.ToString());
        BusManager.Instance.CancelRequestPart(BanditTruckWheels);

        base.OnDestroy();
    }
    
    /// <summary>
    /// Steps Moving by hand and stops as soon as ContinueAttack is false. The rest of Moving, such
    /// as re-engaging Bill and setting Waiting, then never runs after an interruption.
    /// </summary>
    protected override IEnumerator CoMove()
    {
        var moveIt = Moving();
        while(ContinueAttack && moveIt.MoveNext())
        {
            yield return moveIt.Current;
        }
    }

    protected IEnumerator Moving()
    {
        // Bill is told not to engage, and the truck waits until Bill reports Hidden before it
        // drives.
        this.BanditBill.SetShouldEngage(false);
        while (this.BanditBill.State != BanditBillBehaviour.LocationState.Hidden)
        {
            yield return WaitFor.FixedUpdate;
        }

        UpdateCarcass();

        // Ram positions are derived from the start x; a start of 250 gives an attack x of 150, a
        // back-up x of 180, and a final return to 250.
        float positionStart = transform.localPosition.x;

        float destinationX = 100f;
        float positionAttack1 = positionStart - destinationX;
        float positionBack1 = positionAttack1 + 30;

        SetWheelsSpeed(1.0f);
        // The attack collider is on only during the forward ram and is turned off as soon as that
        // tween ends or is killed.
        this.attackCollider.enabled = true;
        SpawnDust(false);
        // Each sequence is built paused with auto-kill on. WaitForKill then resumes the coroutine
        // when the tween completes or when KillAttackSequence stops it.
        var firstMoveSequence = DOTween.Sequence().Pause().SetAutoKill(true);
        firstMoveSequence
            .Append(
            this.transform.DOLocalMoveX(positionAttack1, 1.4f).SetEase(Ease.InQuad));
        firstMoveSequence.OnKill(() =>
        {
            TweenUtils.SetToNull(ref firstMoveSequence, ref attackSequence);
        });
        firstMoveSequence.Play();
        attackSequence = firstMoveSequence;
        yield return firstMoveSequence.WaitForKill();
        SetWheelsSpeed(0);
        this.attackCollider.enabled = false;
        LayerEffects.StopRolling();

        var carcassDownSequence = DOTween.Sequence().SetAutoKill(true).Pause();
        CorpseOffsetOptions options = new CorpseOffsetOptions();
        options.TimeStartSlow = 0;
        options.TimeEndSlow = DurationCarcassUp;
        options.OffsetCarcassX = CorpseOffsetCarcassX;
        options.OffsetCarcassY = CorpseOffsetCarcassY;
        options.DurationCarcassUp = DurationCarcassUp;
        InsertCorpseOffsetToSequence(carcassDownSequence, options);

        carcassDownSequence.OnKill(() =>
        {
            TweenUtils.SetToNull(ref carcassDownSequence, ref attackSequence);
        });
        carcassDownSequence.Play();
        attackSequence = carcassDownSequence;

        yield return carcassDownSequence.WaitForKill();

        // Waits one second of fixed time before reversing.
        float delayStart = Time.fixedTime;
        while (Time.fixedTime - delayStart < 1.0f)
        {
            yield return WaitFor.FixedUpdate;
        }

        // A negative speed runs the wheels backward at 0.6 while the truck backs up 30 units.
        SetWheelsSpeed(-0.6f);
        this.LayerEffects.StartRolling(-1);

        var moveBackSequence = DOTween.Sequence().SetAutoKill(true).Pause();
        moveBackSequence.Append(
            this.transform.DOLocalMoveX(positionBack1, 1.0f).SetEase(Ease.InQuad));
        moveBackSequence.OnKill(() =>
        {
            TweenUtils.SetToNull(ref moveBackSequence, ref attackSequence);
        });
        moveBackSequence.Play();
        attackSequence = moveBackSequence;

        yield return moveBackSequence.WaitForKill();
        SetWheelsSpeed(0);
        LayerEffects.StopRolling();

        delayStart = Time.fixedTime;
        while (Time.fixedTime - delayStart < DurationCarcassUp)
        {
            yield return WaitFor.FixedUpdate;
        }

        // Bill shows his speech balloon, then the spawner runs. The truck does not retreat until
        // the spawner stops or FreezeOnFirstCard becomes true.
        this.BanditBill.SpawnBalloon(UnitReplics.ReplicType.BanditTruckSpawner, true);
        this.Spawner.ActivateSpawner();
        while (!this.Spawner.FreezeOnFirstCard && this.Spawner.State != BanditSpawner.SpawnerState.Stopped)//wait till end of card spawn to force retreat
        {
            yield return WaitFor.FixedUpdate;
        }

        SetWheelsSpeed(-0.6f);
        var finalMoveSequence = DOTween.Sequence().SetAutoKill(true).Pause();
        finalMoveSequence.Append(
            this.transform.DOLocalMoveX(positionStart, 1.0f).SetEase(Ease.InOutQuad));
        finalMoveSequence.OnKill(() =>
        {
            TweenUtils.SetToNull(ref finalMoveSequence, ref attackSequence);
        });
        finalMoveSequence.Play();
        attackSequence = finalMoveSequence;

        yield return finalMoveSequence.WaitForKill();
        SetWheelsSpeed(0);
        LayerEffects.StopRolling();
        // Bill engages again and the truck waits; this point is reached only when no state change
        // cut Moving short.
        BanditBill.SetShouldEngage(true);

        CarState = State.Waiting;
    }

    /// <summary>
    /// Clears SlowSequence only when it is still the same sequence, so a newer slow tween is not
    /// lost.
    /// </summary>
    private void SetSlowSequenceToNull(Sequence sequence)
    {
        if (this.SlowSequence == sequence)
            this.SlowSequence = null;
    }

    /// <summary>
    /// Any state change stops the current attack tween, turns off the ram collider and deactivates
    /// the spawner.
    /// </summary>
    protected override void CarStateChanged()
    {
        base.CarStateChanged();
        this.KillAttackSequence();
        this.attackCollider.enabled = false;
        this.Spawner.DeactivateSpawner();
    }

    public override void ShakeCarcassOnHit()
    {
        LayerEffects.StartRollingTouch();
    }

    protected override IEnumerator CoSlow()
    {
        if (SlowSequence != null)
        {
            // Throws if an earlier slow tween is still stored, so only one slowdown runs at a
            // time.
            throw new System.Exception("BanditTruck shouldn't call CoSlow while another slowSequence not null");
        }

        var startPosition = transform.localPosition;
        startPosition.x = 400;
        transform.localPosition = startPosition;
        LayerEffects.StartRolling(1);

        SetWheelsSpeed(1.0f);

        const float duration = 1.2f;
        var slowSequence = DOTween.Sequence().SetAutoKill(true).Pause();
        // Tweens the wheel speed from its last value (1 here) to 0 over 1.2 seconds, and offsets
        // the carcass between 0.7 and 1.2 seconds.
        slowSequence.Append(DOTween.To(() => LastWheelsSpeed, c => SetWheelsSpeed(c), 0, duration).SetEase(Ease.Linear));
        
        var options = new CorpseOffsetOptions();
        options.TimeStartSlow = 0.7f;
        options.TimeEndSlow = duration;
        options.OffsetCarcassX = CorpseOffsetCarcassX;
        options.OffsetCarcassY = CorpseOffsetCarcassY;
        options.DurationCarcassUp = DurationCarcassUp;
        InsertCorpseOffsetToSequence(slowSequence, options);
        slowSequence.OnComplete(() => { SetSlowSequenceToNull(slowSequence); });
        slowSequence.Play();

        SlowSequence = slowSequence;
        // moveAnimator runs until its layer 0 state reaches a normalized time of 1, and Bill's
        // position is refreshed whenever the truck's z changes meanwhile.
        this.moveAnimator.enabled = true;

        float moveAnimatorLastPositionZ = transform.position.z;
        while (this.moveAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
        {
            yield return WaitFor.FixedUpdate;

            if (moveAnimatorLastPositionZ != transform.position.z)
            {
                moveAnimatorLastPositionZ = transform.position.z;
                UpdateBillPosition();
            }
        }

        this.moveAnimator.enabled = false;
        // After the animator finishes, the coroutine also waits for the speed tween if it has not
        // yet completed.
        if (SlowSequence != null)
        {
            yield return SlowSequence.WaitForKill();
        }

        this.BanditBill.SetShouldEngage(true);

        // Observers are told the slowdown finished before the state switches to Waiting.
        RaiseCarSlowsFinished();

        this.CarState = State.Waiting;
    }
}
