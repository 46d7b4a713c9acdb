// Stand-in for UnityEngine.Resources and UnityEngine.TextAsset (Unity engine): text assets read from the game's
// Resources folder (UNITY_RESOURCES_DIR, default "Resources" next to the assemblies); an audio clip is a text asset giving its length;
// the engine's built-in assets (its default font) are blank assets of the name asked for.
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

        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(AudioClip)) return LoadClip(path) as T;
            return Load(path) as T;
        }

        // A sound is the artists' data: here a text asset of the clip's name that gives its length in seconds.
        private static AudioClip LoadClip(string path)
        {
            TextAsset data = Load(path) as TextAsset;
            float length;
            if (data == null || !float.TryParse(data.text.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out length))
                return null;
            return new AudioClip { name = Path.GetFileName(path), clipLength = length };
        }

        public static T GetBuiltinResource<T>(string path) where T : Object, new()
        {
            return new T { name = path };
        }

        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }
}
