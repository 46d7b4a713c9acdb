/*
 * Animates reward icons that burst from a start point, wobble toward a HUD icon or a given world
 * position, and credit a share of the amount as each one lands. The public Animate overloads turn
 * images or points into AnimPosition world points and pick the destination and sprites.
 * GetSequence then builds a paused DOTween sequence, and a coroutine plays it after GetDelay has
 * spaced it from the previous animation. Each item moves out to a random point, flies along a
 * sine-wobbled path, and restarts a 2x-to-1x pulse of an image at the destination. activeTweens is
 * shared by all these paths: adding to an empty list pushes high FPS, and emptying it pops FPS.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FlyingMoney : MonoBehaviour {
	/// <summary>
	/// Caps the number of images per animation; for example, 100 coins at 5 per image would be 20
	/// images, but only 6 are shown.
	/// </summary>
	private const int MaxItems = 6;
	/// <summary>
	/// Minimum gap between the start times of queued animations, used by GetDelay.
	/// </summary>
	public const float TimeInterval = 0.15f;

	[SerializeField] private DG.Tweening.Ease phase1Ease = DG.Tweening.Ease.OutCubic;
	/// <summary>
	/// Integer bounds, so Unity's int Random.Range yields 30 to 39, never 40; the result is
	/// multiplied by the item's lossyScale.x.
	/// </summary>
	[SerializeField] private int phase1MinDistance = 30;
	[SerializeField] private int phase1MaxDistance = 40;
	[SerializeField] private float phase1MinDuration = 0.3f;
	[SerializeField] private float phase1MaxDuration = 1f;

	[SerializeField] private DG.Tweening.Ease phase2Ease = DG.Tweening.Ease.InCubic;
	/// <summary>
	/// Curve that shrinks the wobble near the start and end of the flight.
	/// </summary>
	[SerializeField] private Interpolate.EaseType limitAmpEase = Interpolate.EaseType.EaseOutQuad;
	[SerializeField] private float phase2Duration = 1.25f;
	[SerializeField] private float minAmplitude = 10;
	[SerializeField] private float maxAmplitude = 30;
	/// <summary>
	/// Distance from the nearer endpoint that is used as the ease duration for the wobble
	/// amplitude.
	/// </summary>
	[SerializeField] private float distToLimitAmplitude = 20;
	/// <summary>
	/// Sine cycles per second of the wobble, driven by Time.time.
	/// </summary>
	[SerializeField] private float frequency = 1;

	[SerializeField] private DG.Tweening.Ease phase3Ease = DG.Tweening.Ease.OutCirc;
	[SerializeField] private float phase3Duration = 0.5f;

	[SerializeField] private FlyingMoneyExplosion flyingMoneyExplosionPrefab;

	[SerializeField] private Sprite spriteCoin;
	[SerializeField] private Sprite spriteBadge;
	[SerializeField] private Sprite spriteXp;
	[SerializeField] private Sprite spriteStamina;
	[SerializeField] private Sprite spritePack;
	[SerializeField] private Sprite spriteDetail;
	[SerializeField] private SpriteHolder itemsTypeHolder;
	[SerializeField] private SpriteHolder paintsHolder;

	/// <summary>
	/// Static scratch buffer for GetWorldCorners, shared with AnimPosition; corners 0 and 2 are
	/// bottom-left and top-right, so their midpoint is the rect's center.
	/// </summary>
	private static Vector3[] corners = new Vector3[4];

	/// <summary>
	/// Holds running sequences and destination scale tweens; only the change between empty and
	/// non-empty triggers PushHighFps or PopFps.
	/// </summary>
	private List<Tween> activeTweens = new List<Tween>();

	/// <summary>
	/// Scheduled start of the latest queued animation, which can lie in the future when calls
	/// arrive faster than TimeInterval.
	/// </summary>
	private float lastAnimationTime;

	public SpriteHolder PaintsHolder => paintsHolder;

	private void OnDestroy() {
		// Pops only once, since a single push covers every active tween.
		if (activeTweens.Count > 0) {
			FpsManager.Instance.PopFps(GetType().Name);
		}
		foreach (Tween tween in activeTweens) {
			tween.Kill();
		}
		activeTweens = null;
	}

	// schedules animations not to start at the same time
	private float GetDelay(Options options) {
		// Skipping leaves lastAnimationTime untouched, so it does not take a queue slot.
		if ((options & Options.SkipDelay) != 0) {
			return 0f;
		}

		float now = Time.time;
		float delay = 0f;

		// For example, last=10.00 and now=10.05 gives delay 0.10 and last=10.15; a second call at
		// 10.05 gives delay 0.25 and last=10.30.
		if (lastAnimationTime + TimeInterval > now) {
			delay = lastAnimationTime + TimeInterval - now;
			lastAnimationTime += TimeInterval;
		} else {
			delay = 0f;
			lastAnimationTime = now;
		}

		return delay;
	}

	/// <summary>
	/// Passes a null destination, so the coins bar icon center is used.
	/// </summary>
	public void AnimateCoins(Image startImage, int amount) => AnimateCurrency(new AnimPosition(startImage), null, amount, InGameCurrencies.Coins);

	public void AnimateCoins(Vector3 startWorldPos, int amount) => AnimateCurrency(new AnimPosition(startWorldPos), null, amount, InGameCurrencies.Coins);

	public void AnimateBadges(Vector3 startWorldPos, int amount) => AnimateCurrency(new AnimPosition(startWorldPos), null, amount, InGameCurrencies.Badges);

	public void AnimateExperience(Image startImage, int amount) => AnimateExperience(new AnimPosition(startImage), amount);

	public void AnimateExperience(AnimPosition startPos, int amount, System.Action completeCallback = null, Options options = Options.None) => AnimateExperience(startPos.WorldPos, amount, startPos.Sprite, completeCallback, options);

	public void AnimateStamina(Image startImage, int amount) => AnimateStamina(new AnimPosition(startImage), amount);

	public void AnimateStamina(AnimPosition startPos, int amount, System.Action completeCallback = null, Options options = Options.None) => AnimateStamina(startPos.WorldPos, amount, startPos.Sprite, completeCallback, options);

	public void AnimatePacks(Image startImage, int amount) => AnimatePacks(new AnimPosition(startImage), amount);

	public void AnimatePacks(AnimPosition startPos, int amount, System.Action completeCallback = null, Options options = Options.None) =>
		AnimatePacks(startPos.WorldPos, amount, startPos.Sprite, () => {
			// Resumes the shop's pack-change events when the packs land, before the caller's
			// callback runs.
			Shop.Instance.ResumeEventPacksChanged();
			completeCallback?.Invoke();
		}, options);

	public void AnimateItems(Image startImage, Image destImage, List<Sprite> sprites, System.Action completeCallback = null, Options options = Options.None) =>
		AnimateItems(new AnimPosition(startImage), new AnimPosition(destImage), sprites, completeCallback, options);

	public void AnimateItems(Image startImage, Vector3 destWorldPos, List<Sprite> sprites, System.Action completeCallback = null) =>
		AnimateItems(new AnimPosition(startImage), new AnimPosition(destWorldPos), sprites, completeCallback);

	public void AnimateItems(Vector3 startWorldPos, Image destImage, List<Sprite> sprites, System.Action completeCallback = null, Options options = Options.None) =>
		AnimateItems(new AnimPosition(startWorldPos), new AnimPosition(destImage), sprites, completeCallback, options);

	public void AnimateItems(AnimPosition startPos, AnimPosition destPos, List<Sprite> sprites, System.Action completeCallback = null, Options options = Options.None) =>
		AnimateItems(startPos.WorldPos, destPos.WorldPos, destPos.Sprite, sprites, completeCallback, options);

	public void AnimateCurrency(
		AnimPosition startPos,
		AnimPosition destPos,
		int amount,
		InGameCurrencies currency,
		System.Action completeCallback = null,
		Options options = Options.None,
		AnimationStepCompletedCallback stepCompleteCallback = null) {
		// A null start or a non-positive amount completes at once, with no animation and nothing
		// credited.
		if (startPos == null) {
			completeCallback?.Invoke();
			return;
		}
		if (amount <= 0) {
			completeCallback?.Invoke();
			return;
		}

		Image destinationImage = null;
		Sprite flyingSprite = null;
		// Only Badges and Coins are handled; any other currency throws before anything is created.
		switch (currency) {
			case InGameCurrencies.Badges:
				destinationImage = MenuManager.Instance.BadgesBar.Icon;
				flyingSprite = spriteBadge;
				break;
			case InGameCurrencies.Coins:
				destinationImage = MenuManager.Instance.CoinsBar.Icon;
				flyingSprite = spriteCoin;
				break;
			default:
				throw new Exception("Unexpected currency type for animate: " + currency);
		}

		Vector3 destWorldPos;
		if (destPos == null) {
			destinationImage.rectTransform.GetWorldCorners(corners);
			destWorldPos = (corners[0] + corners[2]) / 2f;
		} else {
			destWorldPos = destPos.WorldPos;
		}

		// By default each landing item credits its share from the stash, so the shares add up to
		// amount.
		if (stepCompleteCallback == null) {
			stepCompleteCallback = (amountInStep) => {
				MoneyManager.Instance.AddCurrencyFromStash(currency, amountInStep);
			};
		}

		// Declared before assignment so the OnComplete lambda can capture the sequence it belongs
		// to.
		Sequence sequence = null;

		int amountPerFlyingItem;
		// For example, 12 coins at 5 each gives 3 images, while 12 badges gives 12, capped to 6.
		if (currency == InGameCurrencies.Badges) {
			amountPerFlyingItem = 1;
		} else {
			amountPerFlyingItem = 5;
		}

		// The currency sprite is both the flying image and the image pulsed at the destination.
		sequence = GetSequence(startPos.WorldPos,
			i => flyingSprite,
			destWorldPos,
			flyingSprite,
			amount,
			amountPerFlyingItem,
			stepCompleteCallback,
			options)
			.OnComplete(() => {
				OnSequenceCompleted(sequence, completeCallback);
			});

		// GetDelay runs now, so the queue slot is reserved at call time even though playback
		// waits.
		StartCoroutine(PlaySequence(sequence, GetDelay(options)));
	}

	public void AnimateExperience(Vector3 startWorldPos, int amount, Sprite itemSprite = null, System.Action completeCallback = null, Options options = Options.None) {
		if (amount <= 0) {
			completeCallback?.Invoke();
			return;
		}

		// Flies to the rank bar icon's center, pulses that icon's own sprite, and uses 5 XP per
		// image.
		Image destinationImage = MenuManager.Instance.RankBar.Icon;
		destinationImage.rectTransform.GetWorldCorners(corners);
		Vector3 destWorldPos = (corners[0] + corners[2]) / 2f;

		if (itemSprite == null) {
			itemSprite = spriteXp;
		}

		Sequence sequence = null;
		sequence = GetSequence(startWorldPos,
			i => itemSprite,
			destWorldPos,
			destinationImage.sprite,
			amount,
			5,
			(amountInStep) => {
				RankStorage.Instance.AddXPFromStash(amountInStep);
			},
			options)
			.OnComplete(() => {
				OnSequenceCompleted(sequence, completeCallback);
			});

		StartCoroutine(PlaySequence(sequence, GetDelay(options)));
	}

	public void AnimateStamina(Vector3 startWorldPos, int amount, Sprite itemSprite = null, System.Action completeCallback = null, Options options = Options.None) {
		if (amount <= 0) {
			completeCallback?.Invoke();
			return;
		}

		Image destinationImage = MenuManager.Instance.StaminaBar.Icon;
		destinationImage.rectTransform.GetWorldCorners(corners);
		Vector3 destWorldPos = (corners[0] + corners[2]) / 2f;

		if (itemSprite == null) {
			itemSprite = spriteStamina;
		}

		Sequence sequence = null;
		sequence = GetSequence(startWorldPos,
			i => itemSprite,
			destWorldPos,
			destinationImage.sprite,
			amount,
			1,
			(amountInStep) => {
				StaminaManager.Instance.AddFromStash(amountInStep);
			},
			options)
			.OnComplete(() => {
				OnSequenceCompleted(sequence, completeCallback);
			});

		StartCoroutine(PlaySequence(sequence, GetDelay(options)));
	}

	public void AnimatePacks(Vector3 startWorldPos, int amount, Sprite itemSprite, System.Action completeCallback = null, Options options = Options.None) {
		if (amount <= 0) {
			completeCallback?.Invoke();
			return;
		}

		Image destinationImage = MenuManager.Instance.BottomButtonsPanel.ShopButton.image;
		destinationImage.rectTransform.GetWorldCorners(corners);
		Vector3 destWorldPos = (corners[0] + corners[2]) / 2f;

		if (itemSprite == null) {
			itemSprite = spritePack;
		}

		Sequence sequence = null;
		sequence = GetSequence(startWorldPos,
			i => itemSprite,
			destWorldPos,
			destinationImage.sprite,
			amount,
			1,
			null,
			options)
			.OnComplete(() => {
				OnSequenceCompleted(sequence, completeCallback);
			});

		StartCoroutine(PlaySequence(sequence, GetDelay(options)));
	}

	public void AnimateItems(Vector3 startWorldPos, Vector3 destWorldPos, Sprite spriteToScaleAtDestPos, List<Sprite> items, System.Action completeCallback = null, Options options = Options.None) {
		if (items == null || items.Count == 0) {
			completeCallback?.Invoke();
			return;
		}

		Sequence sequence = null;
		// Each sprite becomes one image, but only the first MaxItems sprites appear, because
		// itemSpriteFunc is called only for indexes below the capped count.
		sequence = GetSequence(startWorldPos,
			i => items[i],
			destWorldPos,
			spriteToScaleAtDestPos,
			items.Count,
			1,
			null,
			options)
			.OnComplete(() => {
				OnSequenceCompleted(sequence, completeCallback);
			});

		StartCoroutine(PlaySequence(sequence, GetDelay(options)));
	}

	private void OnSequenceCompleted(Sequence sequence, System.Action completeCallback) {
		// Remove returns false if the sequence was already removed, so FPS is popped only on a
		// real transition to empty.
		if (activeTweens.Remove(sequence) && activeTweens.Count == 0) {
			FpsManager.Instance.PopFps(GetType().Name);
		}

		completeCallback?.Invoke();
	}

	private IEnumerator PlaySequence(Sequence sequence, float delay) {
		// wait for configured delay before playing the sequence
		if (delay > 0) {
			yield return new WaitForSeconds(delay);
		}

		// The sequence was created paused; starting it fires OnStart, which shows the explosion.
		sequence.Play();
	}

	private Sequence GetSequence(
		Vector3 startPos,
		Func<int, Sprite> itemSpriteFunc,
		Vector3 targetPos,
		Sprite spriteToScaleAtDestPos,
		int totalAmount,
		int amountPerItem,
		AnimationStepCompletedCallback callback = null,
		Options options = Options.None) {


		// Both points take this object's z so every image moves in its plane.
		startPos.z = transform.position.z;
		targetPos.z = transform.position.z;

		// ceil(totalAmount/amountPerItem)
		int numberOfItems = (totalAmount - 1) / amountPerItem + 1;
		if (numberOfItems > MaxItems) {
			numberOfItems = MaxItems;
		}

		// Keeps the flying images drawn above sibling UI.
		transform.SetAsLastSibling();

		Sequence finalSequence = DOTween.Sequence().Pause();

		if ((options & Options.SkipExplosion) == 0) {
			// The explosion is placed now but activated, with its sound, only when the sequence
			// actually starts.
			FlyingMoneyExplosion explosion = Instantiate(flyingMoneyExplosionPrefab);
			explosion.transform.SetParent(transform, false);
			explosion.transform.position = startPos;
			finalSequence.OnStart(() => {
				SoundManager.Instance.RewardExplosion();

				explosion.gameObject.SetActive(true);
			});
		}

		// Counts landed items; shared by the per-item closures and the scale tween's completion.
		int numStepsFinished = 0;
		Tweener tweenImageScale = null;
		Vector3 scale = new Vector3(2, 2, 2);
		if (spriteToScaleAtDestPos != null) {
			Image imageToScale = Instantiate(CommonUIPrefabs.Instance.Image, transform, false);
			imageToScale.name = spriteToScaleAtDestPos.name + " scale";
			imageToScale.sprite = spriteToScaleAtDestPos;
			imageToScale.SetNativeSize();
			imageToScale.transform.localScale = scale;
			// Auto-kill is off so the tween survives completion and can be restarted on each
			// landing. It is killed and its image destroyed only after the last item lands.
			tweenImageScale = imageToScale.rectTransform.DOScale(1, phase3Duration)
				.SetEase(phase3Ease)
				.SetAutoKill(false)
				.Pause()
				.OnKill(() => {
					// Clearing the captured reference makes later landings skip the pulse.
					tweenImageScale = null;
				})
				.OnStart(() => {
					imageToScale.transform.position = targetPos;
					imageToScale.gameObject.SetActive(true);
				})
				.OnComplete(() => {
					// Earlier completions leave the tween and image in place for the next landing.
					if (numStepsFinished == numberOfItems) {
						if (activeTweens.Remove(tweenImageScale) && activeTweens.Count == 0) {
							FpsManager.Instance.PopFps(GetType().Name);
						}
						tweenImageScale.Kill(false);
						Destroy(imageToScale.gameObject);
					}
				});

			// The scale tween counts as active, so it alone can trigger the FPS push.
			if (activeTweens.Count == 0) {
				FpsManager.Instance.PushHighFps(GetType().Name);
			}

			activeTweens.Add(tweenImageScale);
		}

		int amountLeft = totalAmount;
		for (int i = 0; i < numberOfItems; i++) {
			// The amount is split evenly with the remainder on the last item: 12 over 3 gives
			// 4,4,4; 13 gives 4,4,5.
			int amountInItem = (i < numberOfItems - 1) ? totalAmount / numberOfItems : amountLeft;
			amountLeft -= amountInItem;

			// The last item takes amountLeft, so this check cannot pass.
			if (i == numberOfItems - 1 && amountLeft != 0) {
				// this should never ever happen
				throw new InvalidOperationException();
			}

			Sprite itemSprite = itemSpriteFunc(i);
			Image image = Instantiate(CommonUIPrefabs.Instance.Image, transform, false);
			image.name = itemSprite.name;
			image.sprite = itemSprite;
			image.SetNativeSize();
			image.gameObject.SetActive(true);

			// AddBackground may wrap the image in a container; go is the object that moves and is
			// destroyed.
			GameObject go = AddBackground(itemSprite.name, image.gameObject);
			RectTransform objTransform = (RectTransform)go.transform;
			objTransform.position = startPos;
			// distance to move the object, scaled by the object's lossyScale.x
			float distance = UnityEngine.Random.Range(phase1MinDistance, phase1MaxDistance);
			// Random direction in the XY plane: the right vector rotated about z by a whole-degree
			// angle from 0 to 359.
			Vector3 phase1Dir = Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.forward) * Vector3.right;
			Vector3 phase1TargetPos = startPos + phase1Dir * (distance * objTransform.lossyScale.x);
			float phase1Duration = UnityEngine.Random.Range(phase1MinDuration, phase1MaxDuration);

			// Perpendicular to the line from the burst point to the target; the wobble is applied
			// along it.
			Vector3 shiftDirection = (targetPos - phase1TargetPos).normalized;
			shiftDirection = new Vector3(shiftDirection.y, -shiftDirection.x);

			// phase2Pos is the tweened point on the straight path; OnUpdate adds the wobble to it.
			Vector3 phase2Pos = Vector3.zero;
			float randomPhase = UnityEngine.Random.Range(0, 2 * Mathf.PI);
			float amplitude = UnityEngine.Random.Range(minAmplitude, maxAmplitude);

			// Per item: move outward, hold 0.1 seconds, then fly to the target.
			Sequence s = DOTween.Sequence()
				.OnStart(() => {
					go.SetActive(true);
				})
				.Append(objTransform.DOMove(phase1TargetPos, phase1Duration, false).SetEase(phase1Ease))
				.AppendInterval(0.1f)
				.Append(DOTween.To(() => phase1TargetPos, p => phase2Pos = p, targetPos, phase2Duration)
					.SetEase(phase2Ease)
					.OnUpdate(() => {
						// Uses the distance to the nearer endpoint so the wobble scale depends on
						// closeness to either end of the path.
						float distFromStart = Mathf.Min((phase2Pos - phase1TargetPos).magnitude, (phase2Pos - targetPos).magnitude);
						Interpolate.Function ease = Interpolate.Ease(limitAmpEase);
						float t = ease(0.0f, 1.0f, distFromStart, distToLimitAmplitude);
						float lastAmplitude = amplitude * t;

						float time = Time.time;
						// Uses the global Time.time; randomPhase keeps the items out of step with
						// each other.
						float shift = Mathf.Sin(2 * Mathf.PI * frequency * time + randomPhase) * lastAmplitude;

						objTransform.position = phase2Pos + shiftDirection * shift;
					}))
				.OnComplete(() => {
					// On landing: credit this item's share, count it, restart the pulse, play the
					// sound, and remove the item.
					if (callback != null) {
						callback(amountInItem);
					}
					numStepsFinished++;

					if (tweenImageScale != null) {
						tweenImageScale.Pause();
						// Resetting the start value to 2x makes every landing restart the pulse
						// from full size.
						tweenImageScale.ChangeStartValue(scale);
						tweenImageScale.Play();
					}
					SoundManager.Instance.RewardGained();

					Destroy(go);
				});

			// All items are inserted at time 0 so they fly together; the sequence completes after
			// the slowest one.
			finalSequence.Insert(0, s);
		}

		// The push happens here only when no scale tween was added above.
		if (activeTweens.Count == 0) {
			FpsManager.Instance.PushHighFps(GetType().Name);
		}
		activeTweens.Add(finalSequence);
		return finalSequence;
	}

	/// <summary>
	/// Identifies the sprite by name as an item or a car part; anything else is returned unwrapped.
	/// </summary>
	private GameObject AddBackground(string itemSpriteName, GameObject go) {
		bool isItem = false;
		bool isCarPart = false;
		if (ItemStorage.Instance.IsValidItemId(itemSpriteName)) {
			isItem = true;
		} else {
			CarPartId domain;
			CarPartsManager.ParsePart(itemSpriteName, out domain, false);
			if (domain != CarPartId.Invalid) {
				isCarPart = true;
			}
		}
		if (!isItem && !isCarPart) {
			return go;
		}

		Sprite bgSprite;
		if (isItem) {
			ItemType itemType = ItemStorage.Instance.GetAbstractItem(itemSpriteName, true).Type;
			// Rare items get the magenta background, other items white, and car parts blue.
			string type = (itemType == ItemType.RareItem) ? "Magenta" : "White";
			bgSprite = itemsTypeHolder.GetSprite(type);
		} else {
			bgSprite = itemsTypeHolder.GetSprite("Blue");
		}

		RectTransform container = Instantiate(CommonUIPrefabs.Instance.Empty, transform, false);
		container.name = "bgContainer";
		// The item moves into the container, so the container is what flies and is destroyed.
		go.transform.SetParent(container, false);

		Image rotatingBackground = Instantiate(CommonUIPrefabs.Instance.Image, container, false);
		rotatingBackground.name = bgSprite.name;
		// Placed first so it renders behind the item.
		rotatingBackground.transform.SetAsFirstSibling();
		rotatingBackground.sprite = bgSprite;
		rotatingBackground.SetNativeSize();
		rotatingBackground.gameObject.SetActive(true);
		// Spins and fades endlessly for the container's lifetime.
		rotatingBackground.transform.DOLocalRotate(new Vector3(0f, 0f, -360f), 5f, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Restart).SetEase(Ease.Linear);

		rotatingBackground.DOFade(0.8f, 0.1f).SetLoops(-1, LoopType.Yoyo);

		if (isCarPart) {
			Sprite pixSprite = spriteDetail;
			Image pixEffect = Instantiate(CommonUIPrefabs.Instance.Image, container, false);
			pixEffect.name = pixSprite.name;
			// Also placed first, so it ends up behind the background; the draw order is effect,
			// background, item.
			pixEffect.transform.SetAsFirstSibling();
			pixEffect.sprite = pixSprite;
			pixEffect.SetNativeSize();
			pixEffect.gameObject.SetActive(true);
		}

		return container.gameObject;
	}

	/// <summary>
	/// Captures a world point and sprite once, at construction; later movement of the source image
	/// is not reflected.
	/// </summary>
	public class AnimPosition {
		public Vector3 WorldPos {
			get; private set;
		}

		public Sprite Sprite {
			get; private set;
		}

		public AnimPosition(Image image) : this(image, default(Vector2)) {
		}

		public AnimPosition(Image image, Vector2 localShift) {
			image.rectTransform.GetWorldCorners(corners);
			Vector3 destWorldPos = (corners[0] + corners[2]) / 2;
			// A zero shift skips the conversion; a non-zero one is applied in the parent's local
			// space, then converted back to world space.
			if (localShift != default(Vector2)) {
				RectTransform parent = (RectTransform)image.transform.parent;
				Vector3 local = parent.InverseTransformPoint(destWorldPos);
				local += new Vector3(localShift.x, localShift.y, 0);
				destWorldPos = parent.TransformPoint(local);
			}

			WorldPos = destWorldPos;
			Sprite = image.sprite;
		}

		public AnimPosition(Vector3 worldPos, Sprite sprite = null) {
			WorldPos = worldPos;
			Sprite = sprite;
		}
	}

	/// <summary>
	/// Receives the share of the total carried by one landed item.
	/// </summary>
	public delegate void AnimationStepCompletedCallback(int amountInStep);

	/// <summary>
	/// Flags can be combined, for example SkipDelay | SkipExplosion.
	/// </summary>
	[Flags]
	public enum Options {
		None = 0,
		SkipDelay = 1 << 0,
		SkipExplosion = 1 << 1
	}
}
