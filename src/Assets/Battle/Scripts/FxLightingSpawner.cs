/*
 * Plays a lightning strike at a point in timed stages. A coroutine hosted on GameController plays
 * the sound and spawns the lightning and dust effects. It waits about 0.1 s of fixed time, spawns
 * a damage explosion, and shakes the camera one fixed step later. The two public entry points
 * differ only in where the position, audio source and dealer come from.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class FxLightingSpawner
{
    private const float ShakeLightningDuration = 2.0f;
    private const float ExplosionPause = 0.1f;
    private const float EffectsPause = 0.1f;

    public void DoLightStikeByUnit(CommonUnitBehaviour dealerUnit)
    {
        GameController.Instance.StartCoroutine(CoSpawnEffects(dealerUnit, dealerUnit.XYZ, dealerUnit.BattleUnit.AudioSource));
    }

    public void DoLightStikeByXYZ(Vector3 strikeXYZ, AudioSource audioSource)
    {
        // With no unit, the explosion is initialised with a null dealer.
        GameController.Instance.StartCoroutine(CoSpawnEffects(null, strikeXYZ, audioSource));
    }

    /// <summary>
    /// This class is not a MonoBehaviour, so callers run the coroutine on GameController; the
    /// sequence ends if that object stops its coroutines.
    /// </summary>
    private IEnumerator CoSpawnEffects(CommonUnitBehaviour dealerUnit, Vector3 xyz, AudioSource audioSource)
    {
        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayLightning(audioSource));

        // The lightning sits 1 unit lower on z than the dust and the explosion, so it sits at a
        // different depth from them.
        Object.Instantiate(
            GameController.Instance.BattleEffects.FxLightning,
            xyz - new Vector3(0.0f, 0.0f, 1.0f),
            Quaternion.identity);

        Object.Instantiate(
            GameController.Instance.BattleEffects.FxDustExplosion,
            xyz,
            Quaternion.identity);

        // The wait counts fixed time and resumes only on fixed steps, so the delay stays in step
        // with physics rather than frame time.
        var endTime = Time.fixedTime + EffectsPause;

        while (Time.fixedTime < endTime)
        {
            yield return WaitFor.FixedUpdate;
        }

        var dmgExplosion = Object.Instantiate(
            GameController.Instance.Explosions.DamageExplosion,
            xyz,
            Quaternion.identity);
        dmgExplosion.InitLightingExplosion(dealerUnit, ExplosionPause);

        // The shake starts one fixed step after the explosion has been initialised.
        yield return WaitFor.FixedUpdate;

        GameController.Instance.CameraController.ShakeOnGroundHit(ShakeLightningDuration);
    }
}
