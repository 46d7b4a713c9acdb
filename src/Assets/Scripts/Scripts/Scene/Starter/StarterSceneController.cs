/*
 * Bootstraps the first scene. Its object survives scene loads; Awake loads the splash bundle
 * synchronously, subscribes to the splash controller's unload event and then loads the Splash
 * scene. When the event fires, it destroys its own object and unloads the splash bundle together
 * with every asset loaded from it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using Plugins;

public class StarterSceneController : MonoBehaviour
{
    private string pathPrefix;
    private AssetBundle splashAssetsBundle;
    private static StarterSceneController instance = null;

    private void Awake()
    {
        IOSLogger.Log("StarterSceneController.Awake");
        instance = this;
        DontDestroyOnLoad(gameObject);
        // Subscribing before the Splash scene loads ensures the handler is in place before the
        // splash controller can raise the event.
        SplashSceneController.UnloadSplashBundlesRequested += UnloadSplashBundles;
        splashAssetsBundle = AssetBundleUtils.LoadBundle("bundles/splash", GetType().Name);
        SceneManager.LoadScene("Splash");
    }

    private void UnloadSplashBundles()
    {
        IOSLogger.Log("StarterSceneController.Unload");
        if (instance == null)
        {
            throw new InvalidOperationException("StarterSceneController.Unload");
        }
        Destroy(gameObject);
        splashAssetsBundle.Unload(true);
        instance = null;
    }
}
