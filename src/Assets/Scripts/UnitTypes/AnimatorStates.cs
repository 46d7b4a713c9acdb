/// <summary>
/// Names of the states of the units' animators (BattleUnit.GetClip).
/// </summary>
public static class AnimatorStates
{
    public const string SPAWN = "Spawn";
    public const string IDLE = "Idle";
    public const string MOVE = "Move";
    public const string MELEE_LOOP_START = "MeleeLoopStart";
    public const string MELEE_LOOP = "MeleeLoop";
    public const string DEATH = "Death";
}
