/*
 * Downloads the configuration over HTTP with Unity's WWW, running the download and a timeout
 * watchdog as coroutines on Game.Instance. The two coroutines share the www field: the watchdog
 * disposes it and sets it to null when the deadline passes, and CoRetrieve reads a null www as a
 * timeout. The downloaded bytes are kept in WWWBytes and parsed like the other sources. Plain JSON
 * has its object keys sorted before success is reported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebConfig
{
    public class ConfigRetrieverWeb : ConfigRetriever
    {
        private WWW www;
        public byte[] WWWBytes { get; private set; }

        public override float Progress { get { return www != null ? www.progress : 0; } }

        public ConfigRetrieverWeb(Options options) : base(options)
        {
  
        }

        public override void Retrieve(Action<RetrieveResult> onComplete)
        {
            // www stays set after a finished download and is cleared only by a timeout, so a
            // second Retrieve on the same instance throws unless the first one timed out.
            if (www != null)
            {
                throw new System.InvalidOperationException("www != null");
            }
            Game.Instance.StartCoroutine(CoRetrieve(onComplete));
        }

        private IEnumerator CoRetrieve(Action<RetrieveResult> onComplete)
        {
            www = new WWW(CurrentOptions.Address);

            Coroutine timeoutCoroutine = Game.Instance.StartCoroutine(CoTimeout());

            yield return www;
            // Stops the watchdog once the download returns, so it cannot dispose a finished
            // request.
            Game.Instance.StopCoroutine(timeoutCoroutine);

            if (www == null)
            {
                onComplete(RetrieveResult.Timeout);
                yield break;
            }

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogWarning("failed to load online config, error: " + www.error);
                onComplete(RetrieveResult.Failed);
                yield break;
            }

            WWWBytes = www.bytes;
            Json = GetJsonFromBytes(WWWBytes, CurrentOptions.IsCrypted);
            // Encrypted configurations are not re-sorted; only plain JSON gets its keys put in
            // order.
            if (!CurrentOptions.IsCrypted && Json != null) Json = SortJson(Json);
            onComplete(Json != null ? RetrieveResult.Success : RetrieveResult.Failed);
        }

        private IEnumerator CoTimeout()
        {
            // Example: a DownloadTimeout of 10 s waits 10 seconds of scaled game time, since
            // WaitForSeconds follows Time.timeScale.
            yield return new WaitForSeconds((float)CurrentOptions.DownloadTimeout.TotalSeconds);

            if (www != null && !www.isDone)
            {
                Debug.LogWarning("config loading timed out");
                www.Dispose();
                www = null;
            }
        }

        /// <summary>
        /// Rebuilds the object with keys in List.Sort order using the default string comparer,
        /// recursing into nested objects but not into arrays. Example: {"b":1,"a":{"d":2,"c":3}}
        /// becomes {"a":{"c":3,"d":2},"b":1}.
        /// </summary>
        private JObject SortJson(JObject json)
        {
            IDictionary<string, JToken> d = json;
            var sortedKeys = new List<string>(d.Keys);
            sortedKeys.Sort();
            json = new JObject();
            foreach(string key in sortedKeys)
            {
                var jtoken = d[key];
                if (jtoken.Type == JTokenType.Object)
                {
                    jtoken = SortJson((JObject)jtoken);
                }
                json.Add(key, jtoken);
            }
            return json;
        }
    }
}
