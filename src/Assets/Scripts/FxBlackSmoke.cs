/*
 * Setup sets the emission rate and starts emitting; Kill stops emission and destroys the object
 * two seconds later, and DelayedKill does the same after a wait.
 */
using System.Collections;
using UnityEngine;

// Black smoke over a burning unit or a damaged car: plays until it is stopped or killed.
public class FxBlackSmoke : MonoBehaviour
{
    public enum SmokeSettings
    {
        None,
        BusPartSmoke
    }

    private const float BusPartSmokeRateMultiplier = 2f;
    private const float DyingTime = 2f;

    [SerializeField]
    private ParticleSystem smoke;

    private float baseRate;

    public bool IsPlaying
    {
        // Reports emission, so it turns false on Stop while particles still fade.
        get { return smoke.isEmitting; }
        set
        {
            if (value)
            {
                smoke.Play();
            }
            else
            {
                smoke.Stop();
            }
        }
    }

    private void Awake()
    {
        // The base rate is captured once so Setup never compounds: base 10 gives 20 for a bus part
        // and 10 again on a later None.
        baseRate = smoke.emission.rateOverTimeMultiplier;
    }

    public void Setup(SmokeSettings settings)
    {
        var emission = smoke.emission;
        emission.rateOverTimeMultiplier = settings == SmokeSettings.BusPartSmoke ? baseRate * BusPartSmokeRateMultiplier : baseRate;
        IsPlaying = true;
    }

    public void Kill()
    {
        IsPlaying = false;
        Destroy(gameObject, DyingTime);
    }

    public void DelayedKill(float delay)
    {
        StartCoroutine(CoDelayedKill(delay));
    }

    private IEnumerator CoDelayedKill(float delay)
    {
        yield return new WaitForSeconds(delay);
        Kill();
    }
}
