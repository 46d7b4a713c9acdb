/// <summary>
/// Keys of the extra values an attack carries in AttackOptions.
/// </summary>
public enum AttackOption
{
    // bool: the hit is critical
    Critical,
    // bool: the damage goes past the shield to the health points
    DamagePastShield,
    // CreatureTemplate.CreatureType: unit (or item) that dealt the damage
    DealerUnitId,
    // bool: the target shouldn't spawn blood/sparks for this hit
    DenySpawnDamageEffect,
    // bool: the target should play its hit sound
    PlaySound,
    // Transform: where the hit came from (bullet), for sparks
    TransformPosition,
}
