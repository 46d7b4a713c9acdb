/*
 * Drives the splash scene. Awake waits for the crash handler's splash callback, which then loads
 * the common asset bundle asynchronously. Once the bundle has loaded, it raises the static unload
 * event, clears its subscribers and switches to the Map scene.
 */
using UnityEngine;

public class SplashSceneController : MonoBehaviour
{
    [SerializeField] private Camera mainCamera;
    public static event System.Action UnloadSplashBundlesRequested;

    private void Awake()
    {
        Plugins.IOSLogger.Log("SplashSceneController.Awake");
        CrashHandler.Instance.OnSplashSceneLoaded(OnCrashHandlerSuccess);
    }

    private void OnCrashHandlerSuccess()
    {
        AssetBundleUtils.LoadBundleAsync("bundles/common", GetType().Name, this, OnBundleLoaded);
    }

    private void OnBundleLoaded(AssetBundle bundle)
    {
        Plugins.IOSLogger.Log("SplashSceneController.OnBundleLoaded");
        UnloadSplashBundlesRequested();
        // Clearing the static event drops its handlers, so they neither run again nor keep their
        // targets referenced.
        UnloadSplashBundlesRequested = null;
        SceneSwitcher.Instance.LoadScene("Map", null, true);
    }
}
