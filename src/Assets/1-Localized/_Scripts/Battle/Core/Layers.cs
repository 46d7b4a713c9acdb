/// <summary>
/// Physics layers of the battle (project's layer settings): units are victims of their team,
/// bullets are attackers of their team; attackers only touch the victims of the other teams.
/// </summary>
public static class Layers
{
    public const int LayerDefault = 0;

    public const int LayerLeftTeamVictim = 8;
    public const int LayerRightTeamVictim = 9;
    public const int LayerNeutralVictim = 10;

    public const int LayerLeftTeamAttacker = 11;
    public const int LayerRightTeamAttacker = 12;
    // friendly fire: touches every victim
    public const int LayerAllAttacker = 13;
}
