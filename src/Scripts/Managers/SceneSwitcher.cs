/*
 * Singleton that switches scenes through an intermediate "Empty" scene. LoadScene fires
 * BeforeSceneLoad and starts a coroutine that shows a black camera and loads "Empty". Over the
 * following frames it unloads the old bundle and unused assets, then runs the caller's action. It
 * then loads the new scene's bundle and the target scene, and destroys the camera one frame later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneSwitcher : MonoBehaviour {
    static SceneSwitcher instance = null;

    Coroutine loadSceneCoroutine;
    AssetBundle loadedBundle;

    public static SceneSwitcher Instance {
        get {
            if (instance == null) {
                GameObject root = new GameObject("SceneSwitcher");
                instance = root.AddComponent<SceneSwitcher>();
                // DontDestroyOnLoad keeps the switcher and its coroutines alive through the scene
                // loads it triggers.
                DontDestroyOnLoad(root);
            }
            return instance;
        }
    }

    public event System.Action BeforeSceneLoad = delegate { };

    void Awake() {
        Plugins.IOSLogger.Log("SceneSwitcher.Awake");
        // AddComponent runs Awake before Instance stores the field, so the first creation passes
        // this check and any second instance throws.
        if (instance != null) {
            throw new System.Exception();
        }
    }

    public void ReloadScene() {
        SceneSwitcher.Instance.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void LoadScene(string sceneName, System.Action actionBeforeLoadScene = null, bool loadBundle = true) {
        if (loadSceneCoroutine != null) {
            Debug.LogWarning("already loading scene");
            return;
        }
        BeforeSceneLoad();
        loadSceneCoroutine = StartCoroutine(CoLoadScene(sceneName, actionBeforeLoadScene, loadBundle));
    }

    IEnumerator CoLoadScene(string sceneName, System.Action actionBeforeLoadScene, bool loadBundle = true) {
        GameObject go = new GameObject("go");
        Camera blackCamera = go.AddComponent<Camera>();
        blackCamera.clearFlags = CameraClearFlags.SolidColor;
        blackCamera.backgroundColor = Color.black;
        // A culling mask of 0 renders no objects, so between scenes the screen shows only the
        // black clear color.
        blackCamera.cullingMask = 0;
        DontDestroyOnLoad(go);
        SceneManager.LoadScene("Empty");

        yield return null;
        UnloadBundles();

        yield return null;
        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        yield return null;

        if (actionBeforeLoadScene != null) {
            actionBeforeLoadScene();
        }

        // Cleared before the final load so LoadScene accepts new calls again.
        loadSceneCoroutine = null;

        if (loadedBundle != null) {
            throw new System.Exception("loadedBundle != null");
        }

        string sceneNameLowercase = sceneName.ToLowerInvariant();
        if (loadBundle) {
            loadedBundle = AssetBundleUtils.LoadBundle(
                "bundles/" + sceneNameLowercase, GetType().Name);
        }

        SceneManager.LoadScene(sceneName);
        StartCoroutine(CoDestroyCamera(go));
    }

    IEnumerator CoDestroyCamera(GameObject camera) {
        yield return null;
        Destroy(camera);
    }

    void UnloadBundles() {
        if (loadedBundle != null) {
            Plugins.IOSLogger.Log("SceneSwitcher unloading bundle");
            loadedBundle.Unload(true);
            loadedBundle = null;
        }
    }
}
