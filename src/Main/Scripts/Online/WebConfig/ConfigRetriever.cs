/*
 * Loads a JSON configuration from one of several sources and exposes it both as a JObject and as a
 * dictionary. Create picks a subclass from Options.Location. Each subclass implements Retrieve,
 * fills Json and reports a RetrieveResult through the callback. Bytes or streams go through
 * GetJsonFromStream, which for encrypted input decrypts, then gunzips, then parses UTF-8 JSON.
 * Parse errors are logged and become a null Json instead of an exception, so callers judge success
 * by Json being non-null.
 */
using System;
using UnityEngine;
using System.Text;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebConfig
{
    public abstract class ConfigRetriever
    {
        public Options CurrentOptions { get; private set; }

        public JObject Json { get; protected set; }

        private Dictionary<string, object> dictionary;
        /// <summary>
        /// Built from Json on first read and cached. While Json is null the result is null and is
        /// not cached, so a later read after Json is set builds it. Once built, it does not follow
        /// later changes to Json.
        /// </summary>
        public Dictionary<string, object> Dictionary
        {
            get
            {
                return dictionary ?? (dictionary = GetDictionary(Json));
            }
        }

        /// <summary>
        /// Download progress for sources that have one; the asset and file sources report 0.
        /// </summary>
        public abstract float Progress { get; }

        /// <summary>
        /// Throws InvalidOperationException for any Location value outside the three handled cases.
        /// </summary>
        public static ConfigRetriever Create(Options options)
        {
            switch (options.Location)
            {
                case Options.LocationEnum.Web:
                    return new ConfigRetrieverWeb(options);
                case Options.LocationEnum.File:
                    return new ConfigRetrieverFile(options);
                case Options.LocationEnum.Asset:
                    return new ConfigRetrieverAsset(options);
                default:
                    throw new System.InvalidOperationException(options.Location.ToString());
            }
        }

        protected ConfigRetriever(Options options)
        {
            CurrentOptions = options;
        }

        /// <summary>
        /// Each implementation shown invokes onComplete exactly once, reporting Success only when
        /// Json ended up non-null.
        /// </summary>
        public abstract void Retrieve(System.Action<RetrieveResult> onComplete);

        public enum RetrieveResult
        {
            Timeout,
            Success,
            Failed,
            NotFound,
        }

        /// <summary>
        /// Wraps the bytes in a MemoryStream; any exception is logged and yields null.
        /// </summary>
        protected JObject GetJsonFromBytes(byte[] bytes, bool isCrypted)
        {
            try
            {
                JObject json = null;
                using (var memory = new MemoryStream(bytes))
                {
                    json = GetJsonFromStream(memory, isCrypted);
                }
                return json;
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("GetJsonFromBytes error: " + ex.Message);
                return null;
            }
        }

        protected JObject GetJsonFromStream(Stream stream, bool isCrypted)
        {
            return isCrypted ? GetJsonFromCryptedStream(stream) : GetJsonFromUncryptedStream(stream);
        }

        private const ulong seed = 60689136ul;

        /// <summary>
        /// Order matters: the stream is decrypted first and the plaintext is gzip data, so
        /// GZipInputStream reads from cryptStream. IsStreamOwner is false, so disposing the gzip
        /// reader leaves closing cryptStream to its own using block.
        /// </summary>
        private JObject GetJsonFromCryptedStream(Stream cryptedStream)
        {
            JObject json = null;
            try
            {
                using (Stream cryptStream = new Crypt.CryptStream(cryptedStream, Crypt.CryptMode.Decrypt, seed))
                {
                    using (var gzip = new GZipInputStream(cryptStream) { IsStreamOwner = false })
                    {
                        json = GetJsonFromUncryptedStream(gzip);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("GetJsonFromCryptedStream error: " + ex.Message);
            }

            return json;
        }

        private JObject GetJsonFromUncryptedStream(Stream uncryptedStream)
        {
            JObject json = null;
            try
            {
                using (var sw = new StreamReader(uncryptedStream, Encoding.UTF8))
                using (JsonReader jsonReader = new JsonTextReader(sw))
                {
                    // A top-level JSON array or plain value fails the JObject cast; the exception
                    // is caught below and null is returned.
                    json = (JObject)JToken.ReadFrom(jsonReader);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("GetJsonFromUncryptedStream error: " + ex.Message);
            }
            return json;
        }

        /// <summary>
        /// Converts only one level: top-level nested objects become Dictionary&lt;string,
        /// object&gt;, while deeper objects, arrays and primitives stay as Json.NET produced them.
        /// Example: {"a":1,"b":{"c":{"d":2}}} gives a→1 and b→a dictionary whose c is still a
        /// JObject. Any exception discards the whole result and returns null.
        /// </summary>
        private Dictionary<string, object> GetDictionary(JObject json)
        {
            if (json == null) return null;

            var jsonDic = json.ToObject<Dictionary<string, object>>();
            var result = new Dictionary<string, object>();
            foreach (var item in jsonDic)
            {
                try
                {
                    if (item.Value is JObject)
                    {
                        var value = ((JObject)item.Value).ToObject<Dictionary<string, object>>();
                        result.Add(item.Key, value);
                    }
                    else
                    {
                        result.Add(item.Key, item.Value);
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.LogWarning("GetDictionary " + ex);
                    return null;
                }
            }
            return result;
        }
    }
}
