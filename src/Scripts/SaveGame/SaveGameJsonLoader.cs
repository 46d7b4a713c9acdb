using System;
using System.Collections.Generic;
using System.IO;
using Crypt;
using ICSharpCode.SharpZipLib.GZip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using File = System.IO.File;

namespace SaveGame
{
    public class SaveGameJsonLoader : ILoader
    {
        /// <summary>
        /// Reported by LoaderVersion and used by FromJsonObject to build its file name.
        /// </summary>
        public const int VERSION = 14600;

        /// <summary>
        /// File name relative to Application.persistentDataPath, read when plain-JSON loading is
        /// off.
        /// </summary>
        private string cryptedFileName;
        /// <summary>
        /// Top of the parsed document, replaced on every successful load.
        /// </summary>
        private JObject loadedDataRoot;
        /// <summary>
        /// Object that every LoadItem reads from; it starts at the root and EnterSubtree and
        /// LeaveSubtree move it.
        /// </summary>
        private JObject loadedData;
        private readonly Stack<JObject> skippedParents = new Stack<JObject>();

        /// <summary>
        /// Stores versionToLoad unchanged as LoadedVersion, so it may differ from LoaderVersion; no
        /// file is read until LoadFromStorage.
        /// </summary>
        public SaveGameJsonLoader(int versionToLoad = VERSION, string cryptedFileName = "14600.sav")
        {
            this.cryptedFileName = cryptedFileName;
            LoadedVersion = versionToLoad;
        }

        public int LoaderVersion { get { return VERSION; } }
        public int LoadedVersion { get; private set; }

        public static SaveGameJsonLoader FromJsonObject(JObject obj)
        {
            // VERSION+".sav" concatenates to "14600.sav". The object is used as both root and
            // current position without reading storage.
            var loader = new SaveGameJsonLoader(VERSION, VERSION+".sav");
            loader.loadedDataRoot = loader.loadedData = obj;
            return loader;
        }


        public bool LoadItem(string itemName, out int value, int defaultValue)
        {
            // The JObject indexer gives null for an absent key, which skips straight to the
            // default.
            var tok = loadedData [itemName];
            if (tok != null)
            {
                try
                {
                    // The explicit conversion throws for a value it cannot turn into an int. The
                    // catch turns that into the default with a false return, so false means either
                    // absent or unreadable.
                    value = (int)tok;
                    return true;
                }
                catch (Exception)
                {
                }
            }
            value = defaultValue;
            return false;
        }

        public bool LoadItem(string itemName, out DateTime value, DateTime defaultValue)
        {
            var tok = loadedData [itemName];
            if (tok != null)
            {
                try
                {
                    // The long is read as DateTime binary form, which carries the Kind along with
                    // the ticks.
                    value = DateTime.FromBinary((long)tok);
                    return true;
                }
                catch (Exception)
                {
                }
            }
            value = defaultValue;
            return false;
        }
            
        public bool LoadItem(string itemName, out TimeSpan value, TimeSpan defaultValue)
        {
            var tok = loadedData [itemName];
            if (tok != null)
            {
                try
                {
                    // The value counts 100-nanosecond ticks, so 10000000 becomes one second.
                    value = TimeSpan.FromTicks((long)tok);
                    return true;
                }
                catch (Exception)
                {
                }
            }
            value = defaultValue;
            return false;
        }

        public bool LoadItem(string itemName, out float value, float defaultValue)
        {
            var tok = loadedData [itemName];
            if (tok != null)
            {
                try
                {
                    value = (float)tok;
                    return true;
                }
                catch (Exception)
                {
                }
            }
            value = defaultValue;
            return false;
        }

        public bool LoadItem(string itemName, out bool value, bool defaultValue)
        {
            var tok = loadedData [itemName];
            if (tok != null)
            {
                try
                {
                    value = (bool)tok;
                    return true;
                }
                catch (Exception)
                {
                }
            }
            value = defaultValue;
            return false;
        }

