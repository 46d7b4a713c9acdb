/*
 * Shows one page of content at a time: each Init destroys the content it made before, picks a
 * prefab by the info's content type, instantiates it under this page and hands it the same info.
 */
using UnityEngine;

/// <summary>
/// The page the Zombiepedia camera photographs: made anew, by the kind of page, for every page the book shows.
/// </summary>
public class ZombiepediaPage : MonoBehaviour
{
	[SerializeField]
	private ZombiepediaPageContent commonPagePrefab;
	[SerializeField]
	private ZombiepediaPageContent unitPagePrefab;
	[SerializeField]
	private ZombiepediaPageContent unknownPagePrefab;
	[SerializeField]
	private ZombiepediaPageContent firstPagePrefab;
	[SerializeField]
	private ZombiepediaPageContent lastPagePrefab;
	[SerializeField]
	private ZombiepediaPageContent bossPagePrefab;
	[SerializeField]
	private ZombiepediaPageContent shadedPagePrefab;

	/// <summary>
	/// The content instance made by the last Init, or null when that Init found no prefab.
	/// </summary>
	private ZombiepediaPageContent content;

	public ZombiepediaInitInfo Info { get; private set; }

	public void Init(ZombiepediaInitInfo info)
	{
		Info = info;

		if (content != null)
		{
			// Destroy takes effect only at the end of the frame, so the old content is hidden at
			// once to keep both from showing together.
			content.gameObject.SetActive(false);
			Destroy(content.gameObject);
			content = null;
		}

		var prefab = GetPrefab(info.ContentType);
		// A type with no prefab assigned leaves the page empty, though Info still holds the new
		// info.
		if (prefab == null)
			return;

		content = Instantiate(prefab);
		// False keeps the prefab's local position, rotation and scale relative to the page instead
		// of its world placement.
		content.transform.SetParent(transform, false);
		content.gameObject.SetActive(true);
		content.Init(info);
	}

	private ZombiepediaPageContent GetPrefab(ZombiepediaPageContent.ContentType type)
	{
		switch (type)
		{
			case ZombiepediaPageContent.ContentType.Common: return commonPagePrefab;
			case ZombiepediaPageContent.ContentType.Unit: return unitPagePrefab;
			case ZombiepediaPageContent.ContentType.Unknown: return unknownPagePrefab;
			case ZombiepediaPageContent.ContentType.FirstPage: return firstPagePrefab;
			case ZombiepediaPageContent.ContentType.LastPage: return lastPagePrefab;
			case ZombiepediaPageContent.ContentType.BossPage: return bossPagePrefab;
			case ZombiepediaPageContent.ContentType.Shaded: return shadedPagePrefab;
			default: return null;
		}
	}
}
