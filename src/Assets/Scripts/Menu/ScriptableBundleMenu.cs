/*
 * Loads a menu prefab from an asset bundle on first request and keeps the instance under the HUD
 * canvas until it is unloaded. The loader and the instance are created lazily and cached, so
 * GetMenu returns the same menu until UnloadMenu destroys it.
 */
using System;
using UnityEngine;

public class ScriptableBundleMenu<T> : ICommonMenuGetter where T : CommonBundleScriptableMenu
{
    public ScriptableBundleMenu(string name, string path, Type menuType)
    {
        BundleName = name;
        BundlePath = path;
        MenuType = menuType;
    }

    public string BundleName { get; private set; }

    public string BundlePath { get; private set; }

    public Type MenuType { get; private set; }

    private AssetBundleLoader<string, T> loader;

    private CommonMenu menuObject;
    private T scriptable;

    public CommonMenu GetMenu()
    {
        if (loader == null)
        {
            loader = new AssetBundleLoader<string, T>(BundlePath);
        }

        // Unity's overloaded null check is also true after the menu object is destroyed elsewhere,
        // which triggers a fresh load.
        if (menuObject == null)
        {
            scriptable = loader.LoadBundle(BundleName);
            menuObject = UnityEngine.Object.Instantiate(scriptable.Menu);
            menuObject.transform.SetParent(MenuManager.Instance.CanvasHUD.transform, false);
        }

        return menuObject;
    }

    public void UnloadMenu(bool disposeLoader)
    {
        bool menuUnloaded = false;
        if (menuObject != null)
        {
            menuUnloaded = true;
            UnityEngine.Object.Destroy(menuObject.gameObject);
            menuObject = null;
            scriptable = default(T);
        }

        // Keeping the loader only unloads its bundles, so a later GetMenu reuses it; disposing
        // drops it and GetMenu creates a new one.
        if (loader != null)
        {
            menuUnloaded = true;
            if (disposeLoader)
            {
                loader.Dispose();
                loader = null;
            }
            else
            {
                loader.UnloadAll();
            }
        }

        // Unused assets are freed only when a menu or loader was actually released.
        if (menuUnloaded)
        {
            Game.Instance.UnloadUnusedAssetsInNextFrame();
        }
    }

    public Type GetMenuType()
    {
        return MenuType;
    }
}
