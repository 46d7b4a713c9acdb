/// <summary>
/// Converts one deck token into a card: an integer becomes a delay of that many seconds, anything
/// else must parse as a creature type, and a token that is neither is logged and returns null.
/// Creature cards carry -1 as their delay, and delay cards carry CreatureType None.
/// </summary>
public class DeckItem
{
    public enum ItemType
    {
        Creature,
        Delay
    }

    public ItemType Type { get; private set; }
    public CreatureTemplate.CreatureType CreatureType { get; private set; }
    public int DelaySec { get; private set; }

    public static DeckItem FromString(string s)
    {
        int delay;
        // Numbers are tried first, so a token that parses as an integer is never read as a
        // creature name.
        if (int.TryParse(s, out delay))
        {
            var item = new DeckItem()
            {
                Type = ItemType.Delay,
                CreatureType = CreatureTemplate.CreatureType.None,
                DelaySec = delay,
            };
            return item;
        }

        CreatureTemplate.CreatureType type;
        if (!CreatureTemplate.ParseUnit(s, out type, true))
        {
            UnityEngine.Debug.Log(string.Format("Can not parse {0} as creature", s));
            // Returning null instead of throwing leaves the decision to the caller;
            // ParseDeckFromString throws on it.
            return null;
        }
        else
        {
            var item = new DeckItem()
            {
                Type = ItemType.Creature,
                CreatureType = type,
                DelaySec = -1
            };
            return item;
        }
    }
}
