/// <summary>
/// Kind of damage a unit takes; resists (DamageResist) and reactions (push, poison, fire, sparks) depend on it.
/// </summary>
public enum DamageType
{
  /// <summary>
  /// Values follow declaration order from 0, so inserting a kind renumbers the kinds after it.
  /// </summary>
  Common,
  Melee,
  Range,
  Explosion,
  Fire,
  Poison,
  // Damage dealt to the boss while it can't be killed: shown, pushed, never lethal.
  ImmortalBoss,
}
