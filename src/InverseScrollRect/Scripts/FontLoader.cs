/*
 * Load parses the whole stream, copies lineHeight from <common> and each <char> into a new
 * FontFile, then passes each <kerning> to AddKerning. Every attribute goes through ReadInt, so a
 * missing attribute reads as 0, and a missing <common> leaves LineHeight at 0.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

// Reads a BMFont description in its XML form (<font><common .../><chars><char .../></chars><kernings><kerning .../></kernings></font>).
public static class FontLoader
{
    public static FontFile Load(Stream stream)
    {
        var document = new XmlDocument();
        // Malformed XML throws XmlException here, and no FontFile is returned.
        document.Load(stream);

        var fontFile = new FontFile();

        var common = document.SelectSingleNode("/font/common");
        if (common != null)
        {
            fontFile.Common.LineHeight = ReadInt(common, "lineHeight");
        }

        foreach (XmlNode node in document.SelectNodes("/font/chars/char"))
        {
            fontFile.Chars.Add(new FontChar
            {
                ID = ReadInt(node, "id"),
                X = ReadInt(node, "x"),
                Y = ReadInt(node, "y"),
                Width = ReadInt(node, "width"),
                Height = ReadInt(node, "height"),
                XOffset = ReadInt(node, "xoffset"),
                YOffset = ReadInt(node, "yoffset"),
                XAdvance = ReadInt(node, "xadvance"),
            });
        }

        foreach (XmlNode node in document.SelectNodes("/font/kernings/kerning"))
        {
            // If a pair is listed twice, the later amount is kept, because AddKerning overwrites
            // the entry.
            fontFile.AddKerning(ReadInt(node, "first"), ReadInt(node, "second"), ReadInt(node, "amount"));
        }

        return fontFile;
    }

    private static int ReadInt(XmlNode node, string attribute)
    {
        var value = node.Attributes[attribute];
        if (value == null)
        {
            return 0;
        }
        // A value that is not an integer, such as "1.5", throws FormatException.
        return Convert.ToInt32(value.Value, CultureInfo.InvariantCulture);
    }
}
