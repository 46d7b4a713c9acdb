/// <summary>
/// Lets an object attach to a given Aoe object.
/// </summary>
public interface IAoeEffectSubscriber
{
    void AoeSubscribe(AoeObject aoe);
}
