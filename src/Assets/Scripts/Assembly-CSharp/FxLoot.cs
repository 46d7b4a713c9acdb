/*
 * Drops a battle resource pickup that is collected by its button, automatically, or when the
 * battle ends. Init subscribes to GameController.BattleEnded, sets the glow sprite for the type
 * and plays "start_" plus the lowercase type name. Collect credits the resource, spawns an
 * FxEarnedResourceText and fades the icon out before destroying the object. OnDestroy unsubscribes
 * from BattleEnded.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FxLoot : MonoBehaviour
{
	private const string StartAnimationPrefix = "start_";

	[SerializeField]
	private Button button;

	[SerializeField]
	private SpriteRenderer icon;

	[SerializeField]
	private Animator animator;

	[SerializeField]
	private Sprite waterLightSprite;

	[SerializeField]
	private Sprite coinsLightSprite;

	[SerializeField]
	private Sprite defaultLightSprite;

	[SerializeField]
	private SpriteRenderer lightRenderer;

	private BattleLoot.InBattleItemType resType;

	private int resCount;

	private float started;

	private float timeToAutoPick = 6f;

	private void Awake()
	{
		// Auto-pickup time is counted from Awake, not from Init.
		started = Time.fixedTime;
	}

	public void Init(BattleLoot.InBattleItemType resType, int resCount)
	{
		GameController.Instance.BattleEnded += OnBattleEnded;
		this.resType = resType;
		this.resCount = resCount;
		switch (resType)
		{
		case BattleLoot.InBattleItemType.Coins:
			lightRenderer.sprite = coinsLightSprite;
			break;
		case BattleLoot.InBattleItemType.Water:
			lightRenderer.sprite = waterLightSprite;
			break;
		default:
			lightRenderer.sprite = defaultLightSprite;
			break;
		}
		animator.Play(StartAnimationPrefix + resType.ToString().ToLower());
	}

	public void OnDestroy()
	{
		if (GameController.Instance != null)
		{
			GameController.Instance.BattleEnded -= OnBattleEnded;
		}
	}

	private void OnBattleEnded()
	{
		// At battle end, non-water loot is collected. Water only fades away without crediting, and
		// only on a left-team win.
		if (resType != BattleLoot.InBattleItemType.Water)
		{
			Collect();
		}
		else if (GameController.Instance.BattleState == GameController.BattleStateEnum.LeftTeamWon)
		{
			HideItem(0.5f);
		}
	}

	protected virtual void FixedUpdate()
	{
		// Only non-water loot is auto-collected, 6 seconds after spawning. Water waits for a click
		// or the battle end.
		if (resType != BattleLoot.InBattleItemType.Water && Time.fixedTime - started > timeToAutoPick)
		{
			Collect();
		}
	}

	public void HideItem(float duration)
	{
		// The fade runs on the fixed update loop and destroys the object when it finishes.
		TweenSettingsExtensions.OnComplete<Tweener>(TweenSettingsExtensions.SetUpdate<Tweener>(DOTween.ToAlpha(() => icon.color, delegate(Color x)
		{
			icon.color = x;
		}, 0f, duration), UpdateType.Fixed), delegate
		{
			Object.Destroy(gameObject);
		});
	}

	public void Collect()
	{
		// The button's enabled flag guards against a second collection. FixedUpdate calls Collect
		// every step after the timeout, and only the first call gives the reward.
		if (!button.enabled)
		{
			return;
		}
		button.enabled = false;
		switch (resType)
		{
		case BattleLoot.InBattleItemType.Coins:
			MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, resCount);
			break;
		case BattleLoot.InBattleItemType.Fuel:
			StaminaManager.Instance.Add(resCount);
			break;
		case BattleLoot.InBattleItemType.Water:
			// Water goes to the left team's WaterManager as the first field of a CostInfo, with 0
			// as the second.
			GameController.Instance.LeftTeam.WaterManager.AddResources(new CreatureTemplate.CostInfo(resCount, 0));
			break;
		}
		SoundManager.Instance.DoLoot();
		FxEarnedResourceText obj = Object.Instantiate(GameController.Instance.BattleEffects.FxEarnedResourceText);
		// The label appears 30 units above the icon, at Z 10.
		obj.transform.position = new Vector3(icon.transform.position.x, icon.transform.position.y + 30f, 10f);
		obj.ResourceCount = resCount;
		obj.ResourceType = resType;
		HideItem(0.1f);
	}
}
