/*
 * Keeps the active language's translations in memory and stores the chosen language code in the
 * local save. The language comes from the saved value or, without one, from the device language.
 * LoadLanguage fills currentDict from a JSON resource in which each key maps to an object of
 * per-language strings. Lookups, prefix queries and loading tips all read that one dictionary, so
 * Init must run before any translated text is available.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;

public class LocalizationManager: ISaveable
{
    /// <summary>
    /// Holds the saved language. Its constructor reads the value from the local save service at
    /// once, so creating the object loads the setting.
    /// </summary>
    private class LocalSaveData
    {
        public LocalSaveData()
        {
            OnLoad(SaveGameService.Instance.LocalLoader);
        }

        public LocalizationManager.LanguageCode CurrentLanguage { get; set; }

        private void OnLoad(ILoader loaderLocal)
        {
            string str;
            // A stored name is parsed back into the enum. With no stored value, the device
            // language is used.
            if (loaderLocal.LoadItem("LocalizationManager.CurrentLanguage", out str, null))
                CurrentLanguage = (LocalizationManager.LanguageCode)Enum.Parse(typeof(LocalizationManager.LanguageCode), str);
            else
                CurrentLanguage = LocalizationManager.GetDefaultLanguage();
        }

        public void OnSave(ISaver saverLocal)
        {
            saverLocal.SaveItem("LocalizationManager.CurrentLanguage", CurrentLanguage.ToString());
        }
    }

    /// <summary>
    /// Language and LanguageCode share the numeric values 0 to 6. The casts in CurrentLanguage,
    /// CurrentLanguageCode and LoadLanguageFromAsset depend on this, and Portuguese maps to the
    /// code br.
    /// </summary>
    public enum Language
    {
        None = -1,
        English = 0,
        French = 1,
        German = 2,
        Italian = 3,
        Portuguese = 4,
        Russian = 5,
        Chinese = 6,
        Count = 7,
    }

    public enum LanguageCode
    {
        en,
        fr,
        de,
        it,
        br,
        ru,
        zh,
        Count,
    }

    /// <summary>
    /// Display names are indexed by LanguageCode value, so the entry order must match that enum.
    /// </summary>
    private static readonly string[] LanguageNames = new string[7]
    {
    "English",
    "Fran\u00E7ais",
    "Deutsch",
    "Italiano",
    "Português",
    "Русский",
    "中国"
    };
    private static LocalizationManager instance = new LocalizationManager();
    private LocalizationManager.LocalSaveData localSave;
    private Dictionary<string, string> currentDict = new Dictionary<string, string>();

    private LocalizationManager()
    {
    }

    public static LocalizationManager Instance
    {
        get
        {
            return LocalizationManager.instance;
        }
    }

    /// <summary>
    /// Created on first access, so reading it before OnLoad still loads the saved setting.
    /// </summary>
    private LocalizationManager.LocalSaveData LocalSave
    {
        get
        {
            return this.LoadLocalSave();
        }
    }

    public LocalizationManager.Language CurrentLanguage
    {
        get
        {
            return (LocalizationManager.Language)this.LocalSave.CurrentLanguage;
        }
        set
        {
            // Changing the language rebuilds the dictionary and font library immediately, and
            // setting the same value does nothing. The new value reaches the save only when OnSave
            // runs.
            LocalizationManager.LanguageCode currentLanguage = (LocalizationManager.LanguageCode)value;
            if (this.LocalSave.CurrentLanguage == currentLanguage)
                return;
            this.LocalSave.CurrentLanguage = currentLanguage;
            this.LoadLanguage(value);
        }
    }

    public LocalizationManager.LanguageCode CurrentLanguageCode
    {
        get
        {
            return (LocalizationManager.LanguageCode)this.CurrentLanguage;
        }
    }

    private static LocalizationManager.LanguageCode GetDefaultLanguage()
    {
        // Any system language not listed falls back to English.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.French:
                return LocalizationManager.LanguageCode.fr;
            case SystemLanguage.German:
                return LocalizationManager.LanguageCode.de;
            case SystemLanguage.Italian:
                return LocalizationManager.LanguageCode.it;
            case SystemLanguage.Portuguese:
                return LocalizationManager.LanguageCode.br;
            case SystemLanguage.Russian:
                return LocalizationManager.LanguageCode.ru;
            case SystemLanguage.Chinese:
                return LocalizationManager.LanguageCode.zh;
            default:
                return LocalizationManager.LanguageCode.en;
        }
    }

    public void Init()
    {
        this.LoadLanguage(this.CurrentLanguage);
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
    }

    void SaveGame.ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        this.LoadLocalSave();
    }

    private LocalizationManager.LocalSaveData LoadLocalSave()
    {
        return this.localSave ?? (this.localSave = new LocalizationManager.LocalSaveData());
    }

    void SaveGame.ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        this.LocalSave.OnSave(saverLocal);
    }

    public string GetLanguageText(LocalizationManager.LanguageCode code)
    {
        return LocalizationManager.LanguageNames[(int)code];
    }

    public string Get(string key)
    {
        string str;
        if (this.currentDict.TryGetValue(key, out str))
            return str;
        Debug.LogError((object)("translation not found for key: " + key));
        // Missing keys are logged and the key itself is returned, so a gap shows as raw key text
        // instead of throwing.
        return key;
    }

    public string[] GetSplit(string key)
    {
        // Splits around the placeholder together with its surrounding spaces. "Win {0} coins"
        // gives ["Win", "coins"], and text without that pattern comes back as one element.
        return this.Get(key).Split(new string[1] { " {0} " }, StringSplitOptions.RemoveEmptyEntries);
    }

    public bool Contains(string key)
    {
        return this.currentDict.ContainsKey(key);
    }

    /// <summary>
    /// Collects values whose keys start with tip.loading. The order of the result is the
    /// dictionary's enumeration order.
    /// </summary>
    public List<string> GetLoadingTips()
    {
        List<string> stringList = new List<string>();
        using (Dictionary<string, string>.Enumerator enumerator = this.currentDict.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, string> current = enumerator.Current;
                if (current.Key.StartsWith("tip.loading."))
                    stringList.Add(current.Value);
            }
        }
        return stringList;
    }

    /// <summary>
    /// A plain prefix match, so a group of "shop" would also count keys starting with "shopping".
    /// </summary>
    public int GetGroupCount(string group)
    {
        int num = 0;
        using (Dictionary<string, string>.Enumerator enumerator = this.currentDict.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                if (enumerator.Current.Key.StartsWith(group))
                    ++num;
            }
        }
        return num;
    }

    public string[] GetGroupKeys(string group)
    {
        List<string> stringList = new List<string>();
        using (Dictionary<string, string>.Enumerator enumerator = this.currentDict.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, string> current = enumerator.Current;
                if (current.Key.StartsWith(group))
                    stringList.Add(current.Key);
            }
        }
        return stringList.ToArray();
    }

    private void LoadLanguage(LocalizationManager.Language language)
    {
        TextAsset textAsset = Resources.Load("localization") as TextAsset;
        // If the resource is missing, the previous dictionary and font library stay as they were.
        if ((UnityEngine.Object)textAsset == (UnityEngine.Object)null)
        {
            Debug.LogError((object)"Cannot open localization");
        }
        else
        {
            this.LoadLanguageFromAsset(language, textAsset);
            // The font library is switched to match the new code. The asset is unloaded because
            // only the parsed dictionary is kept.
            Game.Instance.FontsController.CurrentLibrary = FontsController.GetLibraryByCode(this.CurrentLanguageCode);
            Resources.UnloadAsset((UnityEngine.Object)textAsset);
        }
    }

    /// <summary>
    /// Expects {"menu.play": {"en": "Play", "fr": "Jouer"}}, and loading French stores
    /// currentDict["menu.play"] = "Jouer". A parse failure returns before Clear, keeping the old
    /// table. Entries that are not objects or lack a string for this language are logged and
    /// skipped, so Get later returns their key.
    /// </summary>
    private void LoadLanguageFromAsset(LocalizationManager.Language language, TextAsset asset)
    {
        JObject root;
        try
        {
            root = JObject.Parse(asset.text);
        }
        catch (Exception ex)
        {
            Debug.LogError((object)("Cannot open localization: " + (object)ex));
            return;
        }
        this.currentDict.Clear();
        string key = ((LocalizationManager.LanguageCode)language).ToString();
        using (IEnumerator<KeyValuePair<string, JToken>> enumerator = root.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, JToken> current = enumerator.Current;
                string entryKey = current.Key;
                JToken entry = current.Value;
                if (entry.Type != JTokenType.Object)
                    Debug.LogError((object)"Localization parse error, object expected");
                else
                {
                    JToken translation;
                    ((JObject)entry).TryGetValue(key, out translation);
                    if (translation == null || translation.Type != JTokenType.String)
                        Debug.LogError((object)"Localization parse error, string expected");
                    else
                        this.currentDict[entryKey] = (string)((JValue)translation).Value;
                }
            }
        }
    }
}
