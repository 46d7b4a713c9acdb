/*
 * Displays one language entry with a flag, a background tint and the language name drawn in its
 * own font. Init stores the code and marks the panel ready; InitFont then picks the language's
 * font and text. OnEnable reapplies that font, and OnDisable returns to the default font and
 * offers the language's font library for unloading. Clicks are passed on through PanelClicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelectPanel : MonoBehaviour
{
    /// <summary>
    /// LanguageSelectMenu uses this height to size its scroll viewport.
    /// </summary>
    public const int PanelDefaultHeight = 44;
    
    private static readonly Color32 ColorNormal = new Color32(190, 190, 174, 255);
    /// <summary>
    /// The darker tint marks the current language.
    /// </summary>
    private static readonly Color32 ColorHighlighted = new Color32(146, 150, 133, 255);
    
    /// <summary>
    /// Starting with an empty handler means OnButtonClicked can raise the event without a null
    /// check.
    /// </summary>
    public event Action<LanguageSelectPanel> PanelClicked = a => { };

    [SerializeField]
    private Image flagImage;
    [SerializeField]
    private Button button;
    [SerializeField]
    private SpriteHolder spriteHolderFlags;
    [SerializeField]
    private TextV2 textLanguage;

    public LocalizationManager.LanguageCode LanguageCode { get; private set; }

    /// <summary>
    /// OnEnable can run during Instantiate, before Init, when LanguageCode is not set yet; this
    /// flag makes InitFont skip that call.
    /// </summary>
    private bool panelInitComplete;

    private void Awake()
    {
        button.onClick.AddListener(OnButtonClicked);
    }

    private void OnEnable()
    {
        InitFont();
    }

    private void OnDisable()
    {
        if (!panelInitComplete || Game.Instance == null)
        {
            return;
        }

        // Switches the text to the default font first, so it no longer uses the language's library
        // when that library is offered for unloading.
        textLanguage.font = Game.Instance.FontsController.DefaultLibrary.Arial10;
        Game.Instance.FontsController.TryUnloadLibrary(FontsController.GetLibraryByCode(LanguageCode));
    }

    private void InitFont()
    {
        if (!panelInitComplete)
        {
            return;
        }

        // Stops the text from having its font swapped, so each entry keeps the font of its own
        // language.
        textLanguage.DenyFontReplacing = true;

        var fontLibraryType = FontsController.GetLibraryByCode(LanguageCode);
        var defaultFont = Game.Instance.FontsController.DefaultLibrary.Arial10;

        // Uses the language's override font, falling back to the default Arial10.
        textLanguage.font = Game.Instance.FontsController.GetOverrideFont(fontLibraryType, defaultFont);
        textLanguage.text = LocalizationManager.Instance.GetLanguageText(LanguageCode);
    }


    public void Init(LocalizationManager.LanguageCode languageCode, bool isHighlighted)
    {
        LanguageCode = languageCode;
        flagImage.sprite = spriteHolderFlags.GetSprite(languageCode.ToString());
        GetComponent<Image>().color = isHighlighted ? ColorHighlighted : ColorNormal;
        panelInitComplete = true;
        InitFont();
    }

    private void OnButtonClicked()
    {
        PanelClicked(this);
    }
}
