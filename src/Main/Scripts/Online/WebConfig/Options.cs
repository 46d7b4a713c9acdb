/*
 * Describes where a configuration comes from (web URL, file path or Resources asset) and whether
 * it is encrypted; ConfigRetriever.Create switches on Location to choose the retriever. The
 * setters are private, so instances come only from the three factory methods and do not change
 * afterwards.
 */
using System;

namespace WebConfig
{
    public class Options
    {
        public LocationEnum Location { get; private set; }
        public string Address { get; private set; }
        /// <summary>
        /// Read only by the web retriever; the file and asset factories leave it at TimeSpan.Zero.
        /// </summary>
        public TimeSpan DownloadTimeout { get; private set; }
        public bool IsCrypted { get; private set; }

        public enum LocationEnum
        {
            Web,
            File,
            Asset,
        }

        public static Options FromWebUrl(string url, TimeSpan downLoadTimeout, bool isCrypted)
        {
            return new Options
            {
                Location = LocationEnum.Web,
                Address = url,
                DownloadTimeout = downLoadTimeout,
                IsCrypted = isCrypted,
            };
        }

        public static Options FromFilePath(string filePath, bool isCrypted)
        {
            return new Options
            {
                Location = LocationEnum.File,
                Address = filePath,
                IsCrypted = isCrypted,
            };
        }

        /// <summary>
        /// Asset configurations are always plain JSON, so IsCrypted is fixed to false.
        /// </summary>
        public static Options FromAssetPath(string assetPath)
        {
            return new Options
            {
                Location = LocationEnum.Asset,
                Address = assetPath,
                IsCrypted = false,
            };
        }
    }
}
