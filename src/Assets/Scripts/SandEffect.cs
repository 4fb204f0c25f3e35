/*
 * When the mission has no sandstorm, the constructor only records IsEnabled as false, and Dispose
 * then does nothing. Otherwise it instantiates the sand particles under the given transform, has
 * SandEffectManager build the effect from the mission and that sand, and starts the storm sound.
 * Dispose destroys the particles and the manager component and unloads the storm sound bundle.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

// The sandstorm of a mission: its sand and waves (SandEffectManager) and its sound; the wind blows to the left.
public class SandEffect : IDisposable
{
    private const float WindSpeedX = -40f;

    private readonly Transform sandEffectTransform;
    private SandParticles particles;

    public SandEffect(Transform sandEffectTransform, Shader gradientShader, bool isSandstorm, SandParticles sandParticlesPrefab, int maxHeight)
    {
        this.sandEffectTransform = sandEffectTransform;
        IsEnabled = isSandstorm;
        if (!isSandstorm)
        {
            return;
        }

        particles = Object.Instantiate(sandParticlesPrefab, sandEffectTransform, false);
        SandEffectManager.Create(sandEffectTransform, gradientShader, GameController.Settings.Mission, particles.Sand, maxHeight);
        SoundManager.Instance.TryPlayOn<SoundsSandstorm>(m => m.PlayStorm());
    }

    public static bool Active
    {
        get
        {
            // Each link of the chain is null-checked, so this reads false whenever the game
            // controller, its weather or its sand effect is missing.
            return GameController.Instance != null && GameController.Instance.Weather != null
                && GameController.Instance.Weather.SandEffect != null && GameController.Instance.Weather.SandEffect.IsEnabled;
        }
    }

    public bool IsEnabled { get; private set; }

    public static void MoveSmoke(ParticleSystem smoke)
    {
        // The module is a struct, but its setters write to the particle system, so changing the
        // local copy moves the smoke.
        var velocity = smoke.velocityOverLifetime;
        velocity.enabled = true;
        velocity.x = WindSpeedX;
    }

    #region IDisposable

    public void Dispose()
    {
        if (!IsEnabled)
        {
            return;
        }

        if (particles != null)
        {
            Object.Destroy(particles.gameObject);
        }

        if (sandEffectTransform != null)
        {
            Object.Destroy(sandEffectTransform.GetComponent<SandEffectManager>());
        }

        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.UnLoad(SoundManager.SoundBundle.SoundsSandstorm);
        }
    }

    #endregion
}
