/*
 * Drives the roulette lamp animations. SwitchMode stops the current sequence and starts the new
 * one as a coroutine on the RouletteController: Initial loops wing sweeps, blinks, snakes and
 * clock rotations forever, Reward loops blink patterns, Rotate waits until 0.75 s before the spin
 * ends and then runs a fading snake over the segment lamps, and RewardInitial sets the lamps once.
 * Every SetRotation is forwarded to lightingRotation. Init, run by CreateLamps, must come before
 * SwitchMode.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class RouletteLightingController : IDisposable
{
    public RouletteController RouletteController { get; private set; }

    public const float SnakeRewardStepTime = 0.05f;

    /// <summary>
    /// Indices into the 24 rim lamps: 0, 11, 12 and 23 sit at 7.5, 172.5, 187.5 and 352.5 degrees,
    /// the lamps just above and below the horizontal axis on each side.
    /// </summary>
    private const int WingsBL = 12;
    private const int WingsTL = 11;
    private const int WingsTR = 0;
    private const int WingsBR = 23;

    /// <summary>
    /// Starts as None, so a first SwitchMode(None) returns early; switching to None from another
    /// mode stops the sequence and then throws.
    /// </summary>
    private Roulette.Lighting currentMode;
    private Coroutine sequence;
    private RouletteLightingRotation lightingRotation;
    private float rewardWinLighting;

    public void Init(RouletteController roulette)
    {
        lightingRotation = new RouletteLightingRotation().Init(this);
        this.RouletteController = roulette;
        this.RouletteController.RotationChanged += OnRotationChanged;
    }

    private IEnumerator CoInitial()
    {
        // Segment lamps are darkened once; the loop then repeats until Clear stops the coroutine.
        foreach (var lamp in RouletteController.SegmentsLamps) lamp.Lighting = 0f;
        while (true)
        {
            SetupLamps(Roulette.Brightness.Off);

            var lightingWings1 = new RouletteLightingWings().Init(this);
            var lightingWings2 = new RouletteLightingWings().Init(this);

            lightingWings1.Reset(WingsTL, WingsTR, Roulette.Direction.Clockwise, 1f);
            lightingWings2.Reset(WingsBL, WingsBR, Roulette.Direction.CounterClockwise, 1f);
            // Both wing runs step in the same frames, but only lightingWings1 decides when the
            // phase ends.
            while (lightingWings1.IsInProgress())
            {
                lightingWings1.OnFrameUpdate(Time.deltaTime);
                lightingWings2.OnFrameUpdate(Time.deltaTime);
                yield return null;
            }

            yield return new WaitForSeconds(SnakeRewardStepTime);

            lightingWings1.Reset(WingsTR, WingsTL, Roulette.Direction.CounterClockwise, 0f);
            lightingWings2.Reset(WingsBR, WingsBL, Roulette.Direction.Clockwise, 0f);
            while (lightingWings1.IsInProgress())
            {
                lightingWings1.OnFrameUpdate(Time.deltaTime);
                lightingWings2.OnFrameUpdate(Time.deltaTime);
                yield return null;
            }

            yield return new WaitForSeconds(SnakeRewardStepTime);

            // Yielding the IEnumerator runs BlinkFullHalfFull to completion, 1.5 s, before the
            // loop continues.
            yield return BlinkFullHalfFull();

            var lightingSnake = new RouletteLightingSnake().Init(RouletteController.Lamps);
            lightingSnake.Reset(0, RouletteLightingSnake.Mode.LightSnake, 0.03f, Roulette.Direction.CounterClockwise, 4);
            while (lightingSnake.IsInProgress())
            {
                lightingSnake.OnFrameUpdate(Time.deltaTime);
                yield return null;
            }

            lightingSnake.Reset(0, RouletteLightingSnake.Mode.DarkSnake, 0.03f, Roulette.Direction.CounterClockwise, 4);
            while (lightingSnake.IsInProgress())
            {
                lightingSnake.OnFrameUpdate(Time.deltaTime);
                yield return null;
            }

            yield return BlinkFullHalfFull();

            // Three dark and three lit entries over 24 lamps give four lit groups of three; each
            // rotation runs 30 ticks, 1.5 s.
            var lightingClock = new RouletteLightingClock().Init(RouletteController.Lamps, SnakeRewardStepTime, new float[] { 0, 0, 0, 1, 1, 1 });
            lightingClock.Rotate(RouletteLightingClock.Direction.Left);
            while (lightingClock.IsInProgress())
            {
                lightingClock.OnFrameUpdate(Time.deltaTime);
                yield return null;
            }

            yield return BlinkFullHalfFull();

            lightingClock.Rotate(RouletteLightingClock.Direction.Right);
            while (lightingClock.IsInProgress())
            {
                lightingClock.OnFrameUpdate(Time.deltaTime);
                yield return null;
            }

            yield return BlinkFullHalfFull();
        }
    }

    private IEnumerator BlinkFullHalfFull()
    {
        // Six 0.25 s steps, 1.5 s in all; LampsOnePerOne lights only the odd-index lamps.
        SetupLamps(Roulette.Brightness.Full);
        yield return new WaitForSeconds(0.25f);

        SetupLamps(Roulette.Brightness.Off);
        yield return new WaitForSeconds(0.25f);

        LampsOnePerOne();
        yield return new WaitForSeconds(0.25f);

        SetupLamps(Roulette.Brightness.Off);
        yield return new WaitForSeconds(0.25f);

        SetupLamps(Roulette.Brightness.Full);
        yield return new WaitForSeconds(0.25f);

        SetupLamps(Roulette.Brightness.Off);
        yield return new WaitForSeconds(0.25f);
    }

    private IEnumerator CoReward()
    {
        // Holds full brightness for 0.5 s, then repeats a 1 s cycle of full, off, alternate lamps,
        // off.
        SetupLamps(Roulette.Brightness.Full);
        yield return new WaitForSeconds(0.5f);

        while (true)
        {
            SetupLamps(Roulette.Brightness.Full);
            yield return new WaitForSeconds(0.25f);

            SetupLamps(Roulette.Brightness.Off);
            yield return new WaitForSeconds(0.25f);

            LampsOnePerOne();
            yield return new WaitForSeconds(0.25f);

            SetupLamps(Roulette.Brightness.Off);
            yield return new WaitForSeconds(0.25f);
        }
    }

    private void OnOwerflowCoRewardSnake(RouletteLightingSnake lighting)
    {
        // Only an Overflow of 1 starts a 0.1 s tween of rewardWinLighting to 1, which
        // CoRotateLighting copies to the winning lamp each frame.
        if (lighting.Overflow != 1)
        {
            return;
        }

        DOTween.To(() => rewardWinLighting, (float c) => rewardWinLighting = c, 1, 0.1f);
    }

    private IEnumerator CoRotateLighting()
    {
        lightingRotation.Reset();
        lightingRotation.Enabled = true;

        var rotationEasing = RouletteController.AssetScriptable.RouletteEasing;
        var snakeDuration = 0.75f;
        // The snake starts 0.75 s before the spin ends. Example: TimeStop 3 and TimeBack 0.5 give
        // a 2.75 s wait.
        var rotationDuration = rotationEasing.TimeStop + rotationEasing.TimeBack;

        yield return new WaitForSeconds(rotationDuration - snakeDuration);

        SoundManager.Instance.TryPlayOn<SoundsRoulette>(m => { m.PlayRouletteLight(); });

        SetupLamps(Roulette.Brightness.Off);
        // Same segment index PlaceCentralReward uses, so the light ends on the segment whose
        // reward goes to the center.
        var win = RouletteManager.Instance.NextRewardIDToSegmentIndex();

        var lightingSnakeSegments = new RouletteLightingSnake().Init(RouletteController.SegmentsLamps);
        lightingSnakeSegments.OverflowEvent += OnOwerflowCoRewardSnake;
        lightingSnakeSegments.Reset(win, RouletteLightingSnake.Mode.FadeSnake, SnakeRewardStepTime, Roulette.Direction.Clockwise, 1);
        var snakeInProgress = true;
        rewardWinLighting = 0.2f;

        while (snakeInProgress)
        {
            lightingSnakeSegments.OnFrameUpdate(Time.deltaTime);
            snakeInProgress = lightingSnakeSegments.IsInProgress();

            // Written after each snake step, so the winning lamp stays at 0.2 whatever the snake
            // sets, until the overflow tween raises it.
            RouletteController.SegmentsLamps[win].Lighting = rewardWinLighting;
            yield return null;
        }
    }

    /// <summary>
    /// Runs one rotation-lighting update for the current angle, then disables it so later rotation
    /// changes are not applied; only the winning segment lamp is lit.
    /// </summary>
    private void RewardInitial()
    {
        lightingRotation.Enabled = true;
        lightingRotation.OnRotationChanged();
        lightingRotation.Enabled = false;

        foreach (var lamp in RouletteController.SegmentsLamps)
        {
            lamp.Lighting = 0f;
        }

        var win = RouletteManager.Instance.NextRewardIDToSegmentIndex();
        RouletteController.SegmentsLamps[win].Lighting = 1f;
    }

    private void Clear()
    {
        lightingRotation.Enabled = false;

        if (sequence == null)
        {
            return;
        }

        // Stopped on the RouletteController because the coroutine was started there.
        RouletteController.StopCoroutine(sequence);
        sequence = null;
    }

    public void SwitchMode(Roulette.Lighting newMode)
    {
        // Repeating the current mode is ignored, so a running sequence is not restarted. Freeze
        // only stops the previous sequence and leaves the lamps as they are.
        if (currentMode == newMode)
        {
            return;
        }

        Clear();

        switch (newMode)
        {
            case Roulette.Lighting.Initial:
                sequence = RouletteController.StartCoroutine(CoInitial());
                break;
            case Roulette.Lighting.Reward:
                sequence = RouletteController.StartCoroutine(CoReward());
                break;
            case Roulette.Lighting.Rotate:
                sequence = RouletteController.StartCoroutine(CoRotateLighting());
                break;
            case Roulette.Lighting.RewardInitial:
                RewardInitial();
                break;
            case Roulette.Lighting.Freeze:
                break;
            default:
                throw new Exception("RouletteLightingController. Unexpected Lighting: " + newMode);
        }

        currentMode = newMode;
    }

    private void OnRotationChanged()
    {
        // Runs on every SetRotation in every mode; only the Rotate and RewardInitial paths set
        // lightingRotation.Enabled to true.
        lightingRotation.OnRotationChanged();
    }

    private void SetupLamps(Roulette.Brightness brightness)
    {
        // Only rim lamps; segment lamps are set separately.
        foreach (var lamp in RouletteController.Lamps)
        {
            lamp.Lighting = (float)brightness;
        }
    }
    
    private void LampsOnePerOne()
    {
        for (int i = 0; i < RouletteController.Lamps.Count; i++)
        {
            var lamp = RouletteController.Lamps[i];
            
            // Even indices dark, odd lit, so every second lamp is on.
            if (i % 2 == 0)
            {
                lamp.Lighting = 0;
            }
            else
            {
                lamp.Lighting = 1;
            }
        }
    }

    public void Dispose()
    {
        // Stops the running sequence and disables rotation lighting.
        Clear();
    }
}
