using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FxHealthBar : BaseBattleUI
{
	private class BarPartInfo
	{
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
		Init(parts, parts, HealthPoints.ValueType.HP, HealthPoints.ValueType.Shield, big);
	}

	public void Init(IEnumerable<HealthPoints> healthBarParts, IEnumerable<HealthPoints> shieldBarParts, HealthPoints.ValueType healthBarLogicalType, HealthPoints.ValueType shieldBarLogicalType, bool big)
	{
		int num = (big ? 60 : 20);
		barWidth = num - 2;
		RectTransform val = (RectTransform)((Component)this).transform;
		Vector2 sizeDelta = val.sizeDelta;
		sizeDelta.x = num;
		val.sizeDelta = sizeDelta;
		health.alpha = 0f;
		shield.alpha = 0f;
		barPartsList = new Dictionary<HealthPoints.ValueType, List<BarPartInfo>>();
		barPartsList[HealthPoints.ValueType.HP] = new List<BarPartInfo>();
		barPartsList[HealthPoints.ValueType.Shield] = new List<BarPartInfo>();
		InstatiateBarParts(healthBarParts, healthBar, ((Component)health).transform, HealthPoints.ValueType.HP, healthBarLogicalType);
		InstatiateBarParts(shieldBarParts, shieldBar, ((Component)shield).transform, HealthPoints.ValueType.Shield, shieldBarLogicalType);
		foreach (HealthPoints healthBarPart in healthBarParts)
		{
			healthBarPart.Changed += OnHealthChanged;
		}
		foreach (HealthPoints item in shieldBarParts.Except(healthBarParts))
		{
			item.Changed += OnHealthChanged;
		}
	}

	private void InstatiateBarParts(IEnumerable<HealthPoints> healthsList, RawImage template, Transform putTo, HealthPoints.ValueType visualType, HealthPoints.ValueType logicalType)
	{
		float x = ((Graphic)template).rectTransform.offsetMin.x;
		float y = ((Graphic)template).rectTransform.offsetMin.y;
		float y2 = ((Graphic)template).rectTransform.offsetMax.y;
		float _height = ((RectTransform)((Component)this).transform).sizeDelta.y - y + y2;
		int num = healthsList.Count();
		float num2 = (float)(barWidth - (num - 1));
		float totalMaxHP = healthsList.Sum((HealthPoints h) => h.GetMaxValue(logicalType));
		float num3 = x;
		for (int i = 0; i < num; i++)
		{
			RectTransform val = Object.Instantiate<RectTransform>(CommonUIPrefabs.Instance.Empty, putTo, false);
			((Component)val).gameObject.name = visualType + "_Part_" + i;
			RectTransform obj = val;
			Vector2 pivot = (val.anchorMax = val.anchorMin = Vector2.zero);
			obj.pivot = pivot;
			HealthPoints health = healthsList.ElementAt(i);
			float num4 = (float)health.GetMaxValue(logicalType) / totalMaxHP * num2;
			val.sizeDelta = new Vector2(0f, _height);
			val.anchoredPosition = new Vector2(num3, y);
			num3 += num4 + 1f;
			RawImage val2 = ((Component)val).gameObject.AddComponent<RawImage>();
			((Graphic)val2).color = ((Graphic)template).color;
			((Graphic)val2).raycastTarget = false;
			((Component)val).gameObject.SetActive(true);
			BarPartInfo barPartInfo = new BarPartInfo();
			barPartInfo.HP = health;
			barPartInfo.MaxSize = num4;
			barPartInfo.ResizeTransform = val;
			barPartInfo.LogicalType = logicalType;
			BarPartInfo barPartInfo2 = barPartInfo;
			barPartInfo2.Refresh();
			barPartsList[visualType].Add(barPartInfo2);
		}
		((Component)template).gameObject.SetActive(false);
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
		if ((Object)GameController.Instance == (Object)null || hiddenByPreparing)
		{
			return;
		}
		bool flag = barPartsList[HealthPoints.ValueType.HP].All((BarPartInfo p) => p.IsEmpty());
		bool flag2 = barPartsList[HealthPoints.ValueType.HP].All((BarPartInfo p) => p.IsMax());
		bool flag3 = barPartsList[HealthPoints.ValueType.Shield].All((BarPartInfo p) => p.IsEmpty());
		if (flag)
		{
			Hide();
			return;
		}
		foreach (BarPartInfo item in barPartsList[HealthPoints.ValueType.HP])
		{
			item.Refresh();
		}
		if (!flag3)
		{
			foreach (BarPartInfo item2 in barPartsList[HealthPoints.ValueType.Shield])
			{
				item2.Refresh();
			}
		}
		bool flag4 = !flag3;
		bool num = !flag2 || ShowHealthWhenFull;
		bool flag5 = flag4 || (num && !flag);
		if (flag5 != isHealthVisible)
		{
			TweenUtils.KillAndNull(ref healthTween, false);
			healthTween = ShortcutExtensions46.DOFade(health, (float)(flag5 ? 1 : 0), FadeDuration).OnKill(delegate
			{
				healthTween = null;
			});
			isHealthVisible = flag5;
		}
		if (flag4 != isShieldVisible)
		{
			TweenUtils.KillAndNull(ref shieldTween, false);
			shieldTween = ShortcutExtensions46.DOFade(shield, (float)(flag4 ? 1 : 0), FadeDuration).OnKill(delegate
			{
				shieldTween = null;
			});
			isShieldVisible = flag4;
		}
	}
}
