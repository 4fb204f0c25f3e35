/*
 * Holds one FireAndSmoke slot per FireAndSmokeInitInfo given to InitFireAndSmoke, which must run
 * before UpdateEffects. UpdateEffects compares the health percent with each slot's threshold and
 * spawns or removes that slot's front fire, back fire and smoke, so several thresholds can be
 * active at once. The Smoke field doubles as the "shown" flag: Show sets all three objects and
 * Hide clears all three. Every spawned object gets the same vertical correction.
 */
using System.Collections.Generic;
using UnityEngine;

// Fire and smoke on a damaged car: each comes when the car's health falls below its percent and goes if the car is repaired.
public class CarDamageEffects : MonoBehaviour
{
    public class FireAndSmokeInitInfo
    {
        public FireAndSmokeInitInfo(int hpPercent, Animator firePrefab, Vector3 firePosition, Vector3 smokePosition, Vector3 backFirePosition)
        {
            HpPercent = hpPercent;
            FirePrefab = firePrefab;
            FirePosition = firePosition;
            SmokePosition = smokePosition;
            BackFirePosition = backFirePosition;
        }

        public int HpPercent { get; private set; }
        public Animator FirePrefab { get; private set; }
        public Vector3 FirePosition { get; private set; }
        public Vector3 SmokePosition { get; private set; }
        public Vector3 BackFirePosition { get; private set; }
    }

    private class FireAndSmoke
    {
        public FireAndSmokeInitInfo Info;
        public Animator Fire;
        public Animator BackFire;
        public FxBlackSmoke Smoke;
    }

    private readonly List<FireAndSmoke> effects = new List<FireAndSmoke>();
    private FxBlackSmoke smokePrefab;
    private Transform fxParent;
    private Transform carcassParent;
    private Vector3 positionCorrection;

    public void InitFireAndSmoke(FxBlackSmoke smokePrefab, FireAndSmokeInitInfo[] infos, Transform fxParent, Transform carcassParent, int fxCameraOffsetYCorrection)
    {
        this.smokePrefab = smokePrefab;
        this.fxParent = fxParent;
        this.carcassParent = carcassParent;
        // Only y is corrected; Spawn adds this to every local position.
        positionCorrection = new Vector3(0f, fxCameraOffsetYCorrection, 0f);

        foreach (var info in infos)
        {
            // Slots start empty; their visuals appear on the first UpdateEffects that finds health
            // below the threshold.
            effects.Add(new FireAndSmoke { Info = info });
        }
    }

    public void UpdateEffects(HealthPoints healthPoints)
    {
        foreach (var effect in effects)
        {
            // The test is strictly below: with HpPercent 50 the effect shows at 49 % but not at 50
            // %. Checking Smoke keeps repeated calls from spawning duplicates or hiding twice.
            bool needShow = healthPoints.CurrentInPercent < effect.Info.HpPercent;
            if (needShow && effect.Smoke == null)
            {
                Show(effect);
            }
            else if (!needShow && effect.Smoke != null)
            {
                Hide(effect);
            }
        }
    }

    private void Show(FireAndSmoke effect)
    {
        effect.Fire = Spawn(effect.Info.FirePrefab, fxParent, effect.Info.FirePosition);
        // The same fire prefab is spawned twice: once under the fx parent, and once under the
        // carcass parent at the back-fire position.
        effect.BackFire = Spawn(effect.Info.FirePrefab, carcassParent, effect.Info.BackFirePosition);
        effect.Smoke = Spawn(smokePrefab, fxParent, effect.Info.SmokePosition);
        effect.Smoke.Setup(FxBlackSmoke.SmokeSettings.None);
    }

    private void Hide(FireAndSmoke effect)
    {
        Destroy(effect.Fire.gameObject);
        Destroy(effect.BackFire.gameObject);
        // The fires are destroyed outright, while the smoke is ended through its own Kill.
        effect.Smoke.Kill();
        effect.Fire = null;
        effect.BackFire = null;
        effect.Smoke = null;
    }

    private T Spawn<T>(T prefab, Transform parent, Vector3 position) where T : Component
    {
        // With false, the instance is placed relative to the parent rather than kept at its world
        // position, and its local position is then overwritten.
        T instance = Instantiate(prefab, parent, false);
        instance.transform.localPosition = position + positionCorrection;
        return instance;
    }
}
