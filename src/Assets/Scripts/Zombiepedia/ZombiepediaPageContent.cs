/*
 * Sets up a page. An optional parent prefab is instantiated as this page's first child. Then each
 * ZombiepediaSlot found under the page creates its element from the same init info.
 */
using UnityEngine;

public class ZombiepediaPageContent : MonoBehaviour
{
	public enum ContentType
	{
		None = 0,
		Common = 1,
		Unit = 2,
		Unknown = 3,

		FirstPage = 4,
		LastPage = 5,

		BossPage = 6,
		Shaded = 7
	}

	[SerializeField]
	private ZombiepediaPageContent parentPrefab;

	public virtual void Init(ZombiepediaInitInfo info, bool noSpawnElements = false)
	{
		BaseInit(info);

		if (noSpawnElements)
			return;

		var elements = GetComponentsInChildren<ZombiepediaSlot>();
		foreach (var element in elements)
		{
			element.InstantiateElement(info);
		}
	}

	private void BaseInit(ZombiepediaInitInfo info)
	{
		// With no parent prefab, the page gets no extra layer.
		if (parentPrefab == null)
			return;

		var parentObject = Instantiate(parentPrefab);
		// Setting it as the first sibling makes the parent layer draw behind this page's own
		// children.
		parentObject.transform.SetParent(transform, false);
		parentObject.transform.SetAsFirstSibling();

		// Passing true makes the parent spawn no elements itself. Since it is now a child, the
		// slot loop in this page's Init also finds the parent's slots, so each slot is filled
		// once.
		parentObject.Init(info, true);
	}
}
