/*
 * Holds the main camera, HUD canvas and menu manager set in the Unity inspector and exposes them
 * read-only. On Awake it registers itself on the game singleton so other code can reach these
 * references.
 */
using UnityEngine;

public class SceneController : MonoBehaviour
{
    #region Inspector

    [SerializeField]
    private Camera mainCamera;

    [SerializeField]
    private Canvas canvasHUD;

    [SerializeField]
    private MenuManager menuManager;

    #endregion

    #region Properties

    public Camera MainCamera
    {
        get
        {
            return mainCamera;
        }
    }

    public Canvas CanvasHUD
    {
        get
        {
            return canvasHUD;
        }
    }

    public MenuManager MenuManager
    {
        get
        {
            return menuManager;
        }
    }

    #endregion

    #region public methods

    /// <summary>
    /// Registration runs in Awake, so the most recently awakened controller replaces any earlier
    /// one on Game.Instance.
    /// </summary>
    protected virtual void Awake()
    {
        Game.Instance.SceneController = this;
    }

    protected virtual void OnDestroy()
    {
    }

    #endregion
}
