/*
 * Shows a quest reward as a row of resource counters, one nested ResourceState per Resource value,
 * each owning its text, its CanvasGroup row and an optional animator. Set clears every state
 * through Reset and writes target values, and AnimateNumbers then freezes the layout and reveals
 * the nonzero counters one at a time from a coroutine, counting each one up with DOTween. Reset
 * must run before any member that reads resourceStates, because the list is created there. The
 * flying-reward methods give image positions to the game's FlyingRewardAnimator, and when the
 * reward flies to another panel, that panel's coin counter grows as each step lands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;

public class RewardPanel : MonoBehaviour
{
	/// <summary>
	/// Values are used as indexes into resourceStates, and Count is the number of entries.
	/// GetTextForResource must map every value below Count, or building a ResourceState throws.
	/// </summary>
	enum Resource
	{
		Coins,
		XP,
		Badges,
		Stamina,
		Buffs,
        BuffEnhanceTeam,
        BuffImprovedGenerator,
        Packs,
		Boxes,
		Count,
	}

	[SerializeField] TextV2 textCoins = null;
	[SerializeField] TextV2 textExp = null;
	[SerializeField] TextV2 textStamina = null;
	[SerializeField] TextV2 textBuffs = null;
	[SerializeField] TextV2 textBuffET = null;
	[SerializeField] TextV2 textBuffIG = null;
	[SerializeField] TextV2 textPacks = null;
	[SerializeField] TextV2 textItems = null;
	[SerializeField] TextV2 textBadges = null;
	[SerializeField] Image imageCoins = null;
	[SerializeField] Image imageExp = null;
	[SerializeField] Image imageStamina = null;
	[SerializeField] Image imageBuffs = null;
	[SerializeField] Image imageBuffET = null;
	[SerializeField] Image imageBuffIG = null;
	[SerializeField] Image imagePacks = null;
	[SerializeField] Image imageItems = null;
	[SerializeField] Image imageBadges = null;
	[SerializeField] Toggle toggleInfo = null;

	[SerializeField] Animator animatorCoin = null;
	[SerializeField] Animator animatorExp = null;
	[SerializeField] Animator animatorItems = null;

	/// <summary>
	/// -1 means the hash has not been computed yet; AnimStateHash fills it in on first read.
	/// </summary>
	static int animStateHash = -1;

	/// <summary>
	/// Starts as an empty handler, so raising it with no subscribers does not throw.
	/// </summary>
	public event Action<Toggle> ToggleInfoClicked = a => { };

	/// <summary>
	/// Read by every ResourceState when it formats its text.
	/// </summary>
	bool showPlusSign;

	/// <summary>
	/// One entry per Resource value, in enum order, so (int)resource indexes it directly.
	/// </summary>
	List<ResourceState> resourceStates;
	/// <summary>
	/// Not null while the reveal coroutine runs. AnimateNumbers ignores calls during that time, and
	/// a counter starts its animator only while this is set.
	/// </summary>
	Coroutine coAnimateNumbers;

	const float DelayBetweenNumbers = 0.7f;
	const float SingleNumberAnimationDuration = 0.4f;

	static int AnimStateHash
	{
		get
		{
			if (animStateHash == -1)
			{
				animStateHash = Animator.StringToHash("Anim");
			}
			return animStateHash;
		}
	}

	public Image ImageCoins
	{
		get { return imageCoins; }
	}

	public Image ImageExperience
	{
		get { return imageExp; }
	}

	public Image ImageStamina
	{
		get { return imageStamina; }
	}

	public Image ImageBuffs
	{
		get { return imageBuffs; }
	}

	public Image ImageBuffET
	{
		get { return imageBuffET; }
	}

	public Image ImageBuffIG
	{
		get { return imageBuffIG; }
	}

	public Image ImagePacks
	{
		get { return imagePacks; }
	}

	public Image ImageItems
	{
		get { return imageItems; }
	}

	public Image ImageBadges
	{
		get { return imageBadges; }
	}

	public Toggle ToggleInfo
	{
		get
		{
			return toggleInfo;
		}
	}

	void Awake()
	{
		toggleInfo.onValueChanged.AddListener(OnToggleInfoValueChanged);
	}

	/// <summary>
	/// Stops any running reveal, then creates the states on the first call or zeroes them on later
	/// calls. It hides every row and turns the layout groups back on, because AnimateNumbers
	/// switches them off.
	/// </summary>
	public void Reset()
	{
		if (coAnimateNumbers != null)
		{
			StopCoroutine(coAnimateNumbers);
			coAnimateNumbers = null;
		}

		if (resourceStates == null)
		{
			resourceStates = new List<ResourceState>((int)Resource.Count);
			for (int i = 0; i < (int)Resource.Count; i++)
			{
				resourceStates.Add(new ResourceState((Resource)i, this));
			}
		}
		else
		{
			for (int i = 0; i < (int)Resource.Count; i++)
			{
				resourceStates[i].Reset();
			}
		}

		DisableElements();
		SetHorizontalGroupsEnabled(true);
	}

	void DisableElements()
	{
		for (int i = 0; i < (int)Resource.Count; i++)
		{
			ResourceState state = resourceStates[i];
			state.DisableElement();
		}
	}

	public void SetCoins(int amount)
	{
		SetResourceTargetValue(Resource.Coins, amount);
	}

	public void SetExperience(int amount)
	{
		SetResourceTargetValue(Resource.XP, amount);
	}

	public void SetBadges(int amount)
	{
		SetResourceTargetValue(Resource.Badges, amount);
	}

	public void SetStamina(int amount)
	{
		SetResourceTargetValue(Resource.Stamina, amount);
	}

	public void SetBuffs(int amount)
	{
		SetResourceTargetValue(Resource.Buffs, amount);
	}

	/// <summary>
	/// Buff types other than these two are ignored.
	/// </summary>
	public void SetBuff(BuffManager.Type buffType, int amount)
	{
		switch (buffType)
		{
			case BuffManager.Type.EnhancedTeam: SetResourceTargetValue(Resource.BuffEnhanceTeam, amount); break;
			case BuffManager.Type.ImprovedGenerator: SetResourceTargetValue(Resource.BuffImprovedGenerator, amount); break;
		}
	}

	public void SetPacks(int amount)
	{
		SetResourceTargetValue(Resource.Packs, amount);
	}

	/// <summary>
	/// The info toggle appears only when there is at least one box and the caller asks for it.
	/// </summary>
	public void SetBoxes(int amount, bool showInfoButton)
	{
		SetResourceTargetValue(Resource.Boxes, amount);

		toggleInfo.gameObject.SetActive(amount > 0 && showInfoButton);
	}

	/// <summary>
	/// Shows "?" without changing the Boxes target, so a later AnimateNumbers hides this row while
	/// that target is zero.
	/// </summary>
	public void SetPossibleItems()
	{
		textItems.transform.parent.gameObject.SetActive(true);
		textItems.text = "?";
		toggleInfo.gameObject.SetActive(true);
	}

	/// <summary>
	/// Reset comes first so values and tweens from an earlier reward are cleared. The plus-sign
	/// flag is stored before the setters because they format text straight away. Pack counts are
	/// summed, for example entries of 2 and 3 show 5.
	/// </summary>
	public void Set(QuestReward reward, bool showInfoButton = false, bool showPlusSign = false)
	{
		Reset();
		this.showPlusSign = showPlusSign;

		SetCoins(reward.Currencies[InGameCurrencies.Coins]);
		SetBadges(reward.Currencies[InGameCurrencies.Badges]);
		SetExperience(reward.XP);
		SetStamina(reward.Stamina);
		SetBuffs(reward.RandomBuffs);
		foreach (var apliedBuff in reward.Buffs)
		{
			SetBuff(apliedBuff.Key, apliedBuff.Value);
		}
		SetPacks(reward.Packs.Select(i => i.Value).Sum());
		SetBoxes(reward.TotalItemsAndCarPartsCount, showInfoButton);
	}

	/// <summary>
	/// Only a switch to on raises ToggleInfoClicked.
	/// </summary>
	void OnToggleInfoValueChanged(bool isOn)
	{
		if (!isOn)
		{
			return;
		}

		ToggleInfoClicked(toggleInfo);
	}

	Image GetBuffImage(BuffManager.Type buffType)
	{
		switch (buffType)
		{
			case BuffManager.Type.EnhancedTeam: return imageBuffET;
			case BuffManager.Type.ImprovedGenerator: return imageBuffIG;
			default: throw new InvalidOperationException();
		}
	}

	/// <summary>
	/// Each counter is first shown at its final value so the canvas update measures full widths.
	/// The width is then pinned and the layout groups are turned off, so rows appearing one by one
	/// do not shift. All rows are hidden before the coroutine reveals them.
	/// </summary>
	public void AnimateNumbers(Action lastItemAppearedCallback = null)
	{
		if (coAnimateNumbers != null)
		{
			return;
		}

		for (int i = 0; i < (int)Resource.Count; i++)
		{
			ResourceState state = resourceStates[i];
			state.PrepareToAnimate();
		}


		Canvas.ForceUpdateCanvases();
		SetHorizontalGroupsEnabled(false);
		DisableElements();

		coAnimateNumbers = StartCoroutine(CoAnimateNumbers(lastItemAppearedCallback));
	}

	/// <summary>
	/// Waits only between counters, so three nonzero counters give two 0.7 s waits. The callback
	/// runs right after the last counter starts, not after its count-up ends.
	/// </summary>
	IEnumerator CoAnimateNumbers(Action lastItemAppearedCallback)
	{
		IEnumerable<ResourceState> activeNumbers = resourceStates.Where(s => s.TargetValue != 0);
		int count = activeNumbers.Count();
		int i = 0;
		foreach (var state in activeNumbers)
		{
			state.Animate();
			if (++i < count)
			{
				yield return new WaitForSeconds(DelayBetweenNumbers);
			}
		}

		coAnimateNumbers = null;
		if (lastItemAppearedCallback != null)
		{
			lastItemAppearedCallback();
		}
	}

	/// <summary>
	/// When disabling, it pins the panel's preferred width through a LayoutElement so the parent
	/// keeps its size, and -1 clears that override. It needs a HorizontalLayoutGroup and a
	/// ContentSizeFitter on this object and a HorizontalLayoutGroup on every row.
	/// </summary>
	void SetHorizontalGroupsEnabled(bool isEnabled)
	{
		LayoutElement layoutElement = gameObject.GetComponent<LayoutElement>();
		if (isEnabled)
		{
			if (layoutElement != null)
			{
				layoutElement.preferredWidth = -1;
			}
		}
		else
		{
			if (layoutElement == null)
			{
				layoutElement = gameObject.AddComponent<LayoutElement>();
			}
			layoutElement.preferredWidth = LayoutUtility.GetPreferredWidth(this.transform as RectTransform);
		}
		GetComponent<HorizontalLayoutGroup>().enabled = isEnabled;
		GetComponent<ContentSizeFitter>().enabled = isEnabled;

		for (int i = 0; i < (int)Resource.Count; i++)
		{
			ResourceState state = resourceStates[i];
			state.SetLayoutGroupEnabled(isEnabled);
		}
	}


	/// <summary>
	/// This panel supplies only the start position of each flying reward.
	/// </summary>
	public void AnimateFlyingReward(QuestReward reward, Action completeCallback = null, bool shiftItemsDestPosDown = false)
	{
		Game.Instance.FlyingRewardAnimator.AnimateReward(reward, SetStartPosition, completeCallback, FlyingMoney.Options.None, null, shiftItemsDestPosDown);
	}

	/// <summary>
	/// Each animation step adds its amount to the destination panel's coin counter. Start positions
	/// come from this panel and end positions from destPanel.
	/// </summary>
	public void AnimateFlyingRewardToRewardPanel(QuestReward reward, RewardPanel destPanel, Action completeCallback = null)
	{
		FlyingMoney.AnimationStepCompletedCallback stepCallback = (amountInStep) =>
		{
			destPanel.AddResource(Resource.Coins, amountInStep);
		};
		Game.Instance.FlyingRewardAnimator.AnimateReward(reward, (rewardType, positions) =>
		{
			SetPositions(rewardType, positions, destPanel);
		}, completeCallback, FlyingMoney.Options.None, stepCallback, false);
	}

	/// <summary>
	/// Animate(false) counts up from the value already shown, without fading the row in again.
	/// </summary>
	void AddResource(Resource resource, int amount)
	{
		ResourceState state = resourceStates[(int)resource];
		state.TargetValue += amount;
		state.Animate(false);
	}

	void SetPositions(RewardType rewardType, FlyingRewardAnimator.Positions positions, RewardPanel destPanel)
	{
		SetStartPosition(rewardType, positions);
		destPanel.SetEndPosition(rewardType, positions);
	}

	void SetStartPosition(RewardType rewardType, FlyingRewardAnimator.Positions positions)
	{
		positions.StartPosition = GetAnimPosition(rewardType, true);
	}

	void SetEndPosition(RewardType rewardType, FlyingRewardAnimator.Positions positions)
	{
		positions.EndPosition = GetAnimPosition(rewardType, false);
	}

	/// <summary>
	/// A specific buff starts from the generic buff image when its own row is hidden, but it always
	/// lands on its own image. Unlisted types log a warning and return null.
	/// </summary>
	FlyingMoney.AnimPosition GetAnimPosition(RewardType rewardType, bool isStart)
	{
		switch (rewardType)
		{
			case RewardType.Coins: return new FlyingMoney.AnimPosition(ImageCoins);
			case RewardType.Badges: return new FlyingMoney.AnimPosition(ImageBadges);
			case RewardType.Experience: return new FlyingMoney.AnimPosition(ImageExperience);
			case RewardType.Stamina: return new FlyingMoney.AnimPosition(ImageStamina);
			case RewardType.Packs: return new FlyingMoney.AnimPosition(ImagePacks);
			case RewardType.Items: return new FlyingMoney.AnimPosition(ImageItems);
			case RewardType.Buffs: return new FlyingMoney.AnimPosition(ImageBuffs);
			case RewardType.BuffEnhancedTeam:
				if (isStart)
				{
					return new FlyingMoney.AnimPosition(textBuffET.transform.parent.gameObject.activeSelf ? ImageBuffET : ImageBuffs);
				}
				return new FlyingMoney.AnimPosition(ImageBuffET);
			case RewardType.BuffImprovedGenerator:
				if (isStart)
				{
					return new FlyingMoney.AnimPosition(textBuffIG.transform.parent.gameObject.activeSelf ? ImageBuffIG : ImageBuffs);
				}
				return new FlyingMoney.AnimPosition(ImageBuffIG);

			default:
				Debug.LogWarning("GetAnimPosition " + rewardType);
				return null;
		}
	}

	void SetResourceTargetValue(Resource resource, int value)
	{
		resourceStates[(int)resource].SetValue(value);
	}

	int GetResourceTargetValue(Resource resource)
	{
		return resourceStates[(int)resource].TargetValue;
	}

	TextV2 GetTextForResource(Resource resource)
	{
		switch (resource)
		{
			case Resource.Coins: return textCoins;
			case Resource.XP: return textExp;
			case Resource.Badges: return textBadges;
			case Resource.Stamina: return textStamina;
			case Resource.Buffs: return textBuffs;
			case Resource.BuffEnhanceTeam: return textBuffET;
			case Resource.BuffImprovedGenerator: return textBuffIG;
			case Resource.Packs: return textPacks;
			case Resource.Boxes: return textItems;
			default: throw new InvalidOperationException(resource.ToString());
		}
	}

	/// <summary>
	/// Only Coins, XP and Boxes have animators. The others get null, and therefore no
	/// SectionSelector.
	/// </summary>
	Animator GetAnimator(Resource resource)
	{
		switch (resource)
		{
			case Resource.Coins: return animatorCoin;
			case Resource.XP: return animatorExp;
			case Resource.Boxes: return animatorItems;
			default: return null;
		}
	}



	/// <summary>
	/// Holds the state of one counter: the value it aims for, the value it shows, and the tweens
	/// that move between them.
	/// </summary>
	class ResourceState
	{
		RewardPanel panel;
		TextV2 text;
		/// <summary>
		/// The text's parent row. Its alpha carries the fade-in and its active state hides the row.
		/// </summary>
		CanvasGroup parentObject;
		Tween tweenText;
		Tween tweenFade;
		Animator animator;

		/// <summary>
		/// Found on the animator's grandparent. It shows section 1 while a nonzero value is
		/// revealed and section 0 otherwise.
		/// </summary>
		SectionSelector sectionSelector;

		/// <summary>
		/// Makes the animator play only once per Reset.
		/// </summary>
		bool animatorStarted;

		public ResourceState(Resource resource, RewardPanel panel)
		{
			this.panel = panel;
			text = panel.GetTextForResource(resource);
			parentObject = text.transform.parent.GetComponent<CanvasGroup>();

			animator = panel.GetAnimator(resource);
			if (animator != null)
			{
				sectionSelector = animator.transform.parent.parent.GetComponent<SectionSelector>();
			}
		}

		public int TargetValue { get; set; }
		public int DisplayValue { get; private set; }

		/// <summary>
		/// Restores full alpha so a fade that was cut short does not leave the row partly
		/// transparent.
		/// </summary>
		void KillFadeTween()
		{
			TweenUtils.KillAndNull(ref tweenFade);
			parentObject.alpha = 1;
		}

		public void Reset()
		{
			animatorStarted = false;
			TargetValue = 0;
			TweenUtils.KillAndNull(ref tweenText);
			KillFadeTween();
			SetDisplayText(0, true);
			if (sectionSelector != null)
			{
				sectionSelector.ActiveSectionIndex = 0;
			}
		}

		/// <summary>
		/// Shows the final value so the layout can measure it before the reveal.
		/// </summary>
		public void PrepareToAnimate()
		{
			TweenUtils.KillAndNull(ref tweenText);
			KillFadeTween();
			SetDisplayText(TargetValue, true);
		}

		/// <summary>
		/// Returns false and hides the row when the target is zero. With resetStartValue it
		/// restarts from zero, fades in over 0.2 s and plays the counting sound. Targets of 1 or
		/// less are set directly, and larger ones tween linearly from DisplayValue over 0.4 s.
		/// </summary>
		public bool Animate(bool resetStartValue = true)
		{
			TweenUtils.KillAndNull(ref tweenText);

			if (TargetValue == 0)
			{
				KillFadeTween();
				parentObject.gameObject.SetActive(false);

				if (sectionSelector != null)
				{
					sectionSelector.ActiveSectionIndex = 0;
				}
				return false;
			}

			if (resetStartValue)
			{
				if (sectionSelector != null)
				{
					sectionSelector.ActiveSectionIndex = 1;
				}

				SetDisplayText(0, true);
				KillFadeTween();
				parentObject.alpha = 0;
				PlayRewardMenuCountingSound();
				tweenFade = parentObject.DOFade(1, 0.2f)
				.OnKill(() =>
				{
					tweenFade = null;
				});
			}

			if(TargetValue <= 1)
            {
				SetDisplayText(TargetValue, true);
			}
            else
            {
				tweenText = DOTween.To(() => DisplayValue,
				(v) => 
				{
					SetDisplayText(v, false);
				}, TargetValue, SingleNumberAnimationDuration)
				.SetEase(Ease.Linear)
				.OnKill(() =>
				{
					tweenText = null;
				});
			}

			return true;
		}

		/// <summary>
		/// The number of ticks is capped at 5: a target of 3 plays 3 ticks about 0.13 s apart, and
		/// a target of 20 plays 5 ticks 0.08 s apart. The coroutine runs on Game.Instance, not on
		/// this panel.
		/// </summary>
		void PlayRewardMenuCountingSound()
		{
			Game.Instance.StartCoroutine(CoPlayRewardMenuCounting(TargetValue > 4 ? 5 : TargetValue));
		}

		IEnumerator CoPlayRewardMenuCounting(int count)
		{
			for(var i = 0; i < count; ++i)
			{
				SoundManager.Instance.PlayRewardMenuCounting();
				yield return new WaitForSeconds(SingleNumberAnimationDuration / count);
			}
		}

		/// <summary>
		/// While the target is nonzero, zero is shown as 1, so a count-up from 0 starts at "1".
		/// force rewrites even an unchanged value. The row is active only for positive amounts, and
		/// the animator starts at the first positive value during a reveal.
		/// </summary>
		void SetDisplayText(int amount, bool force = false)
		{
			if(amount == 0 && TargetValue != 0)
            {
				amount = 1;
            }

			if (!force && amount == DisplayValue)
			{
				return;
			}

			DisplayValue = amount;
			parentObject.gameObject.SetActive(amount > 0);
			text.text = FxMoneyFormatter.FormatMoney(amount, panel.showPlusSign);

			if (amount > 0 && !animatorStarted && animator != null && panel.coAnimateNumbers != null)
			{
				animatorStarted = true;
				animator.Play(AnimStateHash, 0, 0);
			}
		}

		public void DisableElement()
		{
			parentObject.gameObject.SetActive(false);
		}

		/// <summary>
		/// Writes the target and shows it at once, with no animation.
		/// </summary>
		public void SetValue(int value)
		{
			TargetValue = value;
			SetDisplayText(value, true);
		}

		/// <summary>
		/// The row must have a HorizontalLayoutGroup.
		/// </summary>
		public void SetLayoutGroupEnabled(bool enabled)
		{
			parentObject.GetComponent<HorizontalLayoutGroup>().enabled = enabled;
		}
	}
}
