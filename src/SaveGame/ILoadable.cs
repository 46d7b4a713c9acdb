/*
 * Defines the save-game contracts: a typed, versioned reader of named values, a matching writer,
 * and the interface objects implement to be saved and loaded. Both the reader and the writer can
 * step into and out of named subtrees. An object saves to, and loads from, a local store and a
 * server store side by side.
 */
using UnityEngine;
using System;
using Newtonsoft.Json.Linq;

namespace SaveGame
{
    public interface ILoader
    {
        int LoaderVersion { get; }
        int LoadedVersion { get; }

        /// <summary>
        /// Each overload reads a named value into the out parameter and takes a fallback of the
        /// same type, returning a bool; the ten types covered are the same ten that ISaver writes.
        /// </summary>
        bool LoadItem(string itemName, out int value, int defaultValue);
        bool LoadItem(string itemName, out DateTime value, DateTime defaultValue);
        bool LoadItem(string itemName, out TimeSpan value, TimeSpan defaultValue);
        bool LoadItem(string itemName, out float value, float defaultValue);
        bool LoadItem(string itemName, out bool value, bool defaultValue);
        bool LoadItem(string itemName, out long value, long defaultValue);
        bool LoadItem(string itemName, out ulong value, ulong defaultValue);
        bool LoadItem(string itemName, out string value, string defaultValue);
        bool LoadItem(string itemName, out JObject value, JObject defaultValue);
        bool LoadItem(string itemName, out JArray value, JArray defaultValue);

        bool LoadFromStorage();

        /// <summary>
        /// arrayElement defaults to -1 when a caller gives only an item name; ISaver declares the
        /// same pair of subtree methods.
        /// </summary>
        void EnterSubtree(string itemName, int arrayElement = -1);
        void LeaveSubtree();
    }

    public interface ISaver
    {
        int SaverVersion { get; }

        void SaveItem(string itemName, int value);
        void SaveItem(string itemName, DateTime value);
        void SaveItem(string itemName, TimeSpan value);
        void SaveItem(string itemName, float value);
        void SaveItem(string itemName, bool value);
        void SaveItem(string itemName, long value);
        void SaveItem(string itemName, ulong value);
        void SaveItem(string itemName, string value);
        void SaveItem(string itemName, JObject value);
        void SaveItem(string itemName, JArray value);

        void SaveToStorage();

        void EnterSubtree(string itemName, int arrayElement = -1);
        void LeaveSubtree();
    }

    public interface ISaveable
    {
        void OnSave(ISaver saverLocal, ISaver saverServer);
        void CleanupBeforeOnLoad();
        void OnLoad(ILoader loaderLocal, ILoader loaderServer);

    }

}
