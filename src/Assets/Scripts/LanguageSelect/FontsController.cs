using System;
using System.Collections.Generic;
using UnityEngine;

// The font libraries: the default one the UI is made with, and per language one whose fonts have that
// language's glyphs. A library's fonts are loaded from Resources ("Fonts/<library>/<font name>") when
// first asked for; texts (TextV2) take the current library's font in place of their own.
public class FontsController
{
    public enum LibraryType
    {
        Default,
        Chinese,
    }

    // The fonts of one library, by the name of the default font they stand for.
    public class FontLibrary
    {
        private readonly Dictionary<string, Font> fonts = new Dictionary<string, Font>();

        public FontLibrary(LibraryType type)
        {
            Type = type;
        }

        public LibraryType Type { get; private set; }

        public Font Arial10 { get { return GetFont("Arial10"); } }

        // null when the library has no such font
        public Font GetFont(string fontName)
        {
            Font font;
            if (!fonts.TryGetValue(fontName, out font))
            {
                font = Resources.Load<Font>(string.Format("Fonts/{0}/{1}", Type, fontName));
                fonts.Add(fontName, font);
            }
            return font;
        }

        public void Unload()
        {
            foreach (var font in fonts.Values)
            {
                if (font != null)
                {
                    Resources.UnloadAsset(font);
                }
            }
            fonts.Clear();
        }
    }

    private readonly Dictionary<LibraryType, FontLibrary> libraries = new Dictionary<LibraryType, FontLibrary>();
    private LibraryType currentLibrary = LibraryType.Default;

    // Raised when the language changes the library; texts change their fonts.
    public event Action CurrentLibraryChanged = delegate { };

    public FontLibrary DefaultLibrary { get { return GetLibrary(LibraryType.Default); } }

    public LibraryType CurrentLibrary
    {
        get { return currentLibrary; }
        set
        {
            if (currentLibrary == value)
            {
                return;
            }

            var previous = currentLibrary;
            currentLibrary = value;
            CurrentLibraryChanged();
            TryUnloadLibrary(previous);
        }
    }

    public static LibraryType GetLibraryByCode(LocalizationManager.LanguageCode code)
    {
        switch (code)
        {
            case LocalizationManager.LanguageCode.zh:
                return LibraryType.Chinese;
            default:
                return LibraryType.Default;
        }
    }

    // The font of the library that stands for the given default font; the default font itself
    // for the default library or when the library has none for it.
    public Font GetOverrideFont(LibraryType type, Font defaultFont)
    {
        if (type == LibraryType.Default || defaultFont == null)
        {
            return defaultFont;
        }

        var font = GetLibrary(type).GetFont(defaultFont.name);
        return font != null ? font : defaultFont;
    }

    // Frees the fonts of a library that is neither the default nor the current one.
    public void TryUnloadLibrary(LibraryType type)
    {
        if (type == LibraryType.Default || type == currentLibrary)
        {
            return;
        }

        FontLibrary library;
        if (libraries.TryGetValue(type, out library))
        {
            library.Unload();
            libraries.Remove(type);
        }
    }

    private FontLibrary GetLibrary(LibraryType type)
    {
        FontLibrary library;
        if (!libraries.TryGetValue(type, out library))
        {
            library = new FontLibrary(type);
            libraries.Add(type, library);
        }
        return library;
    }
}
