using System;

/// <summary>
/// Simple presenter for simple UI, without prefab data or special logic
/// </summary>
public class SimpleMenuStorage : ICommonMenuGetter {
	private Type menuType;
	private CommonMenu menuObject;

	public SimpleMenuStorage(CommonMenu prefab) {
		menuType = prefab.GetType();
		menuObject = UnityEngine.Object.Instantiate(prefab);
		menuObject.transform.SetParent(MenuManager.Instance.CanvasHUD.transform, false);
	}

	public void UnloadMenu(bool disposeLoader) {
	}
	
	public CommonMenu GetMenu() {
		return menuObject;
	}

	public System.Type GetMenuType() {
		return menuType;
	}
}
