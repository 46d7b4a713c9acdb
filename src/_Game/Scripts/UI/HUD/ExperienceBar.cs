/*
 * Shows the player's rank, experience progress and XP numbers from RankStorage, and redraws
 * everything whenever experience is gained.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExperienceBar : MonoBehaviour
{
    [SerializeField]
    private Image gainedBg;

    [SerializeField]
    private Image expBarFill;

    [SerializeField]
    private TextV2 rankTxt;

    [SerializeField]
    private TextV2 textDesc;

    [SerializeField]
    private TextV2 textNumbers;

    private void Start()
    {
        RankStorage.Instance.ExpGained += ExpGained;

        textDesc.text = LocalizationManager.Instance.Get("gui.bar.experience.desc");
        Refresh();
    }

    private void OnDestroy()
    {
        RankStorage.Instance.ExpGained -= ExpGained;
    }

    /// <summary>
    /// Both images get the same fill fraction, and the numbers read as current XP over required XP,
    /// for example "350/1000".
    /// </summary>
    private void Refresh()
    {
        var percent = RankStorage.Instance.PlayerExpPercentToNextRank;

        rankTxt.text = RankStorage.Instance.PlayerLevel.ToString();
        gainedBg.fillAmount = percent;
        expBarFill.fillAmount = percent;
        textNumbers.text = string.Format("{0}/{1}", RankStorage.Instance.XP, RankStorage.Instance.RequiredXP);
    }

    private void ExpGained(int currentValue, int delta)
    {
        Refresh();
    }
}
