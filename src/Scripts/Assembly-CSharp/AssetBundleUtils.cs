/*
 * Loads asset bundles from the AssetBundles folder under streaming assets, either at once or
 * through a coroutine run on a given MonoBehaviour. Both public entry points go through the
 * private LoadBundle. It logs the start, times the load with a stopwatch and passes the bundle to
 * a shared callback. That callback throws when the bundle is null; otherwise it logs the elapsed
 * time and forwards the bundle to the caller.
 */
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;

public static class AssetBundleUtils
{
    public static AssetBundle LoadBundle(string bundleName, string logPrefix)
    {
        // The parent passed in is null, so the callback runs before LoadBundle returns, which is
        // what fills this local before it is returned.
        AssetBundle bundle = null;
        LoadBundle(bundleName, logPrefix, null, delegate(AssetBundle b)
        {
            bundle = b;
        });
        return bundle;
    }

    public static void LoadBundleAsync(string bundleName, string logPrefix, MonoBehaviour asyncCoroutineParent, Action<AssetBundle> onComplete)
    {
        LoadBundle(bundleName, logPrefix, asyncCoroutineParent, onComplete);
    }

    private static void LoadBundle(string bundleName, string logPrefix, MonoBehaviour asyncCoroutineParent, Action<AssetBundle> onComplete)
    {
        string text = Application.streamingAssetsPath + "/" + "AssetBundles/";
        string path = text + bundleName;
        Plugins.IOSLogger.Log(logPrefix + ".LoadBundle " + bundleName);
        Stopwatch sw = Stopwatch.StartNew();
        Action<AssetBundle> callback = delegate(AssetBundle bundle)
        {
            sw.Stop();
            if (bundle == null)
            {
                throw new Exception("AssetBundle not found at path '" + path + "'");
            }
            // Elapsed time prints as seconds, a dot and zero-padded milliseconds, e.g. 1 s and 7
            // ms gives "1.007".
            Plugins.IOSLogger.Log($"{logPrefix}.LoadBundle {bundleName} done in {(int)sw.Elapsed.TotalSeconds}.{sw.Elapsed.Milliseconds:D3}");
            onComplete(bundle);
        };
        // With a parent, the load ends in a later frame, so onComplete and any not-found exception
        // happen inside the coroutine rather than in this call.
        if (asyncCoroutineParent != null)
        {
            asyncCoroutineParent.StartCoroutine(CoLoadBundle(path, callback));
            return;
        }
        AssetBundle arg = AssetBundle.LoadFromFile(path);
        // The stopwatch is stopped here, before the callback runs, so the logged time covers only
        // the file load.
        sw.Stop();
        callback(arg);
    }

    private static IEnumerator CoLoadBundle(string path, Action<AssetBundle> onComplete)
    {
        AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(path);
        // Yielding the request suspends the coroutine until the asynchronous load has finished.
        yield return request;
        onComplete(request.assetBundle);
    }
}