        public bool LoadItem(string itemName, out long value, long defaultValue)
        {
            var tok = loadedData [itemName];
            if(tok != null)
            {
                try
                {
                    value = (long)tok;
                    return true;
                }
                catch (Exception)
                {
                }
            }
            value = defaultValue;
            return false;
        }

        public bool LoadItem(string itemName, out ulong value, ulong defaultValue)
        {
            var tok = loadedData [itemName];
            if(tok != null)
            {
                try
                {
                    value = (ulong)tok;
                    return true;
                }
                catch (Exception)
                {
                }
            }
            value = defaultValue;
            return false;
        }

        public bool LoadItem(string itemName, out string value, string defaultValue)
        {
            var tok = loadedData [itemName];
            if(tok != null)
            {
                try
                {
                    // A string conversion accepts more token kinds than the numeric casts, so a
                    // present key usually returns true here.
                    value = (string)tok;
                    return true;
                }
                catch (Exception)
                {
                }
            }
            value = defaultValue;
            return false;
        }
            
        public bool LoadItem(string itemName, out JObject value, JObject defaultValue)
        {
            var tok = loadedData [itemName];
            if (tok != null)
            {
                // A JSON null counts as present: value becomes null and the method returns true.
                // This lets callers tell a stored null apart from a missing key, which returns the
                // default and false.
                if (tok.Type == JTokenType.Null)
                {
                    value = null;
                    return true;
                }
                try
                {
                    // Reference cast; an array or scalar under this key throws and falls through
                    // to the default.
                    value = (JObject)tok;
                    return true;
                }
                catch (Exception)
                {
                }
            }
            value = defaultValue;
            return false;
        }

        public bool LoadItem(string itemName, out JArray value, JArray defaultValue)
        {
            var tok = loadedData [itemName];
            if (tok != null)
            {
                if (tok.Type == JTokenType.Null)
                {
                    value = null;
                    return true;
                }
                try
                {
                    value = (JArray)tok;
                    return true;
                }
                catch (Exception)
                {
                }
            }
            value = defaultValue;
            return false;
        }


