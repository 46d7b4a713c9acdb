/*
 * Reads the configuration from a file path, decrypting when the options say so, and reports the
 * result before Retrieve returns.
 */
using System;
using System.IO;
using UnityEngine;

namespace WebConfig
{
    public class ConfigRetrieverFile : ConfigRetriever
    {
        public override float Progress { get { return 0; } }

        public ConfigRetrieverFile(Options options) : base(options)
        {

        }

        public override void Retrieve(Action<RetrieveResult> onComplete)
        {
            try
            {
                using (Stream stream = File.OpenRead(CurrentOptions.Address))
                {
                    Json = GetJsonFromStream(stream, CurrentOptions.IsCrypted);
                }
            }
            catch (FileNotFoundException)
            {
                // A missing file is reported as NotFound, apart from Failed, so callers can tell
                // absence from a bad file. Other I/O errors, such as DirectoryNotFoundException,
                // fall to Failed.
                onComplete.Invoke(RetrieveResult.NotFound);
                return;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("ConfigRetrieverFile.Retrieve exception: " + ex);
                onComplete.Invoke(RetrieveResult.Failed);
                return;
            }

            // Parse errors are swallowed inside GetJsonFromStream, so they arrive here as a null
            // Json rather than as an exception.
            onComplete.Invoke(Json != null ? RetrieveResult.Success : RetrieveResult.Failed);
        }
    }
}
