/*
 * Activates and opens the ad break menu as soon as the scene awakes. When that menu closes, the
 * scene switches to Map.
 */
using UnityEngine;

public class AdBreakSceneController : SceneController
{
    [SerializeField]
    private AdBreakMenu adBreakMenu;

    protected override void Awake()
    {
        base.Awake();

        adBreakMenu.gameObject.SetActive(true);
        adBreakMenu.MenuClosed += OnAdBreakMenuClosed;
        adBreakMenu.ShowMenu();
    }

    private void OnAdBreakMenuClosed()
    {
        SceneSwitcher.Instance.LoadScene("Map", null, true);
    }
}
