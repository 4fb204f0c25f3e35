/*
 * Animates the bus driver. When the bus finishes slowing, the door opens and the driver steps out,
 * walks a set distance and spits, may show a balloon for the current DriverState, then raises
 * DriverActionsCompleted. It then waits until Fallback, or the enemy base being destroyed, sets
 * needReturnToBus, walks back the distance it covered, waits for the door and deactivates its
 * GameObject. Every waiting loop in CoDriverActions also checks needReturnToBus, so Fallback cuts
 * those stages short. InitDistToMove and ChangeState must be called before CoDriverActions reads
 * distToMove and state.
 */
using UnityEngine;

using System.Collections;

public class DriverMoveFromBus : MonoBehaviour
{
    private const float IdleTime = 0.4f;
    /// <summary>
    /// Speeds are in units per second, stepped by fixedDeltaTime. At 30 per second, the small
    /// 37-unit walk takes about 1.23 s.
    /// </summary>
    private const float DriverSpeed = 30;
    private const float DriverFallbackSpeed = 55;

    private const float SmallMoveDist = 37;
    private const float NormalMoveDist = 75;

    /// <summary>
    /// Starts with an empty handler so it can be raised without a null check.
    /// </summary>
    public event System.Action DriverActionsCompleted = () => { };

    [SerializeField]
    private BattleBus bus = null;

    [SerializeField]
    private HumanSpawner humanSpawner;

    [SerializeField]
    private FxBalloon fxBalloon = null;

    [SerializeField]
    private Animator driverAnimator = null;

    [SerializeField]
    private AudioSource doorAudioSource = null;

    private float distToMove;
    private DriverState state;
    /// <summary>
    /// One-way flag: once set it is never cleared, and it ends every wait and the spit loop.
    /// </summary>
    private bool needReturnToBus;

    /// <summary>
    /// Keeps DoSpit from starting more than one CoSpit.
    /// </summary>
    private bool isSpitStarted;

    private CommonBaseBehaviour enemyBase;

    private void Awake()
    {
        enemyBase = GameController.Instance.GetOtherTeam(humanSpawner.Team).Base;
    }

    private void Start()
    {
        bus.CarSlowsFinished += BusSlowsFinished;
        if (enemyBase != null)
        {
            enemyBase.BaseDestroyed += OnEnemyBaseDestroyed;
        }
    }

    private void OnDestroy()
    {
        bus.CarSlowsFinished -= BusSlowsFinished;
        if (enemyBase != null)
        {
            enemyBase.BaseDestroyed -= OnEnemyBaseDestroyed;
        }
    }

    public void InitDistToMove(bool isSmall)
    {
        distToMove = isSmall ? SmallMoveDist : NormalMoveDist;
    }

    public void ChangeState(DriverState newState)
    {
        state = newState;
    }

    public void Fallback()
    {
        needReturnToBus = true;
    }

    public void DoSpit()
    {
        if (isSpitStarted)
        {
            return;
        }
        isSpitStarted = true;

        StartCoroutine(CoSpit());
    }

    private void BusSlowsFinished()
    {
        SummonDriver();
    }

    /// <summary>
    /// The door handler removes itself on its first animation event, so the driver is activated and
    /// CoDriverActions starts once per summon.
    /// </summary>
    public void SummonDriver()
    {
        System.Action<RepaintableAnimation> onDoorOpened = null;
        onDoorOpened = a =>
        {
            bus.Door.OnAnimationEvent -= onDoorOpened;

            SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.PlayBusDoors(doorAudioSource, false));

            driverAnimator.gameObject.SetActive(true);
            StartCoroutine(CoDriverActions());
        };
        bus.Door.OnAnimationEvent += onDoorOpened;

