/*
 * Builds a save game as an in-memory JSON tree and writes it to the persistent data folder. The
 * SaveItem overloads write named values into the current object, and EnterSubtree and LeaveSubtree
 * move that current object down and up inside the tree rooted at savedataRoot. SaveToStorage
 * writes the whole tree: optionally as indented plain JSON, and then as JSON that is
 * gzip-compressed and passed through CryptStream with XorKey. It then empties the tree and resets
 * the cursor to the root, so each save starts from nothing.
 */
using System;
using System.IO;
using Crypt;
using ICSharpCode.SharpZipLib.GZip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SaveGame
{
    public class SaveGameJsonSaver : ISaver
    {
        /// <summary>
        /// Returned through SaverVersion; the current file name carries the same number.
        /// </summary>
        public const int Version = 14600;

        public const string Filename = "14600.sav";
        public const string JsonFilename = "data.json";
        public const uint XorKey = 3270169610;

        /// <summary>
        /// Root of the tree that gets written; JsonObject returns this, never the cursor.
        /// </summary>
        private JObject savedataRoot = new JObject();
        /// <summary>
        /// Cursor: the object that SaveItem writes into, moved by EnterSubtree and LeaveSubtree.
        /// </summary>
        private JObject savedata;

        public JObject JsonObject
        {
            get
            {
                return this.savedataRoot;
            }
        }


        public SaveGameJsonSaver()
        {
            this.savedata = this.savedataRoot;
        }


        public int SaverVersion { get { return Version; } }

        public void SaveItem(string itemName, int i)
        {
            _NameCheck(itemName);
            // Indexer assignment replaces any earlier value under the same name, so saving a name
            // twice keeps only the last value.
            savedata[itemName] = i;
        }

        public void SaveItem(string itemName, DateTime value)
        {
            _NameCheck(itemName);
            // Stored as the long from ToBinary, so reading it back needs DateTime.FromBinary to
            // restore both ticks and kind.
            savedata[itemName] = value.ToBinary();
        }

        public void SaveItem(string itemName, TimeSpan value)
        {
            _NameCheck(itemName);
            // Stored as a raw tick count (long), not as a formatted string.
            savedata[itemName] = value.Ticks;
        }

        public void SaveItem(string itemName, float value)
        {
            _NameCheck(itemName);
            savedata[itemName] = value;
        }

        public void SaveItem(string itemName, bool value)
        {
            _NameCheck(itemName);
            savedata[itemName] = value;
        }

        public void SaveItem(string itemName, long value)
        {
            _NameCheck(itemName);
            savedata[itemName] = value;
        }

        public void SaveItem(string itemName, ulong value)
        {
            _NameCheck(itemName);
            savedata[itemName] = value;
        }

        public void SaveItem(string itemName, string value)
        {
            _NameCheck(itemName);
            savedata[itemName] = value;
        }

        public void SaveItem(string itemName, JObject value)
        {
            _NameCheck(itemName);
            savedata[itemName] = value;
        }

        public void SaveItem(string itemName, JArray value)
        {
            _NameCheck(itemName);
            savedata[itemName] = value;
        }

        /// <summary>
        /// Always ends by clearing the tree, even when writing failed, so anything not written is
        /// lost and the next save starts empty at the root.
        /// </summary>
        public void SaveToStorage()
        {
            var isSavingPlainJson = DebugDefines.IsSavingPlainJson;

            if (isSavingPlainJson)
            {
                try
                {
                    // The existing file is opened only to log its size before FileMode.Create
                    // truncates it.
                    var fileExists = File.Exists(Path.Combine(Application.persistentDataPath, JsonFilename));
                    if (fileExists)
                    {
                        using (var file = File.OpenRead(Path.Combine(Application.persistentDataPath, JsonFilename)))
                        {
                            Debug.Log(string.Format("overwriting file {0} ({1} bytes)... ", JsonFilename, file.Length));
                        }
                    }
                    else
                    {
                        Debug.Log(string.Format("creating new file {0}... ", JsonFilename));
                    }
                    using (var file = File.Open(Path.Combine(Application.persistentDataPath, JsonFilename), FileMode.Create))
                    {
                        using (TextWriter text = new StreamWriter(file))
                        {
                            using (JsonWriter writer = new JsonTextWriter(text) { Formatting = Formatting.Indented })
                            {
                                savedataRoot.WriteTo(writer);
                                // Flushing pushes the buffered text into the file stream so the
                                // logged length includes what was just written.
                                writer.Flush();

                                Debug.Log(string.Format("written file {0} ({1} bytes)", JsonFilename, file.Length));
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    Debug.LogError(string.Format("FAILED to write file {0}\n{1}", JsonFilename, exc));
                }
            }

            // The compressed file is written whether or not the plain JSON write succeeded;
            // exceptions are logged, never rethrown.
            try
            {
                var fileExists = File.Exists(Path.Combine(Application.persistentDataPath, Filename));
                if (fileExists)
                {
                    using (var file = File.OpenRead(Path.Combine(Application.persistentDataPath, Filename)))
                    {
                        Debug.Log(string.Format("overwriting file {0} ({1} bytes)... ", Filename, file.Length));
                    }
                }
                else
                {
                    Debug.Log(string.Format("creating new file {0}... ", Filename));
                }
                using (var file = File.Open(Path.Combine(Application.persistentDataPath, Filename), FileMode.Create))
                {
                    // Data flows JSON writer, then StreamWriter, then gzip, then CryptStream, then
                    // file, so a reader must decrypt first and then decompress.
                    using (var cryptStream = new CryptStream(file, CryptMode.Crypt, XorKey))
                    {
                        using (var gzipOutputStream = new GZipOutputStream(cryptStream))
                        {
                            using (TextWriter text = new StreamWriter(gzipOutputStream))
                            {
                                using (JsonWriter writer = new JsonTextWriter(text))
                                {
                                    // The gzip stream must not close cryptStream when disposed;
                                    // that stream's own using block disposes it. Level 9 asks for
                                    // the strongest compression.
                                    gzipOutputStream.IsStreamOwner = false;
                                    gzipOutputStream.SetLevel(9);
                                    savedataRoot.WriteTo(writer);
                                }
                            }
                        }
                    }
                    // Logged after the inner writers are disposed, so the compressed data has been
                    // finished before the length is read.
                    Debug.Log(string.Format("written file {0} ({1} bytes)", Filename, file.Length));
                }

                if (DebugDefines.IsSyncDebug)
                {
                    Debug.Log(savedataRoot);
                }
            }
            catch (Exception exc)
            {
                Debug.LogError(string.Format("FAILED to write file {0}\n{1}", Filename, exc));
            }

            // Clears the root and puts the cursor back on it, which also drops any subtree still
            // entered.
            savedataRoot.RemoveAll();
            savedata = savedataRoot;
        }


        /// <summary>
        /// A null name leaves the cursor where it is. With no index, it enters the named child
        /// object, creating it if absent. With an index, it gets or creates the named array. An
        /// index equal to Count appends a new object, and a smaller index reuses the existing
        /// element. For a two-element array, index 2 appends a third element, while index 5 returns
        /// without moving the cursor.
        /// </summary>
        public void EnterSubtree(string itemName, int arrayElement = -1)
        {
            if (itemName == null)
            {
                return;
            }
            if (arrayElement >= 0)
            {
                JArray array;
                var arrayToken = savedata[itemName];
                if (arrayToken == null)
                {
                    array = new JArray();
                    savedata.Add(itemName, array);
                }
                else
                {
                    // The cast throws InvalidCastException if the name already holds a non-array
                    // value; the same applies to the JObject casts below.
                    array = (JArray)arrayToken;
                }
                JObject element;
                if (arrayElement == array.Count)
                {
                    element = new JObject();
                    array.Add(element);
                }
                else if (arrayElement < array.Count)
                {
                    var elementToken = array[arrayElement];
                    element = (JObject)elementToken;
                }
                else
                {
                    return;
                }
                savedata = element;
            }
            else
            {
                var objToken = savedata[itemName];
                if (objToken != null)
                {
                    savedata = (JObject)objToken;
                }
                else
                {
                    var newObj = new JObject();
                    savedata.Add(itemName, newObj);
                    savedata = newObj;
                }
            }
        }

        /// <summary>
        /// An object stored under a name has a JProperty parent, and that property's parent is the
        /// containing object. An array element's parent is the JArray, whose parent is a JProperty,
        /// whose parent is the object, hence the two steps. At the root, Parent is null, so each
        /// call must match an EnterSubtree that actually moved the cursor.
        /// </summary>
        public void LeaveSubtree()
        {
            JContainer up = savedata.Parent;
            if (up.Type == JTokenType.Property)
            {
                up = up.Parent;
                savedata = (JObject)up;
            }
            else
            {
                up = up.Parent;
                up = up.Parent;
                savedata = (JObject)up;
            }
        }


        private void _NameCheck(string itemName)
        {
        }
    }
}
