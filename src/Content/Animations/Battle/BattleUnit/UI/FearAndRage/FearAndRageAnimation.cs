/*
 * Shows a unit's morale indicators: fear, rage, elite and necromancer, each kept as its own flag.
 * Start and Stop change one flag, and the object only refreshes when that flag actually changes.
 * The refresh shows the object only if some flag is set. It then recolours and re-tweens the glow,
 * toggles the rotating light for elite, and plays the fear or rage animation and the elite sprite.
 * The glow colour goes necromancer first, then rage, fear and elite, while the fear-or-rage sprite
 * prefers rage. The glow tween is killed when the object is destroyed.
 */
using UnityEngine;
using DG.Tweening;

public class FearAndRageAnimation : MonoBehaviour
{
	public enum AnimationType
	{
		None,
		Fear,
		Rage,
		Elite,
		Necromancer
	}

	#pragma warning disable 649

	[SerializeField]
	private Animator animator;

	[SerializeField]
	private Animator animatorLightRotation;

	[SerializeField]
	private SpriteRenderer spriteGlow;

	[SerializeField]
	private SpriteRenderer spriteFearOrRage;

	[SerializeField]
	private SpriteRenderer spriteElite;

	#pragma warning restore 649

	/// <summary>
	/// Holds the running glow tween. It is killed before a new one starts and when the object is
	/// destroyed.
	/// </summary>
	private Tweener glowTween;

	/// <summary>
	/// Animator state hashes are computed once per instance instead of hashing strings on every
	/// play.
	/// </summary>
	private int animFear = Animator.StringToHash("Fear");
	private int animRage = Animator.StringToHash("Rage");
	private int animAppear = Animator.StringToHash("Appear");
	private int animAppearLightRotation = Animator.StringToHash("AppearLightRotation");

	private bool isFearActive;
	private bool isRageActive;
	private bool isEliteActive;
	private bool isNecromancerActive;

	/// <summary>
	/// Every glow colour carries GLOW_ALPHA_MAX as its alpha; the Color32 one converts it to the
	/// 0–255 byte scale.
	/// </summary>
	private Color colorGlowFear = new Color(0, 0, 1, GLOW_ALPHA_MAX);
	private Color colorGlowRage = new Color(1, 0, 0, GLOW_ALPHA_MAX);
	private Color colorGlowNecromancer = new Color32(0, 120, 252, (byte)Mathf.RoundToInt(GLOW_ALPHA_MAX * 255)); // 0, 120, 252
	private Color colorGlowElite = new Color(1, 0.8f, 0, GLOW_ALPHA_MAX);

	private const float GLOW_ALPHA_MAX = 0.3f;

	/// <summary>
	/// Cached states, compared against new ones so animations and tweens restart only when
	/// something changes.
	/// </summary>
	private AnimationType currentFearOrRageAnim;
	private AnimationType currentGlowColor;
	private bool isLoopingGlow;

	private void OnDestroy()
	{
		TweenUtils.KillAndNull(ref glowTween);
	}

	public void StartIndication(AnimationType type)
	{
		ChangeIndication(type, true);
	}

	public void StopIndication(AnimationType type)
	{
		// Stopping does nothing when any serialized reference is missing or destroyed. Start has
		// no such check.
		if (animator == null
			|| animatorLightRotation == null
			|| spriteGlow == null
			|| spriteFearOrRage == null
			|| spriteElite == null
			)
		{
			return;
		}

		ChangeIndication(type, false);
	}

	private void ChangeIndication(AnimationType type, bool active)
	{
		// Requests matching the current flag return at once, so animations are not replayed.
		var isActive = IsActive(type);
		if (isActive == active)
		{
			return;
		}

		SetActive(type, active);
		UpdateIndication();
	}

	private bool IsActive(AnimationType type)
	{
		switch (type)
		{
			case AnimationType.Fear: return isFearActive;
			case AnimationType.Rage: return isRageActive;
			case AnimationType.Necromancer: return isNecromancerActive;
			// Any type other than Fear, Rage or Necromancer, None included, reads and writes the
			// elite flag.
			default: return isEliteActive;
		}
	}

	private void SetActive(AnimationType type, bool active)
	{
		switch (type)
		{
			case AnimationType.Fear: isFearActive = active; break;
			case AnimationType.Rage: isRageActive = active; break;
			case AnimationType.Necromancer: isNecromancerActive = active; break;
			default: isEliteActive = active; break;
		}
	}

	public void StopAllIndications()
	{
		// If nothing is active, it returns early so the object is not toggled and no tween is
		// touched.
		if (!isFearActive && !isRageActive && !isEliteActive && !isNecromancerActive)
		{
			return;
		}

		isFearActive = false;
		isRageActive = false;
		isEliteActive = false;
		isNecromancerActive = false;

		UpdateIndication();
	}

	private AnimationType GetPreferredFearOrRageAnimation()
	{
		if (isRageActive)
		{
			return AnimationType.Rage;
		}

		if (isFearActive)
		{
			return AnimationType.Fear;
		}

		return AnimationType.None;
	}

