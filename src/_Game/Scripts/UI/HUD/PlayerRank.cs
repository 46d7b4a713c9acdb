/*
 * Shows the player's level and a fill for progress toward the next rank, redrawn each time
 * experience is gained. Clicking it opens the profile menu. If no menu is open, the profile is
 * presented normally. If a different menu is open, the profile is presented with every other menu
 * hidden. If the profile is already current, the click does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerRank : MonoBehaviour
{
    [SerializeField]
    private Image gainedBg;

    [SerializeField]
    private TextV2 rankTxt;

    [SerializeField]
    private Button rankBtn;

    /// <summary>
    /// Icon exposes the fill image, not a separate icon.
    /// </summary>
    public Image Icon
    {
        get { return gainedBg; }
    }

    private void Start()
    {
        rankBtn.onClick.AddListener(OnRankBtnClicked);
        RankStorage.Instance.ExpGained += OnExpGained;
        Refresh();
    }

    private void OnDestroy()
    {
        rankBtn.onClick.RemoveListener(OnRankBtnClicked);
        RankStorage.Instance.ExpGained -= OnExpGained;
    }

    private void Refresh()
    {
        float percent = RankStorage.Instance.PlayerExpPercentToNextRank;
        rankTxt.text = RankStorage.Instance.PlayerLevel.ToString();
        gainedBg.fillAmount = percent;
    }

    private void OnRankBtnClicked()
    {
        if (MenuManager.Instance.CurrentMenu == null)
        {
            MenuManager.Instance.Present<ProfileMenu>();
        }
        else if (!(MenuManager.Instance.CurrentMenu is ProfileMenu))
        {
            MenuManager.Instance.Present<ProfileMenu>(null,
                MenuManager.PresentMenuOptions.HideAllMenus);
        }
    }

    private void OnExpGained(int current, int delta)
    {
        Refresh();
    }
}
