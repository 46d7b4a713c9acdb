/// <summary>
/// Gives the integer poison damage that an implementer supplies.
/// </summary>
public interface IPoisonExplosionApplyer
{
    int PoisonDamage { get; }
}
