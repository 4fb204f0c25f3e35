/// <summary>
/// Configures an area effect from its options; AoeTemplates calls it once per built effect.
/// </summary>
public interface IAoeEffectInitializer {
    void AoeEffectInit(AoeOptions<Aoe.EffectOption> options);
}
