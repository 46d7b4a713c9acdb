using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TeamMenuPanelUnitToUse : MonoBehaviour
{
	public event Action<RaycastResult> UnitIconDropped = delegate { };

	public const float IconMoveTweenDuration = 0.35f;


	[SerializeField] private TextV2 caption;
	[SerializeField] private Image imageUnit;
	[SerializeField] private TextV2 cost;
	[SerializeField] private SpriteHolder spriteHolderUnits;
	[SerializeField] private SpriteHolder spriteHolderBattleItems;
	[SerializeField] private DragEvents dragEvents;

	private Vector3 dragStartPos;
	private Tween tweenScale;
	private Tween tweenMoveIcon;

	private PointerEvents pointerEvents;


	public CreatureTemplate.CreatureType UnitId { get; private set; }
	public bool IsAnimating { get; private set; }

	private void Awake()
	{
		caption.text = LocalizationManager.Instance.Get("gui.menu.team.unittouse.caption");

		dragEvents.BeginDrag.AddListener(OnBeginDrag);
		dragEvents.Drag.AddListener(OnDrag);
		dragEvents.EndDrag.AddListener(OnEndDrag);

		// Also add a separate pointer event processor to the same object, because
		// DragEvents event handling nests lots of stuff and is unreliable.
		pointerEvents = dragEvents.gameObject.AddComponent<PointerEvents>();
		pointerEvents.PointerDown.AddListener(OnPointerDown);
		pointerEvents.PointerUp.AddListener(OnPointerUp);
	}

	private void Start()
	{
		// Save the start pos (we protect dragging away from its caption by using the raycastTarget flag)
		dragStartPos = dragEvents.transform.localPosition;
	}

	public void OnDisable()
	{
		// HACK:
		// For some reason, this may catch in the scrolling rect of the parent and
		// stop it from working. It gets stuck when it tries to restore the original
		// position of this rect. Detect that situation and force-install the original
		// value manually.
		if ((dragStartPos != Vector3.zero) && (dragEvents != null))
			dragEvents.transform.localPosition = dragStartPos;


		TweenUtils.KillAndNull(ref tweenScale);
		TweenUtils.KillAndNull(ref tweenMoveIcon, false);

		FpsManager.Instance.PopFps(GetType().Name);

		IsAnimating = false;
	}

	public void Init(CreatureTemplate.CreatureType unitId)
	{
		UnitId = unitId;

		imageUnit.sprite = GetSprite(unitId);

		CreatureTemplate.CostInfo cost = UnitsManager.Instance.GetUnitCost(unitId);
		this.cost.text = cost.Amount.ToString();
		this.cost.color = Colors.ActiveBattleButtonColors[cost.Resource];
	}

	private Sprite GetSprite(CreatureTemplate.CreatureType unitId)
	{
		if (UnitsManager.IsHumanPerson(unitId))
			return spriteHolderUnits.GetSprite(unitId.ToString());

		return spriteHolderBattleItems.GetSprite(unitId.ToString());
	}

	private void OnPointerDown(PointerEventData data)
	{
		FpsManager.Instance.PushHighFps(GetType().Name);
	}

	private void OnPointerUp(PointerEventData data)
	{
		if (!IsAnimating)
			FpsManager.Instance.PopFps(GetType().Name);
	}

	private void OnBeginDrag(PointerEventData eventData)
	{
		// Stop any ongoing animation
		TweenUtils.KillAndNull(ref tweenMoveIcon, false);

		FpsManager.Instance.PushHighFps(GetType().Name);

		// We want any drops to target underlaying cells, not the caption, so disable it
		dragEvents.GetComponent<TextV2>().raycastTarget = false;


		// We will show a scaled up version of the icon as it drags
		RectTransform iconTransform = (RectTransform)dragEvents.transform;
		iconTransform.transform.localScale = Vector3.one * 0.85f;
		tweenScale = iconTransform.DOScale(1.00f, 0.5f).SetEase(Ease.OutElastic).OnKill(() => tweenScale = null);
	}

	private void OnDrag(PointerEventData eventData)
	{
		RectTransform iconTransform = (RectTransform)dragEvents.transform;
		RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)iconTransform.parent, eventData.position, eventData.pressEventCamera, out Vector2 resultPos);
		iconTransform.localPosition = resultPos;
	}

	private void OnEndDrag(PointerEventData eventData)
	{
		FpsManager.Instance.PopFps(GetType().Name);

		// Send the result anyway
		UnitIconDropped(eventData.pointerCurrentRaycast);

		// Recover raycast target for the caption
		dragEvents.GetComponent<TextV2>().raycastTarget = true;

		// Position is recovered in OnDisable
		TweenUtils.KillAndNull(ref tweenScale);
	}

	public IEnumerator CoAnimateIconToInitialPosition()
	{
		ThrowIfAnimating();

		IsAnimating = true;

		FpsManager.Instance.PushHighFps(GetType().Name);

		bool killed = false;

		tweenMoveIcon = dragEvents.transform.
			DOLocalMove(dragStartPos, IconMoveTweenDuration).
			OnKill(() =>
			{
				tweenMoveIcon = null;
				FpsManager.Instance.PopFps(GetType().Name);
				IsAnimating = false;
				killed = true;
			});

		while (!killed)
			yield return null;
	}

	public IEnumerator CoAnimateIconToPosition(Vector3 worldPos)
	{
		// Stop any other animation
		if (IsAnimating)
			TweenUtils.KillAndNull(ref tweenMoveIcon, false);

		// Report exception after that
		ThrowIfAnimating();

		IsAnimating = true;


		FpsManager.Instance.PushHighFps(GetType().Name);

		Vector3 localPos = dragEvents.transform.parent.InverseTransformPoint(worldPos);

		bool killed = false;

		tweenMoveIcon = dragEvents.transform.
			DOLocalMove(localPos, IconMoveTweenDuration).
			SetEase(Ease.OutBack).
			OnKill(() =>
			{
				tweenMoveIcon = null;
				FpsManager.Instance.PopFps(GetType().Name);
				IsAnimating = false;
				killed = true;
			});

		while (!killed)
			yield return null;
	}

	private void ThrowIfAnimating()
	{
		if (IsAnimating)
			throw new InvalidOperationException("TeamMenuPanelUnitToUse.IsAnimating is true");
	}
}
