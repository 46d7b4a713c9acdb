/*
 * Adds a scraper image under every RectTransform in this hierarchy whose name starts with
 * "scraper_", including this object itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZombiepediaScrapersHolder : MonoBehaviour
{
	[SerializeField]
	private Sprite scraperSprite;

	public void Spawn()
	{
		var holders = GetComponentsInChildren<RectTransform>();
		foreach (var holder in holders)
		{
			if (!holder.gameObject.name.StartsWith("scraper_"))
				continue;

			// Each call adds a fresh image, so calling Spawn twice leaves two images per holder.
			Image img = Instantiate(CommonUIPrefabs.Instance.Image, holder, false);
			img.gameObject.name = "Sprite";
			img.raycastTarget = false;
			img.sprite = scraperSprite;
			// The size comes from the sprite's bounds, which are in units rather than pixels.
			img.rectTransform.sizeDelta = new Vector2(img.sprite.bounds.size.x, img.sprite.bounds.size.y);
			// Zero anchors, zero pivot and zero position pin the image's bottom-left corner to the
			// holder's bottom-left corner.
			img.rectTransform.anchorMax = Vector2.zero;
			img.rectTransform.anchorMin = Vector2.zero;
			img.rectTransform.anchoredPosition = Vector2.zero;
			img.rectTransform.pivot = Vector2.zero;

			img.gameObject.SetActive(true);
		}
	}
}