        /// <summary>
        /// Returns true only when a file exists and parses to a top-level JSON object. Failures are
        /// logged and give false, leaving the previous tree in place.
        /// </summary>
        public bool LoadFromStorage()
        {
            Debug.Log("LoadFromStorage, ");

            var isLoadingPlainJson = DebugDefines.IsLoadingPlainJson;

            if (isLoadingPlainJson)
            {
                var filename = SaveGameJsonSaver.JsonFilename;
                try
                {
                    // An exception from the existence check is only logged, and the read below is
                    // still attempted.
                    if (!File.Exists(Path.Combine(Application.persistentDataPath, filename)))
                    {
                        Debug.Log(string.Format("plain json file {0} not found", filename));
                        return false;
                    }
                }
                catch (Exception exc)
                {
                    Debug.Log(exc);
                }
                try
                {
                    using (var file = File.OpenRead(Path.Combine(Application.persistentDataPath, filename)))
                    {
                        Debug.Log(string.Format("opened plain json save file {0} ({1} bytes), ", filename, file.Length));
                        using (TextReader text = new StreamReader(file))
                        {
                            using (JsonReader reader = new JsonTextReader(text))
                            {
                                // The cast throws if the document's top level is not an object;
                                // the catch below reports it as a failed read.
                                loadedDataRoot = (JObject)JToken.ReadFrom(reader);
                                // Resets the current position to the root, discarding any earlier
                                // subtree navigation.
                                loadedData = loadedDataRoot;
                                Debug.Log("load ok");
                                if (DebugDefines.IsSyncDebug)
                                {
                                    Debug.Log(loadedDataRoot);
                                }
                                return true;
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    Debug.LogError(string.Format("FAILED to read plain json file {0}\n{1}", filename, exc));
                }
            }
            else
            {
                var filename = this.cryptedFileName;
                try
                {
                    // The crypted file name comes from the constructor, unlike the plain file
                    // name, which is fixed by SaveGameJsonSaver.
                    if (!File.Exists(Path.Combine(Application.persistentDataPath, filename)))
                    {
                        Debug.Log(string.Format("crypted file {0} not found", filename));
                        return false;
                    }
                }
                catch (Exception exc)
                {
                    Debug.LogError(exc);
                }
                try
                {
                    using (var file = File.OpenRead(Path.Combine(Application.persistentDataPath, filename)))
                    {
                        Debug.Log(string.Format("opened crypted save file {0} ({1} bytes), ", filename, file.Length));
                        // The read reverses the save's layers from the outside in: the XOR-keyed
                        // decrypt comes first, then gzip, then text and JSON.
                        using (var cryptStream = new CryptStream(file, CryptMode.Decrypt, SaveGameJsonSaver.XorKey))
                        {
                            using (var gzipInputStream = new GZipInputStream(cryptStream))
                            {
                                using (TextReader text = new StreamReader(gzipInputStream))
                                {
                                    using (JsonReader reader = new JsonTextReader(text))
                                    {
                                        // The gzip stream would otherwise close the crypt stream
                                        // it wraps when disposed; the crypt stream's own using
                                        // block disposes it instead.
                                        gzipInputStream.IsStreamOwner = false;
                                        loadedDataRoot = (JObject)JToken.ReadFrom(reader);
                                        loadedData = loadedDataRoot;
                                        Debug.Log("load ok");
                                        if (DebugDefines.IsSyncDebug)
                                        {
                                            Debug.Log(loadedDataRoot);
                                        }
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    Debug.LogError(string.Format("FAILED to read crypted file {0}\n{1}", filename, exc));
                }
            }

            return false;
        }


        /// <summary>
        /// A non-negative arrayElement selects that index of an array stored under itemName;
        /// otherwise itemName must name a child object. For example, ("items", 2) enters the third
        /// array entry only if the array has at least three entries and that entry is an object.
        /// </summary>
        public void EnterSubtree(string itemName, int arrayElement = -1)
        {
            if (itemName == null)
            {
                EnterMissingSubtree();
                return;
            }
            if (arrayElement >= 0)
            {
                var arrayToken = loadedData[itemName];
                if (arrayToken != null && arrayToken.Type == JTokenType.Array
                    && arrayElement < ((JArray)arrayToken).Count
                    && ((JArray)arrayToken)[arrayElement].Type == JTokenType.Object)
                {
                    // Entering a real child pushes nothing; LeaveSubtree finds the way back
                    // through the token's Parent links instead.
                    loadedData = (JObject)((JArray)arrayToken)[arrayElement];
                    return;
                }
            }
            else
            {
                var objToken = loadedData[itemName];
                if (objToken != null && objToken.Type == JTokenType.Object)
                {
                    loadedData = (JObject)objToken;
                    return;
                }
            }
            // Any shape mismatch ends here: wrong type, index out of range, or a non-object
            // element.
            EnterMissingSubtree();
        }

        private void EnterMissingSubtree()
        {
            // Saves the real position so LeaveSubtree can restore it.
            skippedParents.Push(loadedData);
            // A fresh empty object makes every LoadItem inside return its default, and it has no
            // children, so nested entries are also missing.
            loadedData = new JObject();
        }

        public void LeaveSubtree()
        {
            if (skippedParents.Count > 0)
            {
                loadedData = skippedParents.Pop();
                return;
            }
            // A real child object's parent is either the JProperty that holds it or the JArray it
            // was taken from. Calling this at the root, where Parent is null, throws.
            JContainer up = loadedData.Parent;
            if (up.Type == JTokenType.Property)
            {
                // For an object member, the property's parent is the enclosing object.
                up = up.Parent;
                loadedData = (JObject)up;
            }
            else
            {
                // For an array element, the path goes up from the array to its property and then
                // to the enclosing object.
                up = up.Parent;
                up = up.Parent;
                loadedData = (JObject)up;
            }
        }
    }
}
