/*
 * Reads the configuration from a TextAsset in Unity's Resources, treating it as plain UTF-8 JSON
 * and completing before Retrieve returns.
 */
using System;
using UnityEngine;

namespace WebConfig
{
    public class ConfigRetrieverAsset : ConfigRetriever
    {
        public override float Progress { get { return 0; } }

        public ConfigRetrieverAsset(Options options) : base(options)
        {

        }

        public override void Retrieve(Action<RetrieveResult> onComplete)
        {
            // Address is a Resources path; a missing asset, or one that is not a TextAsset, gives
            // null and reports Failed.
            TextAsset resource = Resources.Load(CurrentOptions.Address) as TextAsset;
            if (resource == null)
            {
                Debug.LogWarning("Missing TextAsset 'primarydata'");
                onComplete.Invoke(RetrieveResult.Failed);
                return;
            }

            try
            {
                Json = GetJsonFromBytes(resource.bytes, false);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("ConfigRetrieverAsset.Retrieve exception: " + ex.Message);
            }

            onComplete.Invoke(Json != null ? RetrieveResult.Success : RetrieveResult.Failed);
        }
    }
}
