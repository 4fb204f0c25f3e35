/*
 * Plays a particle system with its emission rate set to a reason's peak, then tweens that rate
 * down to zero and stops the system when the tween ends. One controller holds one tween, so a new
 * emit or a stop replaces the running one.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

// Drives a particle system's emission: a burst at the reason's rate that dies down to nothing, then the system stops.
public class FxEmitRateController
{
    public enum EmitReason
    {
        UnitHeal
    }

    private struct EmitSettings
    {
        public float MaxRate;
        public float Duration;
    }

    private static readonly Dictionary<EmitReason, EmitSettings> Settings = new Dictionary<EmitReason, EmitSettings>
    {
        { EmitReason.UnitHeal, new EmitSettings { MaxRate = 30f, Duration = 1f } }
    };

    private Tweener tween;

    public void EmitFromMaxToMin(ParticleSystem particles, EmitReason reason)
    {
        TweenUtils.KillAndNull(ref tween);
        // A reason missing from Settings throws KeyNotFoundException here.
        EmitSettings settings = Settings[reason];

        SetRate(particles, settings.MaxRate);
        particles.Play();
        // For UnitHeal the rate goes from 30 to 0 over 1 second, and then the system stops.
        tween = DOTween.To(() => settings.MaxRate, r => SetRate(particles, r), 0f, settings.Duration)
            .OnComplete(() => StopMinToMaxEmit(particles));
    }

    public void StopMinToMaxEmit(ParticleSystem particles)
    {
        TweenUtils.KillAndNull(ref tween);
        if (particles != null)
        {
            particles.Stop();
        }
    }

    private static void SetRate(ParticleSystem particles, float rate)
    {
        var emission = particles.emission;
        emission.rateOverTimeMultiplier = rate;
    }
}
