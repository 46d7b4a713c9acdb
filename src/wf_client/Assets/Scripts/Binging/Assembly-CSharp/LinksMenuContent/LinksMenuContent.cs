/*
 * Holds the scene references a LinksMenu reads: caption text, character, panel prefab, panel
 * holder, close button and canvas group. Caption passes straight through to the text component's
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

public class LinksMenuContent : MonoBehaviour
{
    [SerializeField]
    private TextV2 caption;

    [SerializeField]
    private Character guy;

    [SerializeField]
    private LinksMenuPanel panelPrefab;

    [SerializeField]
    private VerticalLayoutGroup panelsHolder;

    [SerializeField]
    private Button buttonClose;

    [SerializeField]
    private CanvasGroup canvasGroup;

    public Button ButtonClose => buttonClose;

    public CanvasGroup CanvasGroup => canvasGroup;

    public string Caption
    {
        get
        {
            return caption.text;
        }
        set
        {
            caption.text = value;
        }
    }

    public Character Guy => guy;

    public LinksMenuPanel PanelPrefab => panelPrefab;

    public VerticalLayoutGroup PanelsHolder => panelsHolder;
}