	private void UpdateGlow()
	{
		// Records visibility before recolouring, so the tween is restarted only when visibility or
		// the tween kind changes.
		var wasEnabled = spriteGlow.enabled;

		AnimationType newGlowColor;
		if (isNecromancerActive)
		{
			newGlowColor = AnimationType.Necromancer;
		}
		else if (isRageActive)
		{
			newGlowColor = AnimationType.Rage;
		}
		else if (isFearActive)
		{
			newGlowColor = AnimationType.Fear;
		}
		else if (isEliteActive)
		{
			newGlowColor = AnimationType.Elite;
		}
		else
		{
			newGlowColor = AnimationType.None;
		}

		ChangeGlowColor(newGlowColor);

		var needUpdateDueToGlowTweenType = false;
		if (currentGlowColor != AnimationType.None)
		{
			// Elite alone plays a single pulse, while every other colour loops. Switching between
			// the two kinds forces a restart even when visibility stays the same.
			var wantLoopingGlow = newGlowColor != AnimationType.Elite;
			if (wantLoopingGlow != isLoopingGlow)
			{
				needUpdateDueToGlowTweenType = true;
				isLoopingGlow = wantLoopingGlow;
			}
		}

		// A colour change with the same visibility and tween kind only recolours and keeps the
		// running tween.
		if (wasEnabled == (currentGlowColor != AnimationType.None) && !needUpdateDueToGlowTweenType)
		{
			return;
		}

		if (currentGlowColor != AnimationType.None)
		{
			spriteGlow.enabled = true;

			TweenUtils.KillAndNull(ref glowTween);

			if (isLoopingGlow)
			{
				// The looping glow starts at 0.7 alpha and swings to 0.3 and back, one second each
				// way, forever, on the fixed update.
				var alphaCurrent = 0.7f;
				spriteGlow.SetAlpha(alphaCurrent);
				glowTween = DOTween.To(() => alphaCurrent, (x) => { alphaCurrent = x; spriteGlow.SetAlpha(alphaCurrent); }, GLOW_ALPHA_MAX, 1f)
					.SetUpdate(UpdateType.Fixed)
					.SetLoops(-1, LoopType.Yoyo)
					.SetEase(Ease.Linear);
			}
			else
			{
				// The single pulse fades from 0 to 1 in 0.5 s and back in two yoyo loops. When the
				// tween is killed, the field is cleared.
				var alpha = 0f;
				spriteGlow.SetAlpha(0);
				glowTween = DOTween.To(() => alpha, (x) => { spriteGlow.SetAlpha(alpha); alpha = x; }, 1f, 0.5f)
					.SetUpdate(UpdateType.Fixed)
					.SetLoops(2, LoopType.Yoyo)
					.SetEase(Ease.Linear)
					.OnKill(() => glowTween = null);
			}
		}
		else
		{
			spriteGlow.enabled = false;

			TweenUtils.KillAndNull(ref glowTween);
		}
	}

	private
	void ChangeGlowColor(AnimationType newGlowColor)
	{
		// For None, the sprite colour stays as it is, but the new value is stored so later
		// comparisons see it.
		var currentGlowColorCached = currentGlowColor;
		if (newGlowColor == currentGlowColorCached)
		{
			return;
		}

		currentGlowColor = newGlowColor;
		switch (currentGlowColor)
		{
			case AnimationType.Necromancer: spriteGlow.color = colorGlowNecromancer; break;
			case AnimationType.Elite: spriteGlow.color = colorGlowElite; break;
			case AnimationType.Fear: spriteGlow.color = colorGlowFear; break;
			case AnimationType.Rage: spriteGlow.color = colorGlowRage; break;
		}
	}

	private void UpdateRotatingLightAnimation()
	{
		// The light object is toggled only when its state differs, and its Appear state is played
		// only when it turns on.
		var enabled = animatorLightRotation.gameObject.activeSelf;
		var needEnable = isEliteActive;
		if (enabled != needEnable)
		{
			animatorLightRotation.gameObject.SetActive(needEnable);
			if (needEnable)
			{
				animatorLightRotation.Play(animAppearLightRotation);
			}
		}
	}

	private void UpdateIndication()
	{
		var needEnable = isFearActive || isRageActive || isEliteActive || isNecromancerActive;
		// Hides the whole indicator when no flag is set, but the parts below are still updated to
		// match.
		gameObject.SetActive(needEnable);

		UpdateGlow();
		UpdateRotatingLightAnimation();

		var preferredFearOrRageAnimation = GetPreferredFearOrRageAnimation();
		if (currentFearOrRageAnim != preferredFearOrRageAnimation)
		{
			currentFearOrRageAnim = preferredFearOrRageAnimation;
			switch (preferredFearOrRageAnimation)
			{
				case AnimationType.Fear:
				case AnimationType.Rage:
					spriteFearOrRage.gameObject.SetActive(true);
					// Plays the fear or rage state on layer 0 and the appear state on layer 1,
					// both from the start.
					animator.Play(preferredFearOrRageAnimation == AnimationType.Fear ? animFear : animRage, 0, 0);
					animator.Play(animAppear, 1, 0);
					break;

				case AnimationType.None:
					spriteFearOrRage.gameObject.SetActive(false);
					break;
			}
		}

		var enabledElite = spriteElite.gameObject.activeSelf;
		if (enabledElite != isEliteActive)
		{
			spriteElite.gameObject.SetActive(isEliteActive);
			if (isEliteActive)
			{
				// Showing the elite sprite replays the appear animation on layer 1 even when fear
				// or rage is already shown.
				animator.Play(animAppear, 1, 0);
			}
		}
	}
}
