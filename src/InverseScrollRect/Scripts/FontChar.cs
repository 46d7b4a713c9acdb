// One glyph of a BMFont: where it is on the font texture (X, Y, Width, Height) and how it is placed
// on the line (offsets from the pen position, then how far the pen moves on).
public class FontChar
{
    public int ID { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public int XOffset { get; set; }
    public int YOffset { get; set; }
    public int XAdvance { get; set; }
}
