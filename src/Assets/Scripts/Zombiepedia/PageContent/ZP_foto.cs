/*
 * Shows a unit's photo on a page. Init picks the photo sprite by unit type name and places it at a
 * per-type offset. It sizes the photo, background and staple images to their sprites and keeps
 * them upright, and it leaves the staple hidden. The properties give outside code access to the
 * photo and page offsets, the background size, the two shadows and the staple. Info keeps the last
 * init data.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZP_foto : ZombiepediaPageElement
{
	[SerializeField]
	private Image foto;
	[SerializeField]
	private Image background;
	[SerializeField]
	private SpriteHolder spriteHolderEnemies;
	[SerializeField]
	private ZombiepediaFotoOffsets offsets;
	[SerializeField]
	private RawImage shadowRight;
	[SerializeField]
	private RawImage shadowBottom;
	[SerializeField]
	private Image staple;

	public ZombiepediaInitInfo Info { get; private set; }

	public Vector2 OffsetFoto
	{
		get
		{
			return foto.rectTransform.anchoredPosition;
		}
		set
		{
			foto.rectTransform.anchoredPosition = value;
		}
	}
	public Vector2 OffsetMain
	{
		get
		{
			return ((RectTransform)transform).anchoredPosition;
		}
		set
		{
			((RectTransform)transform).anchoredPosition = value;
		}
	}

	public Vector2 BackgroundSize
	{
		get
		{
			return background.rectTransform.sizeDelta;
		}
	}

	public RawImage ShadowRight
	{
		get
		{
			return shadowRight;
		}
	}

	public RawImage ShadowBottom
	{
		get
		{
			return shadowBottom;
		}
	}

	public Image Staple
	{
		get
		{
			return staple;
		}
	}

	public override void Init(ZombiepediaInitInfo info)
	{
		Info = info;
		var sprite = spriteHolderEnemies.GetSprite(info.UnitType.ToString());
		foto.sprite = sprite;

		Vector2 scale = transform.localScale;
		// Divides by this element's own local scale so that photo scale times element scale stays
		// 2. With an element scale of 0.5, the photo gets 4, and 0.5 × 4 = 2.
		foto.transform.localScale = new Vector3(2f / scale.x, 2f / scale.y, 1f);
		foto.rectTransform.anchoredPosition = offsets.GetOffset(info.UnitType);

		staple.gameObject.SetActive(false);

		foreach (var image in new[] { foto, background, staple})
		{
			SetNativeSize(image);
			// Resets world rotation to identity, so each image draws unrotated even under a
			// rotated parent.
			ResetRotation(image.transform);
		}
	}

	private void SetNativeSize(Image image)
	{
		// Reads image.sprite, so every image passed in needs a sprite assigned. The size is the
		// sprite's pixel rectangle.
		image.rectTransform.sizeDelta = new Vector2(image.sprite.rect.width, image.sprite.rect.height);
	}

	private void ResetRotation(Transform t)
	{
		t.rotation = Quaternion.identity;
	}
}
