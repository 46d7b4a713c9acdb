/// <summary>
/// Unit kinds and teams; UnitType.None is -1 but UnitTeam.None is 0.
/// </summary>
public enum UnitType
{
	None = -1,

	Human,
	Zombie,
	Base,
	Support
}

public enum UnitTeam
{
    None = 0,

    Left,
    Right,
    Neutral
}
