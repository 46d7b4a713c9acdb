/*
 * Draws segmented health and shield bars over a unit, one segment per HealthPoints source. Init
 * sizes the bar and clones the template images into proportional parts. It subscribes to each
 * source's Changed event so that any change calls Refresh. Refresh resizes the segments and fades
 * the health and shield groups in or out, using a kill-then-restart tween for each group. Setting
 * HiddenByPreparing to true stops refreshes, and setting it back to false refreshes at once.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FxHealthBar : BaseBattleUI
{
	private class BarPartInfo
	{
		/// <summary>
		/// MaxSize is this segment's full width, and Refresh scales it by the current fraction of
		/// the chosen value type.
		/// </summary>
		public HealthPoints HP { get; set; }

		public float MaxSize { get; set; }

		public RectTransform ResizeTransform { get; set; }

		public HealthPoints.ValueType LogicalType { get; set; }

		public void Refresh()
		{
			ResizeTransform.sizeDelta = new Vector2(HP.GetCurrentInFraction(LogicalType) * MaxSize, ResizeTransform.sizeDelta.y);
		}

		public bool IsEmpty()
		{
			return HP.GetCurrentValue(LogicalType) == 0;
		}

		public bool IsMax()
		{
			return HP.GetMaxValue(LogicalType) == HP.GetCurrentValue(LogicalType);
		}
	}

	private const float FadeDuration = 0.3f;

	[SerializeField]
	private CanvasGroup health;

	[SerializeField]
	private RawImage healthBar;

	[SerializeField]
	private CanvasGroup shield;

	[SerializeField]
	private RawImage shieldBar;

	/// <summary>
	/// Keyed by visual row, HP or Shield. Each list holds that row's segments in input order.
	/// </summary>
	private Dictionary<HealthPoints.ValueType, List<BarPartInfo>> barPartsList;

	private int barWidth;

	private bool isHealthVisible;

	private bool isShieldVisible;

	private Tweener healthTween;

	private Tweener shieldTween;

	private bool hiddenByPreparing;

	public bool HiddenByPreparing
	{
		set
		{
			hiddenByPreparing = value;
			if (!value)
			{
				Refresh();
			}
		}
	}

	public bool ShowHealthWhenFull { get; set; }

	public void Init(HealthPoints hp, bool big = false)
	{
		List<HealthPoints> parts = new List<HealthPoints> { hp };
		// A single source feeds both rows: its HP value fills the health row and its Shield value
		// fills the shield row.
		Init(parts, parts, HealthPoints.ValueType.HP, HealthPoints.ValueType.Shield, big);
	}

	public void Init(IEnumerable<HealthPoints> healthBarParts, IEnumerable<HealthPoints> shieldBarParts, HealthPoints.ValueType healthBarLogicalType, HealthPoints.ValueType shieldBarLogicalType, bool big)
	{
		// The outer width is 60 or 20. Leaving out 2 gives an inner bar of 58 or 18.
		int width = (big ? 60 : 20);
		barWidth = width - 2;
		RectTransform rectTransform = (RectTransform)transform;
		Vector2 sizeDelta = rectTransform.sizeDelta;
		sizeDelta.x = width;
		rectTransform.sizeDelta = sizeDelta;
		// Both groups start fully transparent, and Refresh fades them in when needed.
		health.alpha = 0f;
		shield.alpha = 0f;
		barPartsList = new Dictionary<HealthPoints.ValueType, List<BarPartInfo>>();
		barPartsList[HealthPoints.ValueType.HP] = new List<BarPartInfo>();
		barPartsList[HealthPoints.ValueType.Shield] = new List<BarPartInfo>();
		InstatiateBarParts(healthBarParts, healthBar, health.transform, HealthPoints.ValueType.HP, healthBarLogicalType);
		InstatiateBarParts(shieldBarParts, shieldBar, shield.transform, HealthPoints.ValueType.Shield, shieldBarLogicalType);
		foreach (HealthPoints healthBarPart in healthBarParts)
		{
			healthBarPart.Changed += OnHealthChanged;
		}
		// Except skips sources already subscribed through the health list, so a source shared by
		// both rows triggers Refresh once per change.
		foreach (HealthPoints shieldBarPart in shieldBarParts.Except(healthBarParts))
		{
			shieldBarPart.Changed += OnHealthChanged;
		}
	}

	private void InstatiateBarParts(IEnumerable<HealthPoints> healthsList, RawImage template, Transform putTo, HealthPoints.ValueType visualType, HealthPoints.ValueType logicalType)
	{
		float left = template.rectTransform.offsetMin.x;
		float bottom = template.rectTransform.offsetMin.y;
		float top = template.rectTransform.offsetMax.y;
		// Part height is the bar height minus the template's bottom inset plus its top offset.
		float _height = ((RectTransform)transform).sizeDelta.y - bottom + top;
		int partsCount = healthsList.Count();
		// One pixel gap goes between neighbours. Example: barWidth 58 with max values 100 and 300
		// gives 57 usable pixels, so the widths are 14.25 and 42.75, and the second part starts at
		// left + 15.25.
		float widthWithoutGaps = barWidth - (partsCount - 1);
		float totalMaxHP = healthsList.Sum((HealthPoints h) => h.GetMaxValue(logicalType));
		float partX = left;
		for (int i = 0; i < partsCount; i++)
		{
			RectTransform part = Object.Instantiate<RectTransform>(CommonUIPrefabs.Instance.Empty, putTo, false);
			part.gameObject.name = visualType + "_Part_" + i;
			part.pivot = part.anchorMax = part.anchorMin = Vector2.zero;
			HealthPoints health = healthsList.ElementAt(i);
			float partWidth = health.GetMaxValue(logicalType) / totalMaxHP * widthWithoutGaps;
			// Width starts at zero, and the Refresh call below sets the real fill.
			part.sizeDelta = new Vector2(0f, _height);
			part.anchoredPosition = new Vector2(partX, bottom);
			partX += partWidth + 1f;
			RawImage partImage = part.gameObject.AddComponent<RawImage>();
			partImage.color = template.color;
			partImage.raycastTarget = false;
			part.gameObject.SetActive(true);
			BarPartInfo barPartInfo = new BarPartInfo();
			barPartInfo.HP = health;
			barPartInfo.MaxSize = partWidth;
			barPartInfo.ResizeTransform = part;
			barPartInfo.LogicalType = logicalType;
			barPartInfo.Refresh();
			barPartsList[visualType].Add(barPartInfo);
		}
		// The template only supplies the colour and layout, so it is hidden once cloned.
		template.gameObject.SetActive(false);
	}

	private void OnHealthChanged()
	{
		Refresh();
	}

	private void Start()
	{
		Refresh();
	}

	private void Refresh()
	{
		// Refresh does nothing until GameController exists, or while hidden for preparation.
		if (GameController.Instance == null || hiddenByPreparing)
		{
			return;
		}
		// All returns true on an empty list, so a bar with no health segments counts as empty and
		// is hidden.
		bool allHealthEmpty = barPartsList[HealthPoints.ValueType.HP].All((BarPartInfo p) => p.IsEmpty());
		bool allHealthMax = barPartsList[HealthPoints.ValueType.HP].All((BarPartInfo p) => p.IsMax());
		bool allShieldEmpty = barPartsList[HealthPoints.ValueType.Shield].All((BarPartInfo p) => p.IsEmpty());
		if (allHealthEmpty)
		{
			Hide();
			return;
		}
		foreach (BarPartInfo healthPart in barPartsList[HealthPoints.ValueType.HP])
		{
			healthPart.Refresh();
		}
		if (!allShieldEmpty)
		{
			foreach (BarPartInfo shieldPart in barPartsList[HealthPoints.ValueType.Shield])
			{
				shieldPart.Refresh();
			}
		}
		bool showShield = !allShieldEmpty;
		bool notFullOrShownWhenFull = !allHealthMax || ShowHealthWhenFull;
		// Health is always shown while a shield is shown. Otherwise it shows only when not full,
		// or when ShowHealthWhenFull is set.
		bool showHealth = showShield || (notFullOrShownWhenFull && !allHealthEmpty);
		if (showHealth != isHealthVisible)
		{
			// Killing the running fade first lets the newest target win. The OnKill callback
			// clears the field when a tween is killed.
			TweenUtils.KillAndNull(ref healthTween, false);
			healthTween = ShortcutExtensions46.DOFade(health, showHealth ? 1 : 0, FadeDuration).OnKill(delegate
			{
				healthTween = null;
			});
			isHealthVisible = showHealth;
		}
		if (showShield != isShieldVisible)
		{
			TweenUtils.KillAndNull(ref shieldTween, false);
			shieldTween = ShortcutExtensions46.DOFade(shield, showShield ? 1 : 0, FadeDuration).OnKill(delegate
			{
				shieldTween = null;
			});
			isShieldVisible = showShield;
		}
	}
}
