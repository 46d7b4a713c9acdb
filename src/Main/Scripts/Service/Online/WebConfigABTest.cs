/*
 * Decides whether this install joins A/B testing of the web configuration, asks a backend for the
 * variant's config URL and name, and keeps the answer in local saves tied to the app version.
 * NeedRequestABConfigUrl gates the request with App Store builds, first launch and a percentage
 * roll. CoRequestABTestingConfigUrl then POSTs the app version and records the outcome through
 * SaveCheckResult. The outcome lives in a lazily created LocalSaveData and is written only when
 * the save system calls OnSave. Stored values from a different app version are dropped on load, so
 * IsABTestingActive holds only for the version that made the check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;

public class WebConfigABTest : ISaveable
{
    /// <summary>
    /// Constructing it reads from SaveGameService.Instance.LocalLoader, so the save service must be
    /// ready before the first access to LocalSave.
    /// </summary>
    private class LocalSaveData
    {
        public LocalSaveData()
        {
            OnLoad(SaveGameService.Instance.LocalLoader);
        }

        public string LastCheckedAppVersion { get; set; }
        public string Url { get; set; }
        public string ConfigName { get; set; }

        private void OnLoad(ILoader loaderLocal)
        {
            LastCheckedAppVersion = loaderLocal.LoadItem("WebConfigABTest.LastCheckedAppVersion", string.Empty);
            // A stored URL and name count only for the app version that fetched them; after an
            // update both start empty.
            if (string.Equals(LastCheckedAppVersion, Game.ApplicationVersionShort))
            {
                Url = loaderLocal.LoadItem("WebConfigABTest.Url", string.Empty);
                ConfigName = loaderLocal.LoadItem("WebConfigABTest.ConfigName", string.Empty);
            }
            else
            {
                Url = string.Empty;
                ConfigName = string.Empty;
            }
        }

        public void OnSave(ISaver saverLocal)
        {
            saverLocal.SaveItem("WebConfigABTest.LastCheckedAppVersion", LastCheckedAppVersion);

            // Empty values are not written, so a check that produced no URL stores only the
            // version.
            if (!string.IsNullOrEmpty(Url))
            {
                saverLocal.SaveItem("WebConfigABTest.Url", Url);
            }
            if (!string.IsNullOrEmpty(ConfigName))
            {
                saverLocal.SaveItem("WebConfigABTest.ConfigName", ConfigName);
            }
        }
    }

    public class WWWRequestData
    {
        /// <summary>
        /// Required.Always makes serialization throw if AppVersion is null.
        /// </summary>
        [JsonProperty(PropertyName = "appVersion", Required = Required.Always)]
        public string AppVersion { get; set; }
    }

    private LocalSaveData LocalSave { get { return LoadLocalSave(); } }

    private const string BackendUrlDev = "https://api.example/dev/ab-config";
    private const string BackendUrlProduction = "https://api.example/prod/ab-config";
    /// <summary>
    /// The GAME_ABTEST_URL environment variable overrides the choice. Otherwise App Store builds
    /// use the production endpoint and other builds the development one.
    /// </summary>
    private string BackendUrl { get { return Environment.GetEnvironmentVariable("GAME_ABTEST_URL") ?? (Game.IsAppStore ? BackendUrlProduction : BackendUrlDev); } }

    public string Url { get { return LocalSave.Url; } }
    public string ConfigName { get { return LocalSave.ConfigName; } }
    /// <summary>
    /// Example: a check under version 1.2 that saved a URL is active in 1.2. After updating to 1.3
    /// the version no longer matches, so this reads false until a new check.
    /// </summary>
    public bool IsABTestingActive { get { return !string.IsNullOrEmpty(LocalSave.Url) && string.Equals(LocalSave.LastCheckedAppVersion, Game.ApplicationVersionShort); } }

    public static readonly WebConfigABTest Instance = new WebConfigABTest();

    /// <summary>
    /// The roll happens on each read, so reading it twice can give different answers.
    /// </summary>
    public bool NeedRequestABConfigUrl
    {
        get
        {
            if (!Game.IsAppStore)
                return false;

            if (WebConfigParams.Instance.WebConfigABTestChance == 0)
                return false;

            if (!SaveGame.SaveGameService.Instance.IsFirstLaunch)
            {
                Debug.Log("NeedRequestABConfigUrl, not first launch");
                return false;
            }

            float chance = WebConfigParams.Instance.WebConfigABTestChance;
            // Chance is a percentage: with 25, a draw from 0 to 100 below 25 requests, about one
            // first launch in four.
            bool result = chance > UnityEngine.Random.Range(0f, 100f);
            Debug.LogFormat("NeedRequestABConfigUrl, chance is {0}%, {1}", chance, result ? "need request" : "no need to request");
            return result;
        }
    }

    private WebConfigABTest() { }

    void ISaveable.CleanupBeforeOnLoad()
    {
    }

    /// <summary>
    /// Builds the local data if LocalSave has not done so already; nothing is read from the server
    /// loader.
    /// </summary>
    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        LoadLocalSave();
    }

    private LocalSaveData localSave;
    private LocalSaveData LoadLocalSave()
    {
        return localSave ?? (localSave = new LocalSaveData());
    }

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        LocalSave.OnSave(saverLocal);
    }

    /// <summary>
    /// Passing post data makes WWW send a POST with the JSON body {"appVersion": ...}. Every
    /// failure path (transport error, unparsable body, missing fields) still calls
    /// SaveCheckResult(null). That records the check for this version with an empty URL, so
    /// IsABTestingActive stays false.
    /// </summary>
    public IEnumerator CoRequestABTestingConfigUrl()
    {
        WWWRequestData requestData = new WWWRequestData { AppVersion = Game.ApplicationVersionShort };
        string request = JsonConvert.SerializeObject(requestData);
        byte[] postData = System.Text.Encoding.UTF8.GetBytes(request);

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");

        WWW www = new WWW(BackendUrl, postData, headers);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogWarningFormat("CoRequestABTestingConfigUrl www error: {0}; text: {1}", www.error, www.text);
            www.Dispose();
            SaveCheckResult(null);
            yield break;
        }

        byte[] bytes = www.bytes;
        www.Dispose();

        JObject json;
        try
        {
            string jsonString = System.Text.Encoding.UTF8.GetString(bytes);
            json = JObject.Parse(jsonString);
        }
        catch (Exception ex)
        {
            Debug.LogWarning("CoRequestABTestingConfigUrl exception: " + ex);
            SaveCheckResult(null);
            yield break;
        }

        string url;
        string configName;
        if (!ParseJson(json, out url, out configName))
        {
            SaveCheckResult(null);
            yield break;
        }

        SaveCheckResult(url, configName);
    }

    /// <summary>
    /// Both url and name must be JSON strings. A missing or non-string field returns false, and url
    /// may already be filled when name fails.
    /// </summary>
    private bool ParseJson(JObject json, out string url, out string configName)
    {
        url = null;
        configName = null;

        JToken token;
        if (json.TryGetValue("url", out token) && token.Type == JTokenType.String)
        {
            url = token.ToString();
        }
        else
        {
            Debug.LogWarning("CoRequestABTestingConfigUrl, failed to parse json, url");
            return false;
        }

        if (json.TryGetValue("name", out token) && token.Type == JTokenType.String)
        {
            configName = token.ToString();
        }
        else
        {
            Debug.LogWarning("CoRequestABTestingConfigUrl, failed to parse json, name");
            return false;
        }

        Debug.LogFormat("CoRequestABTestingConfigUrl ok, url={0}, name={1}", url, configName);
        return true;
    }

    /// <summary>
    /// Changes only the in-memory data; nothing persists until ISaveable.OnSave runs. The version
    /// stamp is always set, marking this version as checked.
    /// </summary>
    private void SaveCheckResult(string url, string configName = null)
    {
        LocalSave.Url = url;
        LocalSave.ConfigName = configName;
        LocalSave.LastCheckedAppVersion = Game.ApplicationVersionShort;
    }
}
