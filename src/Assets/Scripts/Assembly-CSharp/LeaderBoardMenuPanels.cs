/*
 * Builds 201 leaderboard rows once in Awake, refills them from the weekly event's top list each
 * time the object is enabled, and hides them all on disable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

internal class LeaderBoardMenuPanels : MonoBehaviour
{
    
    private void Awake()
    {
        // Rows start inactive; the last one, index 200, is used below for the player when they are
        // outside the list.
        for (int i = 0; i < 201; i++)
        {
            LeaderBoardPanel item = UnityEngine.Object.Instantiate<LeaderBoardPanel>(this.prefabPanel, this.panelsGroup.transform);
            item.gameObject.SetActive(false);
            this.panels.Add(item);
        }
    }
    
    private void OnEnable()
    {
        for (int i = 0; i < WeeklyEventsManager.Instance.Top.Length; i++)
        {
            LeaderBoardPanel leaderBoardPanel = this.panels[i];
            WeeklyEventsManager.TopListPlayer topListPlayer = WeeklyEventsManager.Instance.Top[i];
            // CurrentPlayerTopPosition is 1-based, so row i is highlighted when it equals i + 1; 0
            // is treated below as not listed.
            bool highlight = i + 1 == WeeklyEventsManager.Instance.CurrentPlayerTopPosition;
            string level = string.Empty;
            if (topListPlayer.Deck.Length > 0)
            {
                level = topListPlayer.Deck[0].ToString();
            }
            leaderBoardPanel.Init(highlight, i, topListPlayer.Nick, level, topListPlayer.Best.ToString(), topListPlayer.Score.ToString());
        }
        // A player who is not listed but has at least one attempt gets the last row, highlighted,
        // with index -1 and their own alias, level, best and total.
        if (WeeklyEventsManager.Instance.CurrentPlayerTopPosition == 0 && WeeklyEventsManager.Instance.Me.Attempt > 0)
        {
            this.panels[200].Init(true, -1, Leaderboards.LeaderboardService.Instance.GameCenterPlayerAlias, RankStorage.Instance.PlayerLevel.ToString(), WeeklyEventsManager.Instance.Me.Best.ToString(), WeeklyEventsManager.Instance.Me.Total.ToString());
        }
    }
    
    private void OnDisable()
    {
        for (int i = 0; i < 201; i++)
        {
            this.panels[i].gameObject.SetActive(false);
        }
    }
    
    private List<LeaderBoardPanel> panels = new List<LeaderBoardPanel>();
    [SerializeField]
    private LeaderBoardPanel prefabPanel;
    [SerializeField]
    private VerticalLayoutGroup panelsGroup;
}
