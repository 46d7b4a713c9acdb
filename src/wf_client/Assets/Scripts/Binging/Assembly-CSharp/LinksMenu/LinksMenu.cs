/*
 * Base window for menus that show a fixed list of link panels under a caption, with an animated
 * character. Awake instantiates one panel for each type in the subclass's PanelsToSpawn, parents
 * it to the content's vertical holder and records it by type. Show localizes Caption, starts the
 * character appearing and refreshes every panel. Hide starts the character disappearing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class LinksMenu : WindowMenu
{
    [SerializeField]
    private PrefabInstance linksMenuContentInstance;

    private LinksMenuContent linksMenuContent;

    private Dictionary<LinksMenuPanel.LinksMenuPanelType, LinksMenuPanel> spawnedPanels;

    protected override Button ButtonClose => LinksMenuContent.ButtonClose;

    protected override CanvasGroup CanvasGroup => LinksMenuContent.CanvasGroup;

    protected Dictionary<LinksMenuPanel.LinksMenuPanelType, LinksMenuPanel> SpawnedPanels => spawnedPanels;

    /// <summary>
    /// Resolved from the prefab instance on first use and cached after that, so every property
    /// reads the same content object.
    /// </summary>
    private LinksMenuContent LinksMenuContent => linksMenuContent ?? (linksMenuContent = linksMenuContentInstance.GetInstance<LinksMenuContent>());

    protected abstract string Caption { get; }

    protected abstract LinksMenuPanel.LinksMenuPanelType[] PanelsToSpawn { get; }

    protected override void Awake()
    {
        base.Awake();
        // A click on the full-screen close button closes the menu the same way as a normal close.
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        spawnedPanels = new Dictionary<LinksMenuPanel.LinksMenuPanelType, LinksMenuPanel>();
        LinksMenuPanel.LinksMenuPanelType[] panelsToSpawn = PanelsToSpawn;
        for (int i = 0; i < panelsToSpawn.Length; i++)
        {
            LinksMenuPanel linksMenuPanel = UnityEngine.Object.Instantiate(LinksMenuContent.PanelPrefab);
            // worldPositionStays false keeps the prefab's local layout so the vertical layout
            // group can place it.
            linksMenuPanel.transform.SetParent(LinksMenuContent.PanelsHolder.transform, worldPositionStays: false);
            linksMenuPanel.Init(panelsToSpawn[i], this);
            // Dictionary.Add throws on a repeated key, so each panel type may appear only once in
            // PanelsToSpawn.
            spawnedPanels.Add(panelsToSpawn[i], linksMenuPanel);
        }
    }

    public override void Show()
    {
        base.Show();
        LinksMenuContent.Caption = LocalizationManager.Instance.Get(Caption);
        LinksMenuContent.Guy.BeginAppearing();
        foreach (KeyValuePair<LinksMenuPanel.LinksMenuPanelType, LinksMenuPanel> spawnedPanel in spawnedPanels)
        {
            // Panels are rebound to this menu and refreshed on every Show, so they pick up
            // whatever a subclass has set since the last showing.
            spawnedPanel.Value.SetCurrency(this);
            spawnedPanel.Value.UpdatePanel();
        }
    }

    public override void Hide()
    {
        LinksMenuContent.Guy.BeginDisappearing();
        base.Hide();
    }

    public override bool CanSaveState()
    {
        // This menu's state is never saved.
        return false;
    }
}
