/*
 * Wraps the Helpshift support SDK in a single component that persists across scene loads. The SDK
 * is installed lazily the first time ShowFAQ or ShowConversationDialog runs. Each of those calls
 * then builds a new metadata map from analytics parameters and player identifiers and passes it to
 * the SDK screen. The lowercase public methods take one string each and only log it.
 */
using System.Collections.Generic;
using Leaderboards;
using UnityEngine;

public class HelpShiftHandler : MonoBehaviour
{
    private Helpshift.HelpshiftSdk help;

    private static HelpShiftHandler instance = null;

    public static HelpShiftHandler Instance { get { return instance; } }

    /// <summary>
    /// Keeps the first instance alive across scene loads. Any later copy destroys its own
    /// GameObject and returns before it can overwrite instance.
    /// </summary>
    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;

        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Installs at most once per handler: help stays non-null after install, so later show calls
    /// reuse the same SDK object.
    /// </summary>
    private void InitHelpShift()
    {
        if (help != null)
            return;

        help = Helpshift.HelpshiftSdk.getInstance();
        help.install(
            "YOUR_HELPSHIFT_API_KEY",
            "torralio.helpshift.com",
            "YOUR_HELPSHIFT_APP_ID");

        help.setNameAndEmail(null, null);
    }
    public void didReceiveInAppNotificationCount(string count) //callback 
    {
        Debug.Log("In-app Notification count : " + count);
    }

    public void didReceiveNotificationCount(string count) //callback
    {
        Debug.Log("Notification async count : " + count);
    }

    public void helpshiftSessionBegan(string message)
    {
        Debug.Log("Helpshift Session Began with message: " + message);
    }

    public void helpshiftSessionEnded(string message)
    {
        Debug.Log("Helpshift Session ended with message: " + message);
    }

    public void updateMetaData(string nothing)
    {
        Debug.Log("Helpshift Update metadata with string: " + nothing);
    }

    /// <summary>
    /// Adds the Facebook and Cognito identifiers to the global analytics parameters, plus the Game
    /// Center id on iOS only. It then nests the whole set under one custom metadata key.
    /// </summary>
    private Dictionary<string, object> GetConfigMap()
    {
        var config = new Dictionary<string, object>();

        var data = Analytics.Instance.GetGlobalParameters();

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            data.Add("gamecenter_id", LeaderboardService.Instance.GameCenterPlayerId);
        }
        data.Add("facebook_id", FbLogin.Instance.UserId);
        data.Add("cognito_id", AWSCognito.Instance.IdentityId);

        config.Add("hs-custom-metadata", data);

        return config;
    }


    public void ShowFAQ()
    {
        InitHelpShift();
        var config = GetConfigMap();
        help.showFAQs(config);
    }

    /// <summary>
    /// The prefill text is added only when it is non-empty, so null or "" opens the conversation
    /// with the metadata alone.
    /// </summary>
    public void ShowConversationDialog(string conversationPrefillText = null)
    {
        InitHelpShift();
        var config = GetConfigMap();

        if (!string.IsNullOrEmpty(conversationPrefillText))
        {
            config.Add("conversationPrefillText", conversationPrefillText);
        }

        help.showConversation(config);        
    }
}
