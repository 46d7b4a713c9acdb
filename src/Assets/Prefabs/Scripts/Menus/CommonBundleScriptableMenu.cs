/*
 * ScriptableObject base that exposes a serialized menu reference to derived assets.
 */
using UnityEngine;

public abstract class CommonBundleScriptableMenu: ScriptableObject {
    [SerializeField] private CommonMenu menu;

    public CommonMenu Menu {
        get { return menu; }
    }
}
