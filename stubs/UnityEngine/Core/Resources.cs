// Stand-in for UnityEngine.Resources and UnityEngine.TextAsset (Unity engine): text assets read from the game's
// Resources folder (UNITY_RESOURCES_DIR, default "Resources" next to the assemblies).
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] data;

        internal TextAsset() : this(new byte[0]) { }

        internal TextAsset(byte[] data) { this.data = data; }

        public string text { get { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }

        public byte[] bytes { get { return data; } }

        public override string ToString() { return text; }
    }

    public static class Resources
    {
        private static readonly string[] extensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };

        private static string Folder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("UNITY_RESOURCES_DIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(AppContext.BaseDirectory, "Resources") : dir;
            }
        }

        public static Object Load(string path)
        {
            string basePath = Path.Combine(Folder, path);
            foreach (string ext in extensions)
            {
                string file = basePath + ext;
                if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }
}
