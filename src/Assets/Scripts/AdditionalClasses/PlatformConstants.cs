/*
 * Serves platform-dependent string constants from a static table that is filled lazily. The first
 * call to HaveValue or to any property runs Init, which picks a filler by Application.platform and
 * then sets the inited flag, so later calls read the table directly. Android sets one key, the
 * Windows editor sets two, and iPhone sets four. Any other platform leaves the table empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlatformConstants
{
    static bool inited = false;
    /// <summary>
    /// Holds only the keys that the current platform's filler sets, and None is never stored.
    /// </summary>
    static Dictionary<PlatformConstants.Keys, object> data = new Dictionary<PlatformConstants.Keys, object>();

    public enum Keys
    {
        None,
        WriteReviewAddress,
        DownloadDA,
        DeeplinkDA,
        SourceAppDA,
    }

    public static string WriteReviewAddress
    {
        get
        {
            return (string)GetValue(Keys.WriteReviewAddress);
        }
    }

	public static string DownloadDA
	{
		get
		{
			return (string)GetValue(Keys.DownloadDA);
		}
	}

    public static string DeeplinkDA
    {
        get
        {
            return (string)GetValue(Keys.DeeplinkDA);
        }
    }

    public static string SourceAppDA
    {
        get
        {
            return (string)GetValue(Keys.SourceAppDA);
        }
    }

    /// <summary>
    /// Lets callers test a key before reading it, because the properties throw for keys the
    /// platform never set, such as DeeplinkDA on Android.
    /// </summary>
    public static bool HaveValue(PlatformConstants.Keys key)
    {
        if (!inited)
            Init();
        return data.ContainsKey(key);
    }

    static void Init()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                InitAndroid();
                break;

            case RuntimePlatform.WindowsEditor:
                InitEditor();
                break;

            case RuntimePlatform.IPhonePlayer:
                InitIOS();
                break;
        }

        inited = true;
    }

    static void InitAndroid()
    {
        data[Keys.WriteReviewAddress] = "https://play.google.com/store/apps/details?id=com.torralio.DeadAheadTactics";
    }

	static void InitEditor()
	{
        data[Keys.WriteReviewAddress] = "https://itunes.apple.com/app/id1017311881?mt=8&action=write-review";
		data[Keys.DownloadDA] = "http://builds.example/";
	}

    static void InitIOS()
    {
        data[Keys.WriteReviewAddress] = "https://itunes.apple.com/app/id1017311881?mt=8&action=write-review";
        data[Keys.DownloadDA] = "https://itunes.apple.com/app/id1226452820?&mt=8";
        data[Keys.DeeplinkDA] = "daltetec-da://default";
        data[Keys.SourceAppDA] = "com.torralio.deadahead";
    }

    /// <summary>
    /// This is the lookup behind every property. It runs Init once if needed, then throws with the
    /// key and platform in the message for a key that was not set, rather than returning null.
    /// </summary>
    static object GetValue(Keys key)
    {
        if (!inited)
            Init();

        object value;
        if (data.TryGetValue(key, out value))
            return value;

		throw new System.Exception("PlatformConstants. Failed to GetValue: " + key + "; Platform: " + Application.platform);
    }
}
