/*
 * Lays text out with a bitmap font whose glyph metrics come from a TextAsset, turning a string
 * into textured UI quads. Init parses the asset's bytes with FontLoader and fills a char-to-glyph
 * map; OnEnable runs it when both assets are set, and OnDisable empties it. FillVerts turns the
 * text into a glyph list where null marks a line break, then GetRenderSize measures and wraps it
 * and records where each line starts. GetAlignmentOffset and GetXToAddToOffsetXForNewLine then
 * place each line, and AddQuad emits four vertices per visible glyph. The preferred-size methods
 * and FillVerts share the same two scratch lists.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Serialization;

public class BMFont : ScriptableObject
{
    private enum HorizontalTextAligment
    {
        Left,
        Center,
        Right
    }

    private enum VerticalTextAligment
    {
        Top,
        Middle,
        Bottom
    }

    [SerializeField, FormerlySerializedAs("_xml")]
    private TextAsset xml;
    [SerializeField, FormerlySerializedAs("_material")]
    private Material material;

    /// <summary>
    /// Parsed font description; null until Init succeeds and again after OnDisable.
    /// </summary>
    private FontFile fontFile;
    private readonly Dictionary<char, FontChar> characterMap = new Dictionary<char, FontChar>();
    /// <summary>
    /// Scratch lists shared by every layout call and cleared when each call ends, so layout calls
    /// must not overlap.
    /// </summary>
    private readonly List<FontChar> tempFontCharList = new List<FontChar>();
    private readonly List<int> tempNewLineIndexes = new List<int>();

    /// <summary>
    /// Loads the font on first access when the glyph map is empty, for example after OnDisable has
    /// cleared it.
    /// </summary>
    public FontFile FontFile
    {
        get
        {
            if (this.characterMap.Count == 0)
            {
                Init();
            }
            return this.fontFile;
        }
    }

    public TextAsset Xml
    {
        get { return this.xml; }
    }

    public Material Material
    {
        get { return this.material; }
    }

    /// <summary>
    /// Reduces a TextAnchor to its column. An anchor value that no case matches falls back to Left.
    /// </summary>
    private static HorizontalTextAligment GetHorizontalAlignment(TextAnchor ta)
    {
        switch (ta)
        {
            case TextAnchor.UpperCenter:
            case TextAnchor.MiddleCenter:
            case TextAnchor.LowerCenter:
                return HorizontalTextAligment.Center;
            case TextAnchor.UpperRight:
            case TextAnchor.MiddleRight:
            case TextAnchor.LowerRight:
                return HorizontalTextAligment.Right;
            case TextAnchor.UpperLeft:
            case TextAnchor.MiddleLeft:
            case TextAnchor.LowerLeft:
                return HorizontalTextAligment.Left;
        }

        return HorizontalTextAligment.Left;
    }

    /// <summary>
    /// Reduces a TextAnchor to its row. An anchor value that no case matches falls back to Top.
    /// </summary>
    private static VerticalTextAligment GetVerticalAlignment(TextAnchor ta)
    {
        switch (ta)
        {
            case TextAnchor.UpperLeft:
            case TextAnchor.UpperCenter:
            case TextAnchor.UpperRight:
                return VerticalTextAligment.Top;

            case TextAnchor.MiddleLeft:
            case TextAnchor.MiddleCenter:
            case TextAnchor.MiddleRight:
                return VerticalTextAligment.Middle;

            case TextAnchor.LowerLeft:
            case TextAnchor.LowerCenter:
            case TextAnchor.LowerRight:
                return VerticalTextAligment.Bottom;
        }
        return VerticalTextAligment.Top;
    }

    /// <summary>
    /// Parses only when both the XML and the material are assigned, because AddQuad needs the
    /// material's texture as well as the glyphs.
    /// </summary>
    private void OnEnable()
    {
        if (this.xml != null && this.material != null)
        {
            Init();
        }
    }

    public void Init(TextAsset xml, Material material)
    {
        this.xml = xml;
        this.material = material;
        Init();
    }

    /// <summary>
    /// Returns 0 for characters the font does not define.
    /// </summary>
    public int GetCharWidth(char ch)
    {
        return this.characterMap.ContainsKey(ch) ? this.characterMap[ch].Width : 0;
    }

    /// <summary>
    /// With no XML it logs a warning and leaves the previous state unchanged.
    /// </summary>
    private void Init()
    {
        if (this.xml == null)
        {
            Debug.LogWarning("BMFont Init, xml is null", this);
            return;
        }

        using (var stream = new MemoryStream(this.xml.bytes))
        {
            this.fontFile = FontLoader.Load(stream);
        }

        // Each glyph is keyed by its numeric ID cast to char. Dictionary.Add throws if two glyphs
        // share an ID.
        this.characterMap.Clear();

        foreach (var c in this.fontFile.Chars)
        {
            var id = (char)c.ID;
            this.characterMap.Add(id, c);
        }
    }

    private void OnDisable()
    {
        this.fontFile = null;
        this.characterMap.Clear();
    }

    /// <summary>
    /// Returns the block size in pixels. Width is the widest line, measured from the first glyph's
    /// visible left edge to the last glyph's visible right edge. In wrap mode it also rewrites the
    /// list: a space where a line breaks becomes null. When outNewLineIndexes is given, it receives
    /// the start index of every line after the first.
    /// </summary>
    private Vector2 GetRenderSize(List<FontChar> fontChars, List<int> outNewLineIndexes, int lineSpacing, bool isWrapMode,
        int extentsWidthForWrapMode, TextAnchor textAnchor)        
    {
        HorizontalTextAligment horizontalTextAlignment = GetHorizontalAlignment(textAnchor);
        // For centred text an odd wrap width loses one pixel, so the later halving works on even
        // widths.
        if (horizontalTextAlignment == HorizontalTextAligment.Center && extentsWidthForWrapMode % 2 == 1)
        {
            extentsWidthForWrapMode--;
        }

        int currentLineWidth = 0;
        int desiredWidth = 0; // longest line
        // Height starts at one line. Each break adds spacing plus another line: 3 lines with
        // LineHeight 20 and spacing 2 give 20 + 22 + 22 = 64.
        int desiredHeight = this.fontFile.Common.LineHeight;
        int startIndexOfLine = 0;

        for (int i = 0; i < fontChars.Count; i++)
        {
            FontChar fc = fontChars[i];
            bool newLine = false;

            if (fc == null) // '\n'
            {
                newLine = true;
            }
            else
            {
                int charWidthWithKerning = 0;
                int charWidth;

                // The previous glyph's visible extent is replaced by its advance. Example: the
                // first glyph has XOffset 1, Width 5 and XAdvance 7, so the width is 5; a second
                // glyph with XOffset 1 and Width 4 gives 5 - 6 + 7 + 5 = 11.
                if (i != startIndexOfLine)
                {
                    FontChar prevFc = fontChars[i - 1];
                    currentLineWidth -= (prevFc.XOffset + prevFc.Width);
                    currentLineWidth += prevFc.XAdvance;

                    charWidthWithKerning += this.fontFile.GetKerning(prevFc, fc);
                }

                if (i == startIndexOfLine) // first char in a line
                {
                    charWidth = fc.Width;
                }
                else
                {
                    charWidth = fc.XOffset + fc.Width;
                }

                charWidthWithKerning += charWidth;

                // A line breaks only after its first glyph, so a glyph wider than the limit still
                // gets a line of its own. A limit of 0 turns wrapping off.
                if (isWrapMode && i > startIndexOfLine && extentsWidthForWrapMode != 0 && currentLineWidth + charWidthWithKerning > extentsWidthForWrapMode)
                {
                    newLine = true;

                    bool thereWasSpace = false;
                    // Searches back from the overflowing glyph to the line's start for a space.
                    // The space becomes the break, and any glyphs after it move to the next line.
                    for (int prevCharIndex = i; prevCharIndex >= startIndexOfLine; --prevCharIndex)
                    {
                        var prevFc = fontChars[prevCharIndex];
                        if (prevFc.ID == ' ')
                        {
                            thereWasSpace = true;
                            i = prevCharIndex;
                            fontChars[prevCharIndex] = null; // replace ' ' to '\n'
                            break;
                        }
                    }

                    // With no space in the line, the overflowing glyph is processed again as the
                    // first glyph of the new line.
                    if (!thereWasSpace)
                    {
                        i--;
                    }
                }
                else
                {
                    currentLineWidth += charWidthWithKerning;

                    if (currentLineWidth > desiredWidth)
                    {
                        desiredWidth = currentLineWidth;
                    }
                }
            }

            // The next line starts after the break index. That index is pushed even when it equals
            // the list length, for example after a trailing '\n'.
            if (newLine)
            {
                currentLineWidth = 0;
                desiredHeight += (lineSpacing + this.fontFile.Common.LineHeight);
                startIndexOfLine = i + 1;
                if(outNewLineIndexes != null)
                {
                    outNewLineIndexes.Add(startIndexOfLine);
                }
            }
        }

        // An odd width for centred text is rounded up to an even value.
        if (horizontalTextAlignment == HorizontalTextAligment.Center && desiredWidth % 2 == 1)
        {
            desiredWidth++;
        }

        return new Vector2(desiredWidth, desiredHeight);
    }

    /// <summary>
    /// Clears verts and appends four vertices per visible glyph, in layout order.
    /// </summary>
    public void FillVerts(string text, TextGenerationSettings settings, List<UIVertex> verts)
    {
        verts.Clear();

        this.FillFontCharList(text, this.tempFontCharList);

        if (this.tempFontCharList.Count == 0)
        {
            return;
        }

        var isWrapMode = settings.horizontalOverflow == HorizontalWrapMode.Wrap;
        // Must run before the vertex loop. It fills tempNewLineIndexes and, when wrapping,
        // replaces the spaces where lines break with null, and the loop relies on both.
        var renderSize = GetRenderSize(
            tempFontCharList,
            this.tempNewLineIndexes,
            (int)settings.lineSpacing,

            isWrapMode,
            isWrapMode ? (int)settings.generationExtents.x : 0,
            
            settings.textAnchor);

        var alignOffset = GetAlignmentOffset(settings, renderSize);

        // Index -1 stands for the first line. nextNewLineCharIndex is the list index where the
        // next line begins, and -1 once no line starts remain.
        int currentNewLineIndex = -1;
        int nextNewLineCharIndex = 0;
        var offset = alignOffset;

        for (var i = 0; i < tempFontCharList.Count; i++)
        {
            var fc = this.tempFontCharList[i];

            if (i == nextNewLineCharIndex)
            {
                if (fc != null)
                {
                    int dX = GetXToAddToOffsetXForNewLine(tempFontCharList, tempNewLineIndexes, currentNewLineIndex,
                        renderSize.x, settings);

                    // Subtracting the first glyph's XOffset puts its visible left edge exactly at
                    // the line's aligned start, which matches how lines are measured.
                    offset.x = alignOffset.x + dX - fc.XOffset;
                }

                if (i > 0)
                {
                    // Every line start after index 0 moves the caret down by one line, including
                    // lines that are empty.
                    offset.y -= this.fontFile.Common.LineHeight + (int) settings.lineSpacing;
                }

                currentNewLineIndex++;
                nextNewLineCharIndex = currentNewLineIndex < this.tempNewLineIndexes.Count ? this.tempNewLineIndexes[currentNewLineIndex] : -1;
            }
            else
            {
                if (fc != null)
                {
                    // Glyphs inside a line get kerning against their predecessor. The predecessor
                    // is never null here, because a null always makes the next index a line start.
                    offset.x += this.fontFile.GetKerning(this.tempFontCharList[i - 1], fc);
                }
            }

            if (fc != null)
            {
                FillSingleCharVerts(fc, offset, settings, verts);

                // move the caret forward
                offset.x += fc.XAdvance;
            }
        }

        tempNewLineIndexes.Clear();
        tempFontCharList.Clear();
    }

    /// <summary>
    /// Returns how far a line is shifted inside the rendered block: 0 for left alignment, the full
    /// slack for right and half the slack for centre. Example: block width 60, line width 41; right
    /// gives 19, centre rounds 41 up to 42 and gives 9.
    /// </summary>
    private int GetXToAddToOffsetXForNewLine(List<FontChar> fontChars, List<int> newLineIndexes, int posInNewLineIndexesList,
        float renderWidth,TextGenerationSettings settings)
    {
        HorizontalTextAligment textAlignment = GetHorizontalAlignment(settings.textAnchor);

        if (textAlignment == HorizontalTextAligment.Left)
        {
            return 0;
        }

        // The line runs from its start index to the index before the next line's start. The last
        // line, including the only line when the list is empty, runs to the end of the glyph list.
        int firstCharIndexInLine = posInNewLineIndexesList >= 0 ? newLineIndexes[posInNewLineIndexesList] : 0;
        int lastCharIndexInLine = posInNewLineIndexesList == newLineIndexes.Count - 1 ?
            fontChars.Count - 1 : newLineIndexes[posInNewLineIndexesList + 1] - 1;

        // Trailing nulls are dropped so that a break does not count as the line's last glyph.
        for (; lastCharIndexInLine > firstCharIndexInLine && fontChars[lastCharIndexInLine] == null; lastCharIndexInLine--);

        int lineWidth = 0;

        for (int i = firstCharIndexInLine; i <= lastCharIndexInLine; i++)
        {
            FontChar fc = fontChars[i];
            if (fc != null)
            {
                if(i != firstCharIndexInLine)
                {
                    lineWidth += fontFile.GetKerning(fontChars[i - 1], fc);
                }

                // Uses the same measure as GetRenderSize: the first glyph counts XAdvance minus
                // XOffset, middle glyphs count their advance, the last counts XOffset plus Width,
                // and a single glyph counts its Width.
                if (i == firstCharIndexInLine)
                {
                    lineWidth += i == lastCharIndexInLine ? fc.Width : fc.XAdvance - fc.XOffset;
                }
                else
                {
                    if (i < lastCharIndexInLine)
                    {
                        lineWidth += fc.XAdvance;
                    }
                    else
                    {
                        lineWidth += fc.XOffset + fc.Width;
                    }
                }
            }
        }


        if (textAlignment == HorizontalTextAligment.Center && lineWidth % 2 == 1)
        {
            lineWidth++;
        }

        float dX = renderWidth - lineWidth;
        if (textAlignment == HorizontalTextAligment.Center)
        {
            return (int)dX / 2;
        }

        return (int)dX;
    }

    /// <summary>
    /// Returns the block's top-left corner relative to the pivot. Example: extents.x 200 and
    /// pivot.x 0.5 give edges -100 and 100; a 60-wide block starts at -100 for left, -30 for centre
    /// and 40 for right. For bottom alignment the top sits one block height above the bottom edge.
    /// </summary>
    private Vector2 GetAlignmentOffset(TextGenerationSettings settings, Vector2 renderSize)
    {
        Vector2 offset;
        Vector2 extents = settings.generationExtents;
        float x1 = -settings.pivot.x * extents.x;
        float x2 = (1f - settings.pivot.x) * extents.x;
        float y1 = -settings.pivot.y * extents.y;
        float y2 = (1f - settings.pivot.y) * extents.y;

        switch (GetHorizontalAlignment(settings.textAnchor))
        {
            case HorizontalTextAligment.Left:
                offset.x = x1;
                break;
            case HorizontalTextAligment.Center:
                offset.x = (x1 + x2 - renderSize.x) / 2;
                break;
            default:
                offset.x = x2 - renderSize.x;
                break;
        }

        switch (GetVerticalAlignment(settings.textAnchor))
        {
            case VerticalTextAligment.Top:
                offset.y = y2;
                break;
            case VerticalTextAligment.Middle:
                offset.y = (y2 + y1) / 2 + renderSize.y / 2;
                break;
            default:
                offset.y = y1 + renderSize.y;
                break;
        }

        return offset;
    }

    /// <summary>
    /// '\n' becomes a null line marker, '\r' is dropped and characters missing from the font are
    /// skipped without notice.
    /// </summary>
    private void FillFontCharList(string text, List<FontChar> fontChars)
    {
        if (fontChars.Capacity < text.Length)
        {
            fontChars.Capacity = text.Length;
        }

        fontChars.Clear();

        foreach(var ch in text)
        {
            if (ch == '\n')
            {
                fontChars.Add(null); // '\n'
            }
            else if (ch == '\r')
            {
                continue;
            }
            else
            {
                FontChar fc = null;
                if(this.characterMap.TryGetValue(ch, out fc) == true)
                {
                    fontChars.Add(fc);
                }
            }
        }
    }
    
    /// <summary>
    /// Glyph offsets are applied downward from the caret: the top is YOffset below offset.y and the
    /// bottom is Height below the top.
    /// </summary>
    private void FillSingleCharVerts(FontChar fc, Vector2 offset, TextGenerationSettings settings, List<UIVertex> verts)
    {
        var left = offset.x + fc.XOffset;
        var top = offset.y - fc.YOffset;
        var right = left + fc.Width;
        var bottom = top - fc.Height;
        this.AddQuad(fc, verts, left, right, bottom, top, settings.color);
    }
    
    /// <summary>
    /// Emits the corners in the order top-left, top-right, bottom-right, bottom-left. UVs come from
    /// the glyph's pixel rectangle divided by the texture size.
    /// </summary>
    private void AddQuad(FontChar c, List<UIVertex> verts, float left, float right,
        float bottom, float top, Color32 color)
    {
        var tex = this.material.mainTexture;
        
        float u1 = (float)c.X / tex.width + 0.0001f;
        float u2 = (float)(c.X + c.Width) / tex.width + 0.0001f;

        // V is one minus the normalised Y, so glyph rows counted from the texture's top map onto
        // Unity's bottom-origin UV space.
        float v1 = 1f - ((float)c.Y / tex.height) - 0.0001f;
        float v2 = 1f - ((float)(c.Y + c.Height) / tex.height) - 0.0001f;

        var tv = UIVertex.simpleVert;
        tv.position = new Vector3(left, top);
        tv.color = color;
        tv.uv0 = new Vector2(u1, v1);
        verts.Add(tv);

        tv = UIVertex.simpleVert;
        tv.position = new Vector3(right, top);
        tv.color = color;
        tv.uv0 = new Vector2(u2, v1);
        verts.Add(tv);

        tv = UIVertex.simpleVert;
        tv.position = new Vector3(right, bottom);
        tv.color = color;
        tv.uv0 = new Vector2(u2, v2);
        verts.Add(tv);

        tv = UIVertex.simpleVert;
        tv.position = new Vector3(left, bottom);
        tv.color = color;
        tv.uv0 = new Vector2(u1, v2);
        verts.Add(tv);
    }

    /// <summary>
    /// Measures without wrapping, line spacing or break indexes, so only explicit '\n' starts new
    /// lines.
    /// </summary>
    internal float GetPreferredWidth(string text, TextAnchor textAnchor)
    {
        FillFontCharList(text, this.tempFontCharList);
        var renderSize = GetRenderSize(this.tempFontCharList, null, 0, false, 0, textAnchor);
        this.tempFontCharList.Clear();
        return renderSize.x;
    }

    /// <summary>
    /// Any wrap width is truncated to an int before measuring.
    /// </summary>
    internal float GetPreferredHeight(string text, TextAnchor textAnchor, int lineSpacing, bool isWrapMode,
        float extentsWidthForWrapMode)
    {   
        FillFontCharList(text, this.tempFontCharList);
        var renderSize = this.GetRenderSize(tempFontCharList, null,
            lineSpacing, isWrapMode, (int)extentsWidthForWrapMode, textAnchor);
        this.tempFontCharList.Clear();
        return renderSize.y;
    }
}
