/*
 * Shows a rising "+ count" label with an icon for a battle resource, then fades it out.
 * FxLoot.Collect creates it and sets ResourceType and ResourceCount before Start runs. Start picks
 * the icon and text colour for the type and sets the text. It then tweens the local Y over
 * crackLifeTime milliseconds, after which OnCompleteMove fades the canvas group over
 * hidingLifeTime milliseconds and destroys the object.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FxEarnedResourceText : MonoBehaviour
{
	[SerializeField]
	private TextV2 text;

	[SerializeField]
	private Image icon;

	[SerializeField]
	private SpriteHolder spriteHolder;

	[SerializeField]
	private CanvasGroup canvasGroup;

	[SerializeField]
	private int crackLifeTime = 5000;

	[SerializeField]
	private int hidingLifeTime = 2000;

	public BattleLoot.InBattleItemType ResourceType { get; set; }

	public int ResourceCount { get; set; }

	private void Start()
	{
		// Types not listed here keep the prefab's icon and text colour.
		switch (ResourceType)
		{
		case BattleLoot.InBattleItemType.Coins:
			icon.sprite = spriteHolder.GetSprite("award_coins");
			text.color = new Color(1f, 1f, 0.4f, 1f);
			break;
		case BattleLoot.InBattleItemType.Fuel:
			icon.sprite = spriteHolder.GetSprite("award_fuel");
			text.color = new Color(1f, 1f, 1f, 1f);
			break;
		case BattleLoot.InBattleItemType.Water:
			icon.sprite = spriteHolder.GetSprite("award_water");
			// Water and Rage borrow the battle button colours keyed by the matching WaterManager
			// resource.
			text.color = Colors.ActiveBattleButtonColors[WaterManager.Resource.Water];
			break;
		case BattleLoot.InBattleItemType.Rage:
			icon.sprite = spriteHolder.GetSprite("award_rage");
			text.color = Colors.ActiveBattleButtonColors[WaterManager.Resource.Rage];
			break;
		}
		text.text = "+ " + ResourceCount;
		TweenSettingsExtensions.OnComplete<Tweener>(ShortcutExtensions.DOLocalMoveY(transform, transform.position.y + 35f, crackLifeTime / 1000f, false), new TweenCallback(OnCompleteMove));
	}

	private void OnCompleteMove()
	{
		TweenSettingsExtensions.OnComplete<Tweener>(ShortcutExtensions46.DOFade(canvasGroup, 0f, hidingLifeTime / 1000f), delegate
		{
			Object.Destroy(gameObject);
		});
	}
}
