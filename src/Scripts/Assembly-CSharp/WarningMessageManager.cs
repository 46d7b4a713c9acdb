/*
 * Singleton entry point for the single WarningMessage. Awake registers the instance and hides the
 * message. ShowMessage logs the text, moves the parent to the end of its siblings so it draws on
 * top, and then starts or restarts the message.
 */
using UnityEngine;

public class WarningMessageManager : MonoBehaviour
{
    private const float MessageHeight = 25f;

    private const float MessageStartPosY = 40f;

    [SerializeField]
    private WarningMessage message;

    public static WarningMessageManager Instance { get; private set; }

    public void ShowMessage(string messageText)
    {
        Debug.LogFormat("WarningMessageManager.ShowMessage '{0}'", messageText);
        base.transform.parent.SetAsLastSibling();
        message.Init(messageText);
    }

    private void Awake()
    {
        Instance = this;
        message.gameObject.SetActive(value: false);
    }

    private void OnDestroy()
    {
        // Clears the static reference so callers see null after this object is destroyed.
        Instance = null;
    }
}
