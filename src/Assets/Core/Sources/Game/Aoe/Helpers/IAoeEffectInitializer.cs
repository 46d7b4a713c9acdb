/// <summary>
/// An Aoe subscriber that also receives the effect options to initialize from.
/// </summary>
public interface IAoeEffectInitializer : IAoeEffectSubscriber
{
    void AoeEffectInit(AoeOptions<Aoe.EffectOption> options);
}
