// Stand-in for UnityEngine.AssetBundle and AssetBundleCreateRequest (Unity engine): there are no bundle files here;
// a bundle hands out blank assets of the asked type (see GUIDE.md "Scene data").
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path) { return new AssetBundle { name = Path.GetFileName(path) }; }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest(LoadFromFile(path)); }

        public T LoadAsset<T>(string name) where T : Object
        {
            Object asset;
            string key = typeof(T).FullName + ":" + name;
            if (!assets.TryGetValue(key, out asset) || asset == null) assets[key] = asset = Filler.MakeAsset(typeof(T), name);
            return asset as T;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in assets.Values) Engine.DestroyNow(o);
            assets.Clear();
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        private readonly AssetBundle bundle;

        internal AssetBundleCreateRequest(AssetBundle bundle) { this.bundle = bundle; }

        public AssetBundle assetBundle { get { return bundle; } }
    }
}
