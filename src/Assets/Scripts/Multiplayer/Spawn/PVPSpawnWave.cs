/*
 * Describes a PvP spawn wave as a list of unit types, built by parsing a space-separated string
 * and priced by summing each unit's water cost.
 */
using System.Collections.Generic;

public class PVPSpawnWave
{
	private List<CreatureTemplate.CreatureType> units;

	public PVPSpawnWave(List<CreatureTemplate.CreatureType> units)
	{
		this.units = units;
	}

	public int Count { get { return units.Count; } }
	public IEnumerable<CreatureTemplate.CreatureType> Units { get { return units; } }

	public int Cost
	{
		get
		{
			// Recomputed on every read from the current UnitsManager costs.
			var unitsManager = UnitsManager.Instance;
			var result = 0;
			foreach (var unit in Units)
			{
				var cost = unitsManager.GetUnitCost(unit);
                var water = cost.Water;
				result += water;
			}

			return result;
		}
	}

    public static PVPSpawnWave FromString(string s)
    {
        // Repeated spaces produce no empty tokens; an empty string gives a wave with no units and
        // zero cost.
        var parts = s.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

        var units = new List<CreatureTemplate.CreatureType>();
        foreach (var part in parts)
        {
            CreatureTemplate.CreatureType type;
            // Tokens that fail to parse or are not human persons are dropped without error.
            if (!CreatureTemplate.ParseUnit(part, out type, true))
            {
                continue;
            }
            
            if (!UnitsManager.IsHumanPerson(type))
			{
				continue;
			}
            
            units.Add(type);
        }

        var wave = new PVPSpawnWave(units);
        return wave;
	}
}
