/*
 * A drag-operated lever whose position runs from 0 at the bottom to 1 at the top. Each frame
 * Update measures vertical pointer movement, then does nothing while snapped, slides down on its
 * own, follows the drag, or springs back up, in that priority. Dragging below 0.15 hands over to
 * the automatic slide, which snaps at 0 and raises LeverSnappedManual; UnSnapLever releases it.
 * Init must supply playerControllAvailable before the first drag, since every drag frame calls it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RouletteLever : MonoBehaviour
{
    public event Action LeverStateChanged = delegate { };
    public event Action LeverSnappedManual = delegate { };
    public event Action DisabledPositionReached = delegate { };
    
    /// <summary>
    /// Ball's anchored Y at positions 0 and 1, a 155-unit span that also converts drag movement
    /// into position.
    /// </summary>
    private const float BallMaxAnchoredY = 57f;
    private const float BallMinAnchoredY = -98f;
    private const float AutoMovePosition = 0.15f;
    private const float AutoMoveSpeed = 8f;
    /// <summary>
    /// While player control is unavailable, a drag cannot take the lever below this position.
    /// </summary>
    private const float DisabledStopPosition = 0.92f;

    public bool Snapped { get; private set; }

    [SerializeField] private Image leverBall;
    [SerializeField] private Image leverBallShadow;
    [SerializeField] private Image leverRod;

    [SerializeField] private PointerEvents leverPointerEvents;

    private float leverRelativePosition;

    private Vector2 mousePosition;
    private float mouseDeltaPx;

    private bool pointerDown;
    private bool autoMoveDownMode;

    private Func<bool> playerControllAvailable;
    private bool wasDisabledPositionReached;
    private int previousZone;

    private void Awake()
    {
        leverPointerEvents.PointerDown.AddListener(OnLeverPointerDown);
        leverPointerEvents.PointerUp.AddListener(OnLeverPointerUp);

        // Starts at the top with sound suppressed, which also leaves previousZone at 0.
        SetLeverRelativePos(1f, true);
    }

    public void Init(Func<bool> playerControllAvailable)
    {
        this.playerControllAvailable = playerControllAvailable;
    }

    private void Update()
    {
        // Measured every frame, dragging or not, so the first drag frame uses last frame's pointer
        // instead of a stale one.
        mouseDeltaPx = (Input.mousePosition.y - mousePosition.y) / ScreenUtils.GetZoomForHUD();
        mousePosition = Input.mousePosition;

        if (!Game.IsProduction && Application.platform == RuntimePlatform.WindowsEditor && Input.GetKey(KeyCode.R))
        {
            UnSnapLever();
        }

        if (Snapped)
        {
            return;
        }

        if (autoMoveDownMode)
        {
            AutoMoveDown();
            return;
        }

        if (pointerDown)
        {
            MoveLeverByPlayer();
            return;
        }

        AutoMoveLeverUp();
    }

    private void AutoMoveDown()
    {
        // At 8 units per second the slide from 0.15 reaches 0 in under 0.02 s; SnapLever, which
        // raises LeverStateChanged, then runs before LeverSnappedManual and the start sound.
        var delta = AutoMoveSpeed * Time.deltaTime;
        var position = leverRelativePosition - delta;
        if (position <= 0f)
        {
            SnapLever();

            LeverSnappedManual();

            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.TryPlayOn<SoundsRoulette>(m => { m.PlayRouletteStart(); });
            }

            return;
        }

        SetLeverRelativePos(position);
    }

    /// <summary>
    /// Example: at position 0.4 the factor is Lerp(1, 0.5, 0.6) = 0.7, so a 10-unit drag moves the
    /// ball 7.
    /// </summary>
    private float ApplyLeverResistance(float mouseDelta)
    {
        // On the top part of lever, mouse movement delta value is close to default. When the lever goes down, mouse movement delta becomes smaller till it hit the resistance
        var res = Mathf.Lerp(1f, 0.5f, 1f - leverRelativePosition);
        return mouseDelta * res;
    }

    /// <summary>
    /// Moves from the ball's anchored Y, not from leverRelativePosition. Example: with the ball at
    /// -20.5 (position 0.5) a 10-unit drag becomes 7.5, giving -13 and InverseLerp (-13+98)/155 ≈
    /// 0.548; InverseLerp clamps to 0..1.
    /// </summary>
    private void MoveLeverByPlayer()
    {
        var mousedeltaWithWesistance = ApplyLeverResistance(mouseDeltaPx);

        var originalBallPosY = leverBall.rectTransform.anchoredPosition.y;
        var movedBallPosY = originalBallPosY + mousedeltaWithWesistance;

        var clampedPositionY = Mathf.InverseLerp(BallMinAnchoredY, BallMaxAnchoredY, movedBallPosY);

        // DisabledPositionReached fires once per press, since OnLeverPointerDown resets the flag,
        // and the lever is held at 0.92; because of the else, this case never starts the automatic
        // slide.
        if (!playerControllAvailable() && DisabledStopPosition > clampedPositionY)
        {
            if (wasDisabledPositionReached == false)
            {
                DisabledPositionReached();
                wasDisabledPositionReached = true;
            }

            clampedPositionY = DisabledStopPosition;
        }
        else if (clampedPositionY <= AutoMovePosition)
        {
            autoMoveDownMode = true;
        }

        SetLeverRelativePos(clampedPositionY);
    }

    /// <summary>
    /// Does nothing if already snapped; Snapped stops all Update movement until UnSnapLever.
    /// </summary>
    public void SnapLever()
    {
        if (Snapped)
        {
            return;
        }

        Snapped = true;
        SetLeverRelativePos(0f);
        LeverStateChanged();
    }

    /// <summary>
    /// Clears the slide mode so the next Update springs the lever up, or follows the pointer if
    /// still pressed; the position stays as is until then.
    /// </summary>
    public void UnSnapLever()
    {
        if (Snapped == false)
        {
            return;
        }

        Snapped = false;
        autoMoveDownMode = false;
        LeverStateChanged();
    }
    
    private void AutoMoveLeverUp()
    {
        // 4 units per second, so a full return from 0 takes 0.25 s; the equality check skips
        // rendering and click checks once at 1.
        var delta = 4f * Time.deltaTime;
        var position = leverRelativePosition + delta;
        if (position > 1f)
        {
            position = 1f;
        }

        if (position != leverRelativePosition)
        {
            SetLeverRelativePos(position);
        }
    }

    private void OnLeverPointerUp(PointerEventData args)
    {
        CancelPlayerControl();
    }
    private void OnLeverPointerDown(PointerEventData args)
    {
        pointerDown = true;
        wasDisabledPositionReached = false;
    }
    
    private void CancelPlayerControl()
    {
        pointerDown = false;
    }

    /// <summary>
    /// Plays a click when the position enters another 0.2-wide zone; the 0.01 offset moves the
    /// boundaries to 0.19, 0.39 and so on. Example: 0.5 gives floor(0.51/0.2) = 2 and 0.3 gives 1,
    /// so that move clicks. denySound skips both the sound and the zone update.
    /// </summary>
    public void SetLeverRelativePos(float r, bool denySound = false)
    {
        if (denySound == false)
        {
            const float checkOffset = 0.01f;
            const float zoneStep = 0.2f;

            var zone = Mathf.FloorToInt((r + checkOffset) / zoneStep);

            if (zone != previousZone)
            {
                if (SoundManager.Instance != null)
                {
                    SoundManager.Instance.TryPlayOn<SoundsRoulette>(m => { m.PlayRouletteLeverClick(); });
                }

                previousZone = zone;
            }
        }
        
        leverRelativePosition = r;
        RenderLever();
    }

    private void RenderLever()
    {
        // The rod's Y scale goes from -1 at the bottom through 0 at the middle to 1 at the top,
        // flipping it; the shadow follows the ball 12 units lower.
        var stickScaleY = Mathf.Lerp(-1, 1, leverRelativePosition);
        leverRod.transform.localScale = new Vector3(1f, stickScaleY, 1f);

        var ballY = Mathf.Lerp(BallMinAnchoredY, BallMaxAnchoredY, leverRelativePosition);
        leverBall.transform.SetLocalY(ballY);
        leverBallShadow.transform.SetLocalY(ballY - 12f);
    }
}
