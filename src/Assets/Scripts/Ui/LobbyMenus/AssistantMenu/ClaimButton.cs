/*
 * A claim button label that resets to the default claim text each time it is enabled; Awake adds a
 * click sound component.
 */
using UnityEngine;

public class ClaimButton : MonoBehaviour
{
    [SerializeField]
    private TextV2 claimLabel;

    private const string DefaultLocalizationKey = "gui.btn.claim";

    private void Awake()
    {
        gameObject.AddComponent<OnClickSound>();
    }

    private void OnEnable()
    {
        SetText(null);
    }

    public void SetText(string localizationKey)
    {
        // A null or empty key falls back to the default, which OnEnable relies on by passing null.
        if (string.IsNullOrEmpty(localizationKey))
        {
            localizationKey = DefaultLocalizationKey;
        }

        claimLabel.text = LocalizationManager.Instance.Get(localizationKey);
    }
}
