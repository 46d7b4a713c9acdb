/*
 * Stamina links menu with three panels. Awake hooks the video panel to open the stamina video
 * quest and the Deadahead panel to open that deeplink. While the menu is showing, each application
 * resume refreshes the Deadahead panel. The resume subscription is removed in OnDestroy.
 */
using System;

public class StaminaMenu : LinksMenu
{
    private const string CaptionKey = "gui.menu.stamina.title";

    private static readonly LinksMenuPanel.LinksMenuPanelType[] Panels = new LinksMenuPanel.LinksMenuPanelType[3]
    {
        LinksMenuPanel.LinksMenuPanelType.fuelBar,
        LinksMenuPanel.LinksMenuPanelType.watchStaminaVideo,
        LinksMenuPanel.LinksMenuPanelType.openDeadahead
    };

    protected override string Caption => "gui.menu.stamina.title";

    protected override LinksMenuPanel.LinksMenuPanelType[] PanelsToSpawn => Panels;

    protected override void Awake()
    {
        base.Awake();
        // These lookups rely on base Awake having spawned the panels; a type missing from Panels
        // would throw here.
        LinksMenuPanel linksMenuPanel = base.SpawnedPanels[LinksMenuPanel.LinksMenuPanelType.watchStaminaVideo];
        linksMenuPanel.ButtonClicked = (Action)Delegate.Combine(linksMenuPanel.ButtonClicked, new Action(OnVideoPanelButtonClicked));
        LinksMenuPanel linksMenuPanel2 = base.SpawnedPanels[LinksMenuPanel.LinksMenuPanelType.openDeadahead];
        linksMenuPanel2.ButtonClicked = (Action)Delegate.Combine(linksMenuPanel2.ButtonClicked, new Action(OnOpenDaClicked));
        // This subscribes to a game-wide event, which keeps the menu referenced until OnDestroy
        // removes the handler.
        Game.Instance.ApplicationResumed += OnApplicationResumed;
    }

    private void OnApplicationResumed()
    {
        // A hidden menu is skipped, because base Show refreshes every panel when it next appears.
        if (base.IsShowing)
        {
            base.SpawnedPanels[LinksMenuPanel.LinksMenuPanelType.openDeadahead].UpdatePanel();
        }
    }

    private void OnVideoPanelButtonClicked()
    {
        MenuManager.Instance.Present<QuestUnitMenu>(delegate (QuestUnitMenu m)
        {
            m.InitVideo(BaseQuestButton.QuestType.StaminaVideo, false);
        });
    }

    private void OnOpenDaClicked()
    {
        DeeplinksManager.Instance.OpenDeadahead();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Game.Instance may already be gone during shutdown, so it is checked before
        // unsubscribing.
        if (Game.Instance != null)
        {
            Game.Instance.ApplicationResumed -= OnApplicationResumed;
        }
    }
}
