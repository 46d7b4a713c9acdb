/*
 * Opens the pause menu when the pause button is clicked, or when the application loses focus or is
 * paused while this component is enabled. Automatic pausing is skipped when the battle is already
 * paused, runs at a speed other than 1, or shows tutorial UI. The menu itself appears only during
 * a battle in progress, with no tutorial stripes shown and a menu manager present.
 */
using UnityEngine;
using UnityEngine.UI;


public class PauseController : MonoBehaviour
{
    #region Inspector

    [SerializeField]
    private Button pauseButton;

    [SerializeField]
    private GameController gameController;

    #endregion


    private void Start()
    {
        pauseButton.onClick.AddListener(ActivatePauseMenu);
    }

    private void OnDestroy()
    {
        pauseButton.onClick.RemoveListener(ActivatePauseMenu);
    }

    private void OnApplicationFocus(bool focusStatus)
    {
        if (enabled)
        {
            if (!focusStatus)
            {
                ActivatePauseMenuIfNeeded();
            }
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (enabled)
        {
            if (pauseStatus)
            {
                ActivatePauseMenuIfNeeded();
            }
        }
    }

    private void ActivatePauseMenuIfNeeded()
    {
        // если игра на паузе, то express-режим, то азартное отключение вкладки брузера не поставит игру на паузу
        if (!gameController.IsBattlePaused && gameController.BattleSpeed == 1 && !TutorialManager.IsTutorialUIActive)
        {
            ActivatePauseMenu();
        }
    }

    private void ActivatePauseMenu()
    {
        if (gameController.BattleState == GameController.BattleStateEnum.InProgress 
            && !TutorialManager.IsStripesAreShown 
            && MenuManager.Instance != null)
        {
            MenuManager.Instance.Present<PauseMenu>();
        }
    }
}
