using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One of the six pages the Zombiepedia's book draws: the photographed page (a texture) bent
/// by the page turning animation, by its side of the book and its place in the stack:
/// Back pages lie under the turning one, Front pages are the open spread, Invisible ones
/// are the reverse of a turning page, seen only once it has passed the spine.
/// </summary>
public class ZombiepediaPageGraphics : Graphic
{
	private const float PageWidth = 194f;
	private const float PageHeight = 256f;

	private ZombiepediaMenu menu;
	private ZombiepediaMenu.PagePositionType position;
	private Texture pageTexture;

	private bool visible = true;
	private float rotating = 1f;
	private float fade;

	public ZombiepediaMenu.PageSideType PageSide { get; private set; }

	// first / last page of the book: it only lifts a little from its edge
	public bool OutsidePageAnimationMode { get; set; }

	public override Texture mainTexture
	{
		get { return pageTexture; }
	}

	public void Init(ZombiepediaMenu menu, ZombiepediaMenu.PageSideType side, ZombiepediaMenu.PagePositionType position)
	{
		this.menu = menu;
		this.position = position;
		PageSide = side;
		raycastTarget = false;

		// both sides share the spine: the left page lies to its left
		rectTransform.pivot = Vector2.zero;
		rectTransform.sizeDelta = new Vector2(PageWidth, PageHeight);
		rectTransform.anchoredPosition = new Vector2(side == ZombiepediaMenu.PageSideType.Left ? -PageWidth : 0f, -PageHeight / 2f);

		SetRotateValue(1f, ZombiepediaMenu.PageSideType.None, false);
	}

	public void SetTexture(Texture texture)
	{
		pageTexture = texture;
		SetAllDirty();
	}

	// value: -1 .. 1, how far the grabbed page is turned (-1 lies on the left, 1 on the right)
	public void SetRotateValue(float value, ZombiepediaMenu.PageSideType grabbedPage, bool onlyIfChanged)
	{
		bool newVisible = true;
		float newRotating = 1f;
		float newFade = 0f;

		bool leftTurning = grabbedPage == ZombiepediaMenu.PageSideType.Left;
		bool rightTurning = grabbedPage == ZombiepediaMenu.PageSideType.Right;
		bool left = PageSide == ZombiepediaMenu.PageSideType.Left;

		switch (position)
		{
			case ZombiepediaMenu.PagePositionType.Back:
				// shaded by the page turning over it
				if ((left && leftTurning) || (!left && rightTurning))
					newFade = Mathf.Abs(value);
				break;

			case ZombiepediaMenu.PagePositionType.Front:
				if (left && leftTurning)
				{
					newVisible = value < 0f;
					newRotating = -value;
				}
				else if (!left && rightTurning)
				{
					newVisible = value > 0f;
					newRotating = value;
				}
				newFade = 1f - newRotating;
				break;

			case ZombiepediaMenu.PagePositionType.Invisible:
				if (left && rightTurning)
				{
					newVisible = value < 0f;
					newRotating = -value;
				}
				else if (!left && leftTurning)
				{
					newVisible = value > 0f;
					newRotating = value;
				}
				else
				{
					newVisible = false;
				}
				newFade = 1f - newRotating;
				break;

			default:
				newVisible = false;
				break;
		}

		newRotating = Mathf.Clamp01(newRotating);
		if (onlyIfChanged && newVisible == visible && newRotating == rotating && newFade == fade)
			return;

		visible = newVisible;
		rotating = newRotating;
		fade = newFade;
		SetVerticesDirty();
	}

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		var animation = GetAnimation();
		if (!visible || pageTexture == null || animation == null)
		{
			vh.Clear();
			return;
		}

		animation.SetFade(fade, Colors.ZombiepediaFade);
		animation.UpdateVerticies(vh, rotating);
	}

	private ZombiepediaAnimation GetAnimation()
	{
		if (menu == null)
			return null;

		bool outside = OutsidePageAnimationMode && position == ZombiepediaMenu.PagePositionType.Front;
		if (PageSide == ZombiepediaMenu.PageSideType.Left)
			return outside ? menu.AnimationFlipOutLeft : menu.AnimationFlipLeft;

		return outside ? menu.AnimationFlipOutRight : menu.AnimationFlipRight;
	}
}
