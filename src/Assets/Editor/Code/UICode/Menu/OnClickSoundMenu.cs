/*
 * Plays the shared button-tap sound for a UI control. On a Button it listens for pointer-down
 * through a PointerEvents component and plays only while the button is active and interactable.
 * Without a Button it expects a Toggle and plays only when the toggle switches on.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnClickSound : MonoBehaviour
{
    private Button button;

    private void Awake()
    {
        button = GetComponent<Button>();
        if (button != null)
        {
            // Reuses a PointerEvents component already on the object, or adds one.
            var pointerEvents = GetComponent<PointerEvents>() ?? gameObject.AddComponent<PointerEvents>();
            pointerEvents.PointerDown.AddListener(OnButtonDown);
        }
        else
        {
            var toggle = GetComponent<Toggle>();
            toggle.onValueChanged.AddListener(OnToggleClicked);
        }
    }

    private void OnButtonDown(UnityEngine.EventSystems.PointerEventData data)
    {
        if (button.IsActive() && button.IsInteractable())
        {
            PlaySound();
        }
    }

    private void OnToggleClicked(bool isOn)
    {
        if (isOn)
        {
            PlaySound();
        }
    }

    private void PlaySound()
    {
        SoundManager.Instance.ButtonTap();
    }
}