        PlayDoorAnimator();
    }

    private void PlayDoorAnimator()
    {
        bus.Door.Restart();
        SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.PlayBusDoors(doorAudioSource, true));
    }

    /// <summary>
    /// True only when layer 0 is in the named state and has played through at least once
    /// (normalizedTime ≥ 1).
    /// </summary>
    private bool IsClipEnded(Animator animator, string clipName)
    {
        var stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        return stateInfo.normalizedTime >= 1f && stateInfo.IsName(clipName);
    }

    private IEnumerator CoDriverActions()
    {
        driverAnimator.Play("h_busdriver_idle", 0, 0f);

        float timeStart = Time.fixedTime;
        while (Time.fixedTime - timeStart < IdleTime && !needReturnToBus)
        {
            yield return WaitFor.FixedUpdate;
        }

        // The animator parameter is set only while the driver object is active in the hierarchy.
        if (driverAnimator.gameObject.activeInHierarchy)
        {
            driverAnimator.SetFloat("MovePPS", DriverSpeed);
        }
        driverAnimator.Play("h_busdriver_move", 0, 0f);
        float moved = 0;
        // moved is increased by the same step added to x, so the walk back covers what was
        // actually walked; the last step may overshoot by one frame's step (for example 0.6 at a
        // 0.02 s fixed step).
        while (moved < distToMove && !needReturnToBus)
        {
            driverAnimator.transform.SetLocalX(driverAnimator.transform.localPosition.x + DriverSpeed * Time.fixedDeltaTime);

            moved += DriverSpeed * Time.fixedDeltaTime;

            yield return WaitFor.FixedUpdate;
        }


        driverAnimator.Play("h_busdriver_spit", 0, 0f);
        while (!IsClipEnded(driverAnimator, "h_busdriver_spit") && !needReturnToBus)
        {
            yield return WaitFor.FixedUpdate;
        }

        driverAnimator.Play("h_busdriver_idle", 0, 0f);

        timeStart = Time.fixedTime;
        while (Time.fixedTime - timeStart < 0.2f && !needReturnToBus)
        {
            yield return WaitFor.FixedUpdate;
        }
        // Tutorial4 skips the first balloon and its 2.4 s wait.
        if (state != DriverState.Tutorial4 && !needReturnToBus)
        {
            DoFirstReplic();
            timeStart = Time.fixedTime;
            while (Time.fixedTime - timeStart < 2.4f && !needReturnToBus)
            {
                yield return WaitFor.FixedUpdate;
            }
        }

        // Raised even when Fallback cut the earlier stages short.
        DriverActionsCompleted();

        while (!needReturnToBus)
        {
            yield return WaitFor.FixedUpdate;
        }

        StartCoroutine(CoDriverFallbackActions(moved));
    }

    private IEnumerator CoSpit()
    {
        // Repeats forever: it waits a random 4 to 8 whole seconds (the integer Random.Range
        // excludes the max), spits, idles for 3 s, and exits as soon as needReturnToBus is set.
        while (true)
        {
            float end = Time.fixedTime + Random.Range(4, 9);
            while (Time.fixedTime < end && !needReturnToBus)
            {
                yield return WaitFor.FixedUpdate;
            }
            if (needReturnToBus)
            {
                yield break;
            }

            driverAnimator.Play("h_busdriver_spit", 0, 0f);
            while (!IsClipEnded(driverAnimator, "h_busdriver_spit"))
            {
                if (needReturnToBus)
                {
                    yield break;
                }
                yield return WaitFor.FixedUpdate;
            }
            if (needReturnToBus)
            {
                yield break;
            }
            driverAnimator.Play("h_busdriver_idle", 0, 0f);

            end = Time.fixedTime + 3;
            while (Time.fixedTime < end && !needReturnToBus)
            {
                yield return WaitFor.FixedUpdate;
            }
        }
    }

    public void DoFirstReplic()
    {
        // States other than these four show no balloon.
        if (state == DriverState.Tutorial1)
        {
            SpawnBalloon("balloon.tutorial_1.1");
        }
        else if (state == DriverState.Tutorial2)
        {
            SpawnBalloon("balloon.tutorial_2.1");
        }
        else if (state == DriverState.Tutorial3)
        {
            SpawnBalloon("balloon.tutorial_3.1");
        }
        else if (state == DriverState.FinalCutScene)
        {
            SpawnBalloon("balloon.cutScene_final");
        }
    }

    public void DoSecondReplic()
    {
        if (state == DriverState.Tutorial1)
        {
            SpawnBalloon("balloon.tutorial_1.3");
        }
        else if (state == DriverState.Tutorial2)
        {
            SpawnBalloon("balloon.tutorial_2.2");
        }
    }

    private void OnEnemyBaseDestroyed()
    {
        Fallback();
    }

    private IEnumerator CoDriverFallbackActions(float moveDistance)
    {
        // Flips the x scale so the driver faces back; unlike the forward walk, this walk moves in
        // world x.
        driverAnimator.transform.localScale = new Vector3(-driverAnimator.transform.localScale.x,
            driverAnimator.transform.localScale.y,
            driverAnimator.transform.localScale.z);
        driverAnimator.SetFloat("MovePPS", DriverFallbackSpeed);
        driverAnimator.Play("h_busdriver_move", 0, 0f);

        while (moveDistance > 0f)
        {
            float nX = driverAnimator.transform.position.x - DriverFallbackSpeed * Time.fixedDeltaTime;
            moveDistance -= DriverFallbackSpeed * Time.fixedDeltaTime;
            driverAnimator.transform.position = new Vector3(nX,
                driverAnimator.transform.position.y, driverAnimator.transform.position.z);

            yield return WaitFor.FixedUpdate;
        }

        bool done = false;
        System.Action<RepaintableAnimation> onDoorOpened = null;
        // Waits for a door animation event, restarting the door whenever its animation has ended
        // without one. It then hides the driver and finally deactivates this whole object.
        onDoorOpened = a =>
        {
            bus.Door.OnAnimationEvent -= onDoorOpened;

            SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.PlayBusDoors(doorAudioSource, false));

            driverAnimator.gameObject.SetActive(false);
            done = true;
        };
        bus.Door.OnAnimationEvent += onDoorOpened;

        driverAnimator.Play("h_busdriver_idle", 0, 0f);

        while (!done)
        {
            if (bus.Door.Ended)
            {
                PlayDoorAnimator();
            }
            yield return WaitFor.FixedUpdate;
        }
        gameObject.SetActive(false);
    }

    private void SpawnBalloon(string balloonTextId)
    {
        // Each call creates a new balloon parented to the driver, 60 units above it and slightly
        // nearer on z.
        var fxBlnSpawned = GameObject.Instantiate(fxBalloon);
        fxBlnSpawned.transform.SetParent(driverAnimator.transform, false);
        fxBlnSpawned.transform.localPosition = new Vector3(0, 60, -0.01f);
        fxBlnSpawned.Text = LocalizationManager.Instance.Get(balloonTextId);
    }
}
