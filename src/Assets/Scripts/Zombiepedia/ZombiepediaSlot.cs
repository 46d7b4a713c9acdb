using UnityEngine;

/// <summary>
/// Place on a page's layout that gets its element (photo, name, description, ...) when the page is made.
/// </summary>
public class ZombiepediaSlot : MonoBehaviour
{
	[SerializeField]
	private ZombiepediaPageElement elementPrefab;

	private ZombiepediaPageElement element;

	public void InstantiateElement(ZombiepediaInitInfo info)
	{
		// With no prefab the slot makes nothing and keeps any element it already has.
		if (elementPrefab == null)
			return;

		// A new call replaces the element made before.
		if (element != null)
			Destroy(element.gameObject);

		element = Instantiate(elementPrefab);
		element.transform.SetParent(transform, false);
		element.gameObject.SetActive(true);
		element.Init(info);
	}
}
