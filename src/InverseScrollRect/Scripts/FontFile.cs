using System.Collections.Generic;

// A BMFont description (the AngelCode bitmap font format): the common line metrics, the glyphs and the
// kerning between pairs of glyphs.
public class FontFile
{
    private readonly Dictionary<long, int> kerningByPair = new Dictionary<long, int>();

    public FontFile()
    {
        Common = new FontCommon();
        Chars = new List<FontChar>();
    }

    public FontCommon Common { get; set; }
    public List<FontChar> Chars { get; private set; }

    public void AddKerning(int first, int second, int amount)
    {
        kerningByPair[PairKey(first, second)] = amount;
    }

    // How much to move the second glyph when it follows the first (0 for most pairs).
    public int GetKerning(FontChar first, FontChar second)
    {
        int amount;
        return kerningByPair.TryGetValue(PairKey(first.ID, second.ID), out amount) ? amount : 0;
    }

    private static long PairKey(int first, int second)
    {
        return ((long)first << 32) | (uint)second;
    }
}

// The <common> line of a BMFont: the distance between lines.
public class FontCommon
{
    public int LineHeight { get; set; }
}
