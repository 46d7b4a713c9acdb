using UnityEngine;
using UnityEngine.UI;

// The game's UI text: a Text that takes the font of the current language's font library in place of the
// font it was made with (a language whose glyphs that font lacks has its own), unless DenyFontReplacing.
public class TextV2 : Text
{
    private FontsController subscribedController;
    // the font the text was made with, which the libraries' fonts stand in for
    private Font ownFont;

    // Keeps the font set on this text whatever the language (a language's name shown in its own font).
    public bool DenyFontReplacing { get; set; }

    protected override void Awake()
    {
        base.Awake();
        ownFont = font;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (Game.Instance != null && Game.Instance.FontsController != null)
        {
            subscribedController = Game.Instance.FontsController;
            subscribedController.CurrentLibraryChanged += ApplyLibraryFont;
            ApplyLibraryFont();
        }
    }

    protected override void OnDisable()
    {
        if (subscribedController != null)
        {
            subscribedController.CurrentLibraryChanged -= ApplyLibraryFont;
            subscribedController = null;
        }

        base.OnDisable();
    }

    private void ApplyLibraryFont()
    {
        if (DenyFontReplacing || subscribedController == null)
        {
            return;
        }

        font = subscribedController.GetOverrideFont(subscribedController.CurrentLibrary, ownFont);
    }
}
