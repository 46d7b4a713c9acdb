/*
 * Shows a links menu for one in-game currency. Init stores the currency and builds the caption key
 * from it. The base class then spawns the five listed panels, and Show localizes that caption and
 * brings up the matching currency bar. Caption reads the key that Init sets, so Init needs to run
 * before Show.
 */
using System;

public class CurrenciesMenu : LinksMenu
{
    private static readonly LinksMenuPanel.LinksMenuPanelType[] CurrenciesPanels = new LinksMenuPanel.LinksMenuPanelType[5]
    {
        LinksMenuPanel.LinksMenuPanelType.getCurrencyFromTimeBox,
        LinksMenuPanel.LinksMenuPanelType.applyToTheSeller,
        LinksMenuPanel.LinksMenuPanelType.mission,
        LinksMenuPanel.LinksMenuPanelType.watchCurrencyVideo,
        LinksMenuPanel.LinksMenuPanelType.currencyPack
    };

    private string captionKey;

    private InGameCurrencies currentCurrency;

    public InGameCurrencies Currency => currentCurrency;

    protected override string Caption => captionKey;

    protected override LinksMenuPanel.LinksMenuPanelType[] PanelsToSpawn => CurrenciesPanels;

    protected override void Awake()
    {
        base.Awake();
        // Base Awake has already spawned the panels; the indexer throws if watchCurrencyVideo were
        // dropped from CurrenciesPanels.
        LinksMenuPanel linksMenuPanel = base.SpawnedPanels[LinksMenuPanel.LinksMenuPanelType.watchCurrencyVideo];
        // Delegate.Combine appends this handler, so any handler the panel already holds still
        // runs.
        linksMenuPanel.ButtonClicked = (Action)Delegate.Combine(linksMenuPanel.ButtonClicked, new Action(OnVideoPanelButtonClicked));
    }

    public override void Show()
    {
        base.Show();
        // Only Coins and Badges bring up a bar; any other currency shows none.
        switch (Currency)
        {
            case InGameCurrencies.Coins:
                MenuManager.Instance.ShowBar(MenuManager.Bar.CoinsBar);
                break;
            case InGameCurrencies.Badges:
                MenuManager.Instance.ShowBar(MenuManager.Bar.BadgesBar);
                break;
        }
    }

    public void Init(InGameCurrencies currency)
    {
        currentCurrency = currency;
        // The enum member name goes into the key, e.g. Coins gives "gui.menu.Coins.title".
        captionKey = $"gui.menu.{currentCurrency}.title";
    }

    private void OnVideoPanelButtonClicked()
    {
        MenuManager.Instance.Present<QuestUnitMenu>(delegate (QuestUnitMenu m)
        {
            // The quest menu is set up for the CoinsVideo quest type whatever currency is current.
            m.InitVideo(BaseQuestButton.QuestType.CoinsVideo, false);
        });
    }
}
