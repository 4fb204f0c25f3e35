/*
 * Builds the sand and rain effects for a mission from serialized scene references, enabling each
 * only when the mission's weather type matches, and disposes both when the component is destroyed.
 */
using UnityEngine;
using PRILEVIO.WeeklyEvent.Battle;

public class WeatherManager : MonoBehaviour
{
    [SerializeField] private Transform sandEffectTransform;
    [SerializeField] private Transform rainEffectTransform;

    [SerializeField]
    private SandParticles sandParticlesPrefab;
    [SerializeField]
    private Shader gradientShader;

    public SandEffect SandEffect { get; private set; }
    public RainEffect RainEffect { get; private set; }

    public void Init(MissionInfo mission)
    {
        // Both properties stay null until Init runs; the sand effect also receives the
        // background's maximum height.
        SandEffect = new SandEffect(sandEffectTransform, gradientShader, mission.WeatherType == MissionInfo.WeatherTypes.Sandstorm, sandParticlesPrefab, GameController.Instance.BackgroundManager.MaxHeight);
        RainEffect = new RainEffect().Init(mission.WeatherType == MissionInfo.WeatherTypes.Rain, rainEffectTransform, mission.Weather);
    }

    private void OnDestroy()
    {
        // The null checks cover destruction before Init was called.
        if (SandEffect != null)
        {
            SandEffect.Dispose();
            SandEffect = null;
        }

        if (RainEffect != null)
        {
            RainEffect.Dispose();
            RainEffect = null;
        }
    }
}
