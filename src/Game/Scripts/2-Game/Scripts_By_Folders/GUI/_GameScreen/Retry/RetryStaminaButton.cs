/*
 * Retry button that restarts the mission by spending stamina; SetActive shows or hides its parent
 * and its glow together.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RetryStaminaButton : MonoBehaviour
{
    [SerializeField] private Button buttonRetry;
    [SerializeField] private TextV2 textFuelCount;
    [SerializeField] private GreenGlow buttonRetryGlow;
    [SerializeField] private TextV2 textButtonRetry;

    private int costStamina;


    public void Init(int costStamina)
    {
        this.costStamina = costStamina;
        textFuelCount.text = costStamina.ToString();

        
        textButtonRetry.text = LocalizationManager.Instance.Get("gui.menu.defeat.retrySmallText");
        buttonRetry.onClick.AddListener(OnButtonRetryClicked);
    }

    public void SetActive(bool isOn)
    {
        transform.parent.gameObject.SetActive(isOn);
        buttonRetryGlow.gameObject.SetActive(isOn);
    }

    private void OnButtonRetryClicked()
    {
        // Ignores clicks once a battle exit has started, so a second click cannot begin another
        // exit.
        if (GameController.Instance.ExitProcessStarted)
            return;

        var stamina = StaminaManager.Instance.Stamina;

        // Stamina is only checked here; it is spent inside the ExitFromBattle callback, not at
        // click time.
        if (stamina < this.costStamina)
            throw new Exception($"Clicked 'Retry', but haven't stamina to restart. Have: {stamina}; Need: {this.costStamina}");

        GameController.Instance.ExitFromBattle(true, true, () =>
        {
            StaminaManager.Instance.Remove(costStamina);
        });
    }
}
