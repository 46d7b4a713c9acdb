/*
 * Exposes the battle HUD's serialized panels, unit panel, stripes and tutorial arrow as read-only
 * properties so other battle code can reach them through one component; only the driver menu is
 * created at run time.
 */
using UnityEngine;

public class CanvasHudBattle : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup topLeftPanels;

    [SerializeField]
    private CanvasGroup bottomPanels;

    [SerializeField]
    private UnitsPanel unitsPanel;

    [SerializeField]
    private Stripes stripes;

    [SerializeField]
    private Arrow tutorialArrowHireUnit;
    
    [SerializeField]
    private CanvasGroup buffPanelHolder;

    [SerializeField]
    private PrefabInstance driverMenuInstance;
    private DriverMenu driverMenu;

    public CanvasGroup TopLeftPanels
    {
        get { return topLeftPanels; }
    }

    public CanvasGroup BottomPanels
    {
        get { return bottomPanels; }
    }

    public UnitsPanel UnitsPanel
    {
        get { return unitsPanel; }
    }

    public Stripes Stripes
    {
        get { return stripes; }
    }

    public Arrow TutorialArrowHireUnit
    {
        get { return tutorialArrowHireUnit; }
    }

    public CanvasGroup BuffPanelHolder
    {
        get { return buffPanelHolder; }
    }

    public DriverMenu DriverMenu
    {
        // The menu is obtained from the prefab holder on first access and cached in driverMenu, so
        // later reads reuse the same instance.
        get { return driverMenu ?? (driverMenu = driverMenuInstance.GetInstance<DriverMenu>()); }
    }
}
