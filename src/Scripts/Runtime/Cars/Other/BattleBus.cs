/*
 * Runs a bus car that hosts a human spawner and can bring in a Bill unit. Awake caches the
 * collider and BusBehaviour and waits for BusInited before following health changes.
 * Init(presenter) builds the visual presenter and fire-and-smoke damage effects, and only then
 * runs the base Awake. ShowWithBill creates Bill and switches to Slows; CoSlow slides the bus into
 * place, raises CarSlowsFinished, which activates the spawner, and sets Waiting. Entering Moving
 * enables the collider and starts wheel and part smoke, and MoveBack drives the bus off to the
 * left.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;


public class BattleBus : CommonCar
{
    private const float ShadowZ = 7.0f;
    
    [SerializeField] private HumanSpawner spawner;
    [SerializeField] private DriverMoveFromBus driverMoveFromBus;
    [SerializeField] BattleUnit billPrefab;
    [SerializeField] private FxBusDamage minigunFx;
    
    [SerializeField] private Transform busPresenterHolder;
    [SerializeField] private Animator busDamageFirePrefab1;
    [SerializeField] private Animator busDamageFirePrefab2;
    
    [SerializeField]
    private FxBlackSmoke blackSmokePrefab;

    /// <summary>
    /// Bill's local position inside busPresenterHolder.
    /// </summary>
    private Vector3 localBillPos = new Vector3(103.5f, -30.0f, -0.01f);
    
    private BoxCollider boxCollider;
    private BusPresenter busPresenter;
    /// <summary>
    /// True only after OnBusInited has subscribed to health changes. OnDestroy removes that handler
    /// only when this is set.
    /// </summary>
    private bool subscribedOnChangeHP;
    private CarDamageEffects damageEffects;
    private Sequence slowSequence;
    
    public HumanSpawner Spawner { get { return spawner; } }
    
    public BusBehaviour BusBehaviour { get; private set; }
    
    public DriverMoveFromBus DriverMoveFromBus { get { return driverMoveFromBus; } }

    public FxBusDamage MinigunFx { get { return minigunFx; } }

    public RepaintableAnimation Door
    {
        get { return busPresenter.Skin.DoorAnimation; }
    }

    public BusPresenter Presenter
    {
        get { return busPresenter; }
    }

    public BillBehaviour Bill
    {
        get; 
        private set;
    }

    public override CarLayersEffects LayerEffects
    {
        get { return Presenter.Skin.LayerEffects; }
    }

    protected override Transform WheelsTransform
    {
        get
        {
            var wheels = Presenter.Wheels;
            if (wheels == null)
            {
                Debug.LogWarning("Not found wheels transform in bus", this);
                return transform;
            }
            
            return Presenter.Wheels.transform;
        }
    }

    public override SpriteRenderer CarcassSprite
    {
        get
        {
            return Presenter.Skin.SkinFront;
        }
    }

    /// <summary>
    /// Does not call base.Awake; Init calls it after the presenter exists.
    /// </summary>
    protected override void Awake()
    {
        boxCollider = GetComponent<BoxCollider>();
        boxCollider.enabled = true;

        BusBehaviour = GetComponent<BusBehaviour>();
        BusBehaviour.BusInited += OnBusInited;
    }

    public void Init(BusPresenter presenter)
    {
        InitPresenter(presenter);
        base.Awake();
    }

    /// <summary>
    /// Tests an XZ rectangle built from the collider's local size and center plus this transform's
    /// world position, widened by 12 in x and 30 in z. For example, size.x 200, center.x 0 and
    /// position.x 100 give width 212 and an x range of -6 to 206. The comparisons are strict, so
    /// points on the edge count as outside.
    /// </summary>
    public bool IsInsideBus(float x, float z)
    {
        var width = (boxCollider.size.x + 12);
        var height = (boxCollider.size.z + 30);
        
        Rect result = new Rect(new Vector2(transform.position.x + boxCollider.center.x - width / 2,
                                           transform.position.z + boxCollider.center.z - height / 2),
                                new Vector2(width, height));

        return  result.xMin < x 
                && result.xMax > x 
                && result.yMin < z 
                && result.yMax > z;
    }

    /// <summary>
    /// Builds one fire-and-smoke entry per fire prefab and passes them to a CarDamageEffects
    /// component added here. The skin's front and back layers are given as the places the fires
    /// attach to.
    /// </summary>
    private void InitDamageEffects()
    {
        float visualLayerRight = -1.0f;
        float visualLayerLeft = 1.0f;
        
        CarDamageEffects.FireAndSmokeInitInfo[] effectsInfo = new CarDamageEffects.FireAndSmokeInitInfo[]
        {
            new CarDamageEffects.FireAndSmokeInitInfo(100, 
                                                      busDamageFirePrefab1, new Vector3(140.0f, -15.0f, visualLayerRight),
                                                      new Vector3(140.0f, -15.0f, visualLayerRight),
                                                      new Vector3(144.0f, -50.0f, visualLayerLeft)),
            new CarDamageEffects.FireAndSmokeInitInfo(30, 
                                                      busDamageFirePrefab2, new Vector3(140.0f, -19.0f, visualLayerRight),
                                                      new Vector3(140.0f, -40.0f, visualLayerRight),
                                                      new Vector3(120.0f, -30.0f, visualLayerLeft))
        };
        
        Transform visualFirePlaceFront = busPresenter.Skin.LayerFront.transform;
        Transform visualFirePlaceBack = busPresenter.Skin.LayerBack.transform;

        damageEffects = gameObject.AddComponent<CarDamageEffects>();
        damageEffects.InitFireAndSmoke(blackSmokePrefab, effectsInfo, visualFirePlaceFront, visualFirePlaceBack,
                                       1);
    }

    private void OnBusInited()
    {
        subscribedOnChangeHP = true;
        BusBehaviour.HealthPoints.Changed += OnBusHPChanged;
    }

    /// <summary>
    /// Kills the slow sequence before the base teardown. Removes the init subscription, and the
    /// health subscription only if OnBusInited made it.
    /// </summary>
    protected override void OnDestroy()
    {
        TweenUtils.KillAndNull(ref slowSequence);
        
        if (BusBehaviour != null)
        {
            BusBehaviour.BusInited -= OnBusInited;
            
            if (subscribedOnChangeHP)
            {
                BusBehaviour.HealthPoints.Changed -= OnBusHPChanged;
                subscribedOnChangeHP = false;
            }
        }
        
        base.OnDestroy();
    }

    /// <summary>
    /// The finish handler is attached before switching to Slows and removes itself on its first
    /// call, so the spawner activates once when slowing ends.
    /// </summary>
    public void ShowWithBill(WaterManager waterManager)
    {
        CreateBill(waterManager);
        CarSlowsFinished += OnCarSlowsFinished;
        CarState = State.Slows;
    }

    /// <summary>
    /// Skips the slow-down and starts spawning at once.
    /// </summary>
    public void ShowWithoutBill()
    {
        Spawner.Activate();
    }

    private void OnCarSlowsFinished()
    {
        CarSlowsFinished -= OnCarSlowsFinished;
        Spawner.Activate();
    }

    /// <summary>
    /// The presenter is instantiated only once. Later calls respawn the skin with the current
    /// paint, squeeze it and set up the damage effects again.
    /// </summary>
    private void InitPresenter(BusPresenter presenter)
    {
        if (busPresenter == null)
        {
            busPresenter = Instantiate(presenter);
            busPresenter.transform.SetParent(busPresenterHolder, false);
            busPresenter.ShadowZ = ShadowZ;
        }
        
        busPresenter.SpawnBus(PaintManager.Instance.Current);
        busPresenter.SqueezeBus();

        InitDamageEffects();
    }

    /// <summary>
    /// Triggered by the bus's own health change, but the effects are updated from the human base's
    /// health points.
    /// </summary>
    private void OnBusHPChanged()
    {
        damageEffects.UpdateEffects(GameController.Instance.HumanBase.HealthPoints);
    }

    /// <summary>
    /// If Bill's animator can't be loaded, the method returns before parenting, and Bill stays
    /// unset.
    /// </summary>
    private void CreateBill(WaterManager waterManager)
    {
        var bill = Instantiate(billPrefab);
        if (!bill.Init(CreatureTemplate.CreatureType.h_bill, Colors.DefaultUnitColor))
        {
            return;
        }

        bill.transform.SetParent(busPresenterHolder, false);
        bill.transform.localPosition = localBillPos;
        bill.gameObject.layer = Layers.LayerLeftTeamVictim;
        
        var behaviour = bill.gameObject.AddComponent<BillBehaviour>();
        behaviour.InitBill(UnitTeam.Left, CreatureTemplate.CreatureType.h_bill, bill, this, waterManager);
        this.Bill = behaviour;
    }

    protected override void UpdateWheelsAnimation()
    {
        var wheels = Presenter.Wheels;
        if (wheels == null)
        {
            Debug.LogError("Trying to update wheels animation, but wheels not found", this);
            return;
        }
        
        // The wheel animation state enum is passed to the presenter as an int speed.
        wheels.SetAnimationSpeed((int) GetWheelsAnimationState());    
    }

    /// <summary>
    /// The carcass rolls in every state except Waiting.
    /// </summary>
    protected override void UpdateCarcass()
    {
        if (CarState == State.Waiting)
        {
            Presenter.Skin.LayerEffects.StopRolling();
        }
        else
        {
            Presenter.Skin.LayerEffects.StartRolling();
        }
    }

    public override void ShakeCarcassOnHit()
    {
        Presenter.Skin.LayerEffects.StartRollingTouch();
    }

    /// <summary>
    /// Lowers the carcass by 2 and plays the bus sound for the current state. It then eases x to
    /// -382 minus the front sprite's width minus 100; a 300-wide sprite gives -782. When the tween
    /// completes, MoveBackCompleted starts.
    /// </summary>
    protected override void MoveBack()
    {
        base.MoveBack();
        CarcassLocalPositionY -= 2.0f;

        SoundManager.Instance.TryPlayOn<SoundsBattle>(m =>
        {
            m.PlayBusSound(CarAudioSource, CarState);
        });
        
        int additionalPixelX = -382 - (int)CarcassSprite.sprite.bounds.size.x - 100;
        transform.DOLocalMoveX(additionalPixelX, 2.0f)
            .SetEase(Ease.InCirc)
            .OnComplete(() =>
            {
                StartCoroutine(MoveBackCompleted());
            });
    }

    /// <summary>
    /// After 0.85 s, adds two smoke instances at the wheel positions, parented to the bus, and
    /// starts smoke on every presenter smoke part. Each switch to Moving starts this coroutine
    /// again.
    /// </summary>
    private IEnumerator CoMoveSmoke()
    {
        yield return new WaitForSeconds(0.85f);
        
        FxBlackSmoke smokeBackWheel = Instantiate(blackSmokePrefab, transform, false);
        smokeBackWheel.transform.localPosition = new Vector3(-85.0f, -35.0f, 6.9f);
        smokeBackWheel.Setup(FxBlackSmoke.SmokeSettings.BusPartSmoke);
        
        FxBlackSmoke smokeFrontWheel = Instantiate(blackSmokePrefab, transform, false);
        smokeFrontWheel.transform.localPosition = new Vector3(-65.0f, -55.0f, 6.9f);
        smokeFrontWheel.Setup(FxBlackSmoke.SmokeSettings.BusPartSmoke);
        
        foreach (var part in Presenter.SmokeByParts)
        {
            part.StartSmoke(FxBlackSmoke.SmokeSettings.BusPartSmoke);
        }
    }

    /// <summary>
    /// The collider is enabled only while the bus is Moving.
    /// </summary>
    protected override void CarStateChanged()
    {
        base.CarStateChanged();
        if (CarState == State.Moving)
        {
            StartCoroutine(CoMoveSmoke());
            boxCollider.enabled = true;
        }
        else
        {
            boxCollider.enabled = false;
        }
    }

    /// <summary>
    /// Stores the current x as the stop point, jumps 60 units back, and tweens back to it over 1 s
    /// with OutCubic, alongside the carcass offset. It then waits 1 + 0.1 = 1.1 s, raises
    /// CarSlowsFinished and switches to Waiting.
    /// </summary>
    protected override IEnumerator CoSlow()
    {
        SoundManager.Instance.TryPlayOn<SoundsBattle>(m =>
        {
            m.PlayBusSound(CarAudioSource, CarState);
        });
        
        float stopBusPositionX = transform.localPosition.x;

        var posStartSlow = transform.localPosition;
        posStartSlow.x -= 60.0f;
        transform.localPosition = posStartSlow;
        
        // Kills any earlier slow tween so two sequences never move the bus at once.
        TweenUtils.KillAndNull(ref slowSequence);

        slowSequence = DOTween.Sequence();

        var options = new CorpseOffsetOptions();
        options.TimeStartSlow = 0.5f;
        options.TimeEndSlow = 1.0f;
        options.OffsetCarcassX = 2.0f;
        options.OffsetCarcassY = -2.0f;
        options.DurationCarcassUp = 0.1f;

        InsertCorpseOffsetToSequence(slowSequence, options);

        slowSequence.Insert(0.0f, transform.DOLocalMoveX(stopBusPositionX, 1.0f).SetEase(Ease.OutCubic));
        // Clears the field when the sequence is killed, so KillAndNull in OnDestroy or a later
        // slow finds nothing stale.
        slowSequence.OnKill(() =>
        {
            slowSequence = null;
        });
        
        yield return new WaitForSeconds(1.0f + options.DurationCarcassUp);
        
        RaiseCarSlowsFinished();
        CarState = State.Waiting;
    }
}
