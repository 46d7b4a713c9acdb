/*
 * Draws a resource as a horizontal fill bar driven by a ResourceInfo bound once in Init. Each
 * ResourceChanged event and each enable runs RecheckBar, which turns Resource / MaxValue into a
 * fraction. It then flashes a white strip over the changed span, resizes the fill and moves the
 * bubbles to its edge. At exactly full it starts looping bounce and blink tweens, which are
 * stopped, with icon and colour restored, once the bar drops below full.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class WaterBar : MonoBehaviour
{
	private const string AnimationKey = "bubbles_";

	[SerializeField]
	private Image icon;
	[SerializeField]
	private Image borderedBackground;
	[SerializeField]
	private Image background;
	[SerializeField]
	private Image bubbles;
	[SerializeField]
	private Image whitestripSizeable;
	[SerializeField]
	private Image whitestrip;

	[SerializeField]
	private Mask mask;

	[SerializeField]
	private TextV2 resourceCount;


	[SerializeField]
	private Animator bubblesAnimator;

	private float bubblesLength;
	private float backgroundLength;
		
	private float storagedY;
	private Color storaged;

	private Sequence iconSequence;
	private Sequence fadeSequence;
	private bool isPlayingFilledBarAnimation;

	private WaterManager.ResourceInfo resourceInfo;
	protected WaterManager.ResourceInfo ResourceInfo
	{
		get
		{
			return resourceInfo;
		}
	}

	public virtual void Init(WaterManager.ResourceInfo resourceInfo)
	{
		// A second Init throws, since it would add a second ResourceChanged subscription.
		if(this.resourceInfo != null)
		{
			throw new System.InvalidOperationException();
		}

		this.resourceInfo = resourceInfo;

		resourceInfo.ResourceChanged += OnResourceChanged;

		bubblesLength = bubbles.sprite.bounds.extents.x * 2;		
		// Two units narrower than the background sprite, matching the mask, which is inset by 2 on
		// each axis.
		backgroundLength = borderedBackground.sprite.bounds.extents.x * 2 - 2;

		mask.rectTransform.sizeDelta = borderedBackground.rectTransform.sizeDelta - Vector2.one * 2;

		bubblesAnimator.Play(AnimationKey + resourceInfo.Type.ToString(), 0, 0.001f);

		RecheckBar(0);
	}
	
	private void OnEnable()
	{
		RecheckBar(0);

		if(resourceInfo != null)
		{
			bubblesAnimator.Play(AnimationKey + resourceInfo.Type.ToString(), 0, 0.001f);
		}
	}

	private void OnDestroy()
	{
		if(resourceInfo != null)
		{
			resourceInfo.ResourceChanged -= OnResourceChanged;
		}
	}

	private void OnResourceChanged(int delta)
	{
		// Changes arriving while inactive are skipped. OnEnable later redraws with delta 0 to
		// catch up, so no strip flashes for them.
		if(!gameObject.activeInHierarchy)
			return;

		RecheckBar(delta);
	}

	protected virtual void RecheckBar(int delta)
	{
		if(resourceInfo == null)
		{
			return;
		}

		float percent = (float)resourceInfo.Resource / (float)resourceInfo.MaxValue;

		DoStrip(delta, percent);
		DoUpdate(percent);
		
		if(percent == 1 && !isPlayingFilledBarAnimation)
		{
			StartFilledBarAnim();
		}
		else if(percent < 1 && isPlayingFilledBarAnimation)
		{
			EndFilledBarAnim();
		}
	}

	/// <summary>
	/// Example with MaxValue 10 and L = backgroundLength: going from 4 to 7 (delta 3) gives percent
	/// 0.7, width 0.3 L and x 0.4 L, covering the added span. Going from 7 to 4 gives percent 0.4,
	/// the same width and x 0.4 L, covering the removed span.
	/// </summary>
	private void DoStrip(int delta, float percent)
	{
		whitestrip.gameObject.SetActive(percent > 0);

		// Alpha is reset to opaque at once, then faded out over 0.5 s.
		whitestripSizeable.DOFade(1.0f, 0);

		Vector2 newSizeStrip = whitestripSizeable.rectTransform.sizeDelta;
		newSizeStrip.x = backgroundLength * Mathf.Abs(delta) / resourceInfo.MaxValue;
		whitestripSizeable.rectTransform.sizeDelta = newSizeStrip;

		Vector2 newPosStrip = whitestripSizeable.rectTransform.anchoredPosition;
		newPosStrip.x = backgroundLength * (percent - (delta > 0 ? ((float)delta / resourceInfo.MaxValue) : 0));
		whitestripSizeable.rectTransform.anchoredPosition = newPosStrip;

		whitestripSizeable.DOFade(0f, 0.5f);
	}

	private void DoUpdate(float percent)
	{
		Vector2 newSize = background.rectTransform.sizeDelta;
		newSize.x = backgroundLength * percent;
		// The fill keeps a minimum width of 0.1, even at zero.
		if (newSize.x < 0.1f)
		{
			newSize.x = 0.1f;
		}
		background.rectTransform.sizeDelta = newSize;

		resourceCount.text = resourceInfo.Resource.ToString();

		bubbles.transform.localPosition = new Vector3(backgroundLength * percent - bubblesLength, 0, 0);
	}

	private void StartFilledBarAnim()
	{
		storagedY = icon.rectTransform.localPosition.y;
		storaged = background.color;

		// Both loops last 1.02 s per cycle (0.1+0.12+0.1+0.1+0.6 and 0.1+0.82+0.1), so bounce and
		// blink stay in step. SetLoops(-1) repeats them until EndFilledBarAnim kills them.
		iconSequence = DOTween.Sequence();
		fadeSequence = DOTween.Sequence();

		isPlayingFilledBarAnimation = true;

		iconSequence.Append(icon.rectTransform.DOLocalMoveY(storagedY + 5, 0.1f));
		iconSequence.Append(icon.rectTransform.DOLocalMoveY(storagedY - 2, 0.12f));
		iconSequence.Append(icon.rectTransform.DOLocalMoveY(storagedY + 1, 0.1f));
		iconSequence.Append(icon.rectTransform.DOLocalMoveY(storagedY, 0.1f));

		iconSequence.AppendInterval(0.6f);

		iconSequence.SetLoops(-1).Play();

		fadeSequence.Append(background.DOColor(Colors.BlinkingBarColors[resourceInfo.Type], 0.1f)); 
		fadeSequence.Append(background.DOColor(new Color(storaged.r, storaged.g, storaged.b, 1), 0.82f));

		fadeSequence.AppendInterval(0.1f);
		
		fadeSequence.SetLoops(-1).Play();
	}

	private void EndFilledBarAnim()
	{
		isPlayingFilledBarAnimation = false;

		// Tweens are killed without completing, then the stored colour and icon height are set
		// back directly.
		fadeSequence.Kill(false);
		background.color = storaged;

		iconSequence.Kill(false);
		icon.rectTransform.localPosition = new Vector3(icon.rectTransform.localPosition.x, storagedY, icon.rectTransform.localPosition.z);
	}
}
