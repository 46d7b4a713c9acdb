/*
 * Floats an earned-item icon upward and then fades it away. ItemName and ItemCount must be set
 * before Start runs. Start picks the sprite, then moves the object 36 units up over CrackLifeTime
 * milliseconds. OnCompleteMove then fades the canvas group to zero over HidingLifeTime
 * milliseconds and destroys the object.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FxEarnedItem : MonoBehaviour
{
	[SerializeField]
	private Image icon;

	[SerializeField]
	private SpriteHolder itemsHolder;

	[SerializeField]
	private SpriteHolder carPartsHolder;

	[SerializeField]
	private SpriteHolder paintHolder;

	[SerializeField]
	private SpriteHolder awardHolder;

	[SerializeField]
	private TextV2 amountText;

	[SerializeField]
	private CanvasGroup canvasGroup;

	/// <summary>
	/// Milliseconds; 5000 gives a 5-second rise.
	/// </summary>
	[SerializeField]
	private int crackLifeTime = 5000;

	[SerializeField]
	private int hidingLifeTime = 2000;

	public string ItemName { get; set; }

	public int ItemCount { get; set; }

	public int CrackLifeTime
	{
		get
		{
			return crackLifeTime;
		}
		set
		{
			crackLifeTime = value;
		}
	}

	public int HidingLifeTime
	{
		get
		{
			return hidingLifeTime;
		}
		set
		{
			hidingLifeTime = value;
		}
	}

	private void Start()
	{
		SetIcon();
		TweenSettingsExtensions.OnComplete<Tweener>(ShortcutExtensions.DOLocalMoveY(transform, transform.localPosition.y + 36f, crackLifeTime / 1000f, false), new TweenCallback(OnCompleteMove));
	}

	private void SetIcon()
	{
		icon.SetNativeSize();
		// The holders are tried in order, and the first match wins. Only the award holder uses the
		// "award_" prefix. Only an award match shows the "+ count" text.
		if (itemsHolder.TryGetSprite(ItemName, out var sprite))
		{
			icon.sprite = sprite;
		}
		else if (carPartsHolder.TryGetSprite(ItemName, out sprite))
		{
			icon.sprite = sprite;
		}
		else if (paintHolder.TryGetSprite(ItemName, out sprite))
		{
			icon.sprite = sprite;
		}
		else if (awardHolder.TryGetSprite($"award_{ItemName}", out sprite))
		{
			amountText.gameObject.SetActive(true);
			amountText.text = $"+ {ItemCount}";
			icon.sprite = sprite;
		}
		else
		{
			Debug.LogError("Sprite not found for earned item: " + ItemName, this);
		}
	}

	private void OnCompleteMove()
	{
		TweenSettingsExtensions.OnComplete<Tweener>(ShortcutExtensions46.DOFade(canvasGroup, 0f, hidingLifeTime / 1000f), delegate
		{
			Object.Destroy(gameObject);
		});
	}
}
