/*
 * Fills one leaderboard row with rank, nickname, best, total and level, and colors it either as
 * the current player or by whether its index is even or odd. Its button opens BattleDeckMenu with
 * the deck of the entry at the row's index in WeeklyEventsManager.Instance.Top. The menu is placed
 * 15 units below the middle of the row's top edge.
 */
using UnityEngine;

public class LeaderBoardPanel:MonoBehaviour
{
    public enum PanelType
    {
        /// <summary>
        /// Even and Uneven equal panelIndex % 2, so Init can cast the remainder straight to this
        /// enum.
        /// </summary>
        Me = -1, Even = 0, Uneven = 1
    }

    [SerializeField] private UnityEngine.UI.Image backgroundImage;
    [SerializeField] private TextV2 rankText;
    [SerializeField] private TextV2 nickText;
    [SerializeField] private TextV2 bestText;
    [SerializeField] private TextV2 totalText;
    [SerializeField] private TextV2 playerLevelText;

    [SerializeField] private UnityEngine.UI.Button showBattleDeckButton;

    /// <summary>
    /// -1 marks a row with no place in Top: its rank shows ". . ." and its deck button does
    /// nothing.
    /// </summary>
    private int panelIndex;
    private BattleDeckMenu battleDeckPanel;

    private void Awake()
    {
        showBattleDeckButton.onClick.AddListener(OnShowBattleDeckButtonClicked);
    }

    private void OnShowBattleDeckButtonClicked()
    {
        if (panelIndex == -1)
            return;

        var battleDeck = WeeklyEventsManager.Instance.Top[panelIndex].Deck;

        // Only odd deck sizes from 3 to 13 open the menu, e.g. 5 does, while 4 or 15 are ignored.
        if (battleDeck.Length < 3 || battleDeck.Length > 13 || battleDeck.Length % 2 == 0)
            return;

        MenuManager.Instance.Present<BattleDeckMenu>(
            menu =>
            {
                // GetWorldCorners gives bottom-left, top-left, top-right, bottom-right, so the
                // mean of corners 1 and 2 is the middle of the top edge, which is then turned into
                // the menu's local space.
                var corners = new Vector3[4];
                ((RectTransform)gameObject.transform).GetWorldCorners(corners);
                Vector3 pos = menu.transform.InverseTransformPoint((corners[1] + corners[2]) / 2) + new Vector3(0, -15f, 0);

                menu.Init(battleDeck, pos);
            });
    }

    public void Init(bool isItCurrentPlayer, int panelIndex, string nick, string rank, string best, string total)
    {
        this.panelIndex = panelIndex;

        nickText.text = nick;
        // An empty or null best or total shows "0".
        bestText.text = string.IsNullOrEmpty(best) ? "0": best;
        totalText.text = string.IsNullOrEmpty(total) ? "0" : total;
        playerLevelText.text = rank;
        rankText.text = (panelIndex + 1).ToString();

        // Without this, an index of -1 would show rank 0.
        if (panelIndex == -1)
            rankText.text = ". . .";

        Color32 generalTextColor = default(Color32);
        Color32 totalTextColor = default(Color32);
        if (isItCurrentPlayer)
        {
            backgroundImage.color = Colors.LBPanelColors[PanelType.Me];
            generalTextColor = Colors.LBPanelTextColors[Colors.LBPanelsTextColorsEnum.GeneralMe];
            totalTextColor = Colors.LBPanelTextColors[Colors.LBPanelsTextColorsEnum.TotalMe];
        }
        else
        {
            // Row colors alternate by index, e.g. index 4 uses Even and index 7 uses Uneven.
            backgroundImage.color = Colors.LBPanelColors[(PanelType)(panelIndex % 2)];
            generalTextColor = Colors.LBPanelTextColors[Colors.LBPanelsTextColorsEnum.GeneralOther];
            totalTextColor = Colors.LBPanelTextColors[Colors.LBPanelsTextColorsEnum.TotalOther];
        }

        rankText.color = generalTextColor;
        nickText.color = generalTextColor;
        bestText.color = generalTextColor;
        totalText.color = totalTextColor;

        gameObject.SetActive(true);
    }
}
