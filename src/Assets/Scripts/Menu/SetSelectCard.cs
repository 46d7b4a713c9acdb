/*
 * Builds one card of the set-selection screen and keeps it in step with progress data for its set.
 * Init stores the set id and enter callback and wires the buttons; after that every refresh (on
 * Init, on each OnEnable and after a claim) goes through UpdateCard. UpdateCard first reads the
 * current state from SetManager, MissionsStorage and the sprite holder into fields, and only then
 * sets texts, material, reward panel and visibility from those fields. Entering a set is left to
 * the callback; claiming a set reward is done here.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class SetSelectCard : MonoBehaviour {
	[SerializeField] private TextV2 starBarContent;
	[SerializeField] private TextV2 title;
	[SerializeField] private TextV2 btnEnterContent;
	[SerializeField] private TextV2 textCollect;
	[SerializeField] private TextV2 textToUnlock;
	[SerializeField] private TextV2 completeLabel;
	[SerializeField] private TextV2 claimDescription;
	[SerializeField] private TextV2 needStars;
	[SerializeField] private RectTransform starBar;
	[SerializeField] private RectTransform completeHolder;
	[SerializeField] private Image setTitleImage;
	[SerializeField] private VerticalLayoutGroup lockedInfo;
	[SerializeField] private Button btnEnter;
	[SerializeField] private PrefabInstance claimButton;
	[SerializeField] private Image setImage;
	[SerializeField] private Button bigEnterButton;
	[SerializeField] private PrefabInstance rewardPanel;
	[SerializeField] private RectTransform claimHolder;

	[SerializeField] private Sprite setTitleSpriteEven;
	[SerializeField] private Sprite setTitleSpriteUneven;
	[SerializeField] private SpriteHolder setImages;
	[SerializeField] private MaterialGroupReplacer setImageMaterialReplacer;

	private int setId;
	private bool inited;
	private Action<int> enterToSet;
	
	private QuestReward reward;
	private bool setUnlocked;
	private bool haveRewardToClaimNow;
	private int earnedStarsInSet;
	private int maxStarsInSet;
	private int neededStars;
	private bool setRewardClaimed;
	private Sprite setBackground;

	/// <summary>
	/// A second call only logs a warning and returns, so the button listeners are never added twice
	/// and the first set id is kept.
	/// </summary>
	public void Init(int setId, Action<int> enterToSet) {
		if (inited) {
			Debug.LogWarning("Trying to init set select card more then 1 time", this);
			return;
		}

		inited = true;
		this.setId = setId;
		this.enterToSet = enterToSet;

		bigEnterButton.onClick.AddListener(OnBtnEnterClicked);
		btnEnter.onClick.AddListener(OnBtnEnterClicked);
		claimButton.GetInstance<GreenButton>().onClick.AddListener(OnClaimRewardClick);
		claimHolder.gameObject.SetActive(true);
		UpdateCard();
	}

	/// <summary>
	/// Re-reads state each time the card is shown again. Before Init the set id and listeners are
	/// not yet set, so the refresh is skipped.
	/// </summary>
	private void OnEnable() {
		if (!inited) {
			return;
		}

		UpdateCard();
	}

	/// <summary>
	/// The state fields must be filled first because every later step reads them. When the reward
	/// is claimable, the claim button takes the place of the enter button. The title sprite
	/// alternates by id parity: for example set 3 gives 3 % 2 == 1 and so the uneven sprite.
	/// </summary>
	private void UpdateCard() {
		UpdateCurrentStateVariables();
		UpdateTexts();
		UpdateImageMaterial();
		UpdateRewardPanel();

		starBar.gameObject.SetActive(setUnlocked);
		completeHolder.gameObject.SetActive(setRewardClaimed);
		setTitleImage.sprite = setId % 2 == 0 ? setTitleSpriteEven : setTitleSpriteUneven;
		lockedInfo.gameObject.SetActive(!setUnlocked);
		btnEnter.gameObject.SetActive(setUnlocked && !haveRewardToClaimNow);
		claimButton.gameObject.SetActive(haveRewardToClaimNow);
		setImage.sprite = setBackground;
	}

	/// <summary>
	/// Throws when the holder has no sprite named "set" plus the id (for set 3, "set3"). A card for
	/// a set without a background therefore cannot be built or refreshed.
	/// </summary>
	private void UpdateCurrentStateVariables() {
		reward = SetManager.Instance.ExtractReward(setId);
		setUnlocked = SetManager.Instance.IsSetUnlocked(setId);
		haveRewardToClaimNow = SetManager.Instance.IsHaveRewardForClaimNow(setId);
		earnedStarsInSet = MissionsStorage.Instance.GetEarnedStars(setId);
		maxStarsInSet = MissionsStorage.Instance.GetMaxStars(setId);
		neededStars = SetManager.Instance.GetStarsNeeded(setId);
		setRewardClaimed = SetManager.Instance.IsSetRewardClaimed(setId);
		if (!setImages.TryGetSprite("set" + setId, out setBackground)) {
			throw new Exception("Not found background, set: " + setId);
		}
	}

	/// <summary>
	/// The star bar shows earned over maximum, for example 5 earned of 9 gives "5/9". The title is
	/// the localized word followed by a space and the set id.
	/// </summary>
	private void UpdateTexts() {
		starBarContent.text = string.Format("{0}/{1}", earnedStarsInSet, maxStarsInSet);
		title.text = LocalizationManager.Instance.Get("menu.SetSelect.Title") + " " + setId;
		btnEnterContent.text = LocalizationManager.Instance.Get("menu.SetSelect.EnterButton");
		textCollect.text = LocalizationManager.Instance.Get("menu.SetSelect.Collect");
		textToUnlock.text = LocalizationManager.Instance.Get("menu.SetSelect.ToUnlock");
		completeLabel.text = LocalizationManager.Instance.Get("menu.SetSelect.Complete");
		claimDescription.text = LocalizationManager.Instance.Get("menu.SetSelect.ClaimDescription");
		needStars.text = neededStars.ToString();
	}

	/// <summary>
	/// Afterwards the replacer is enabled only for a locked set and disabled for an unlocked one.
	/// </summary>
	private void UpdateImageMaterial() {
		if (setImageMaterialReplacer.enabled) {
			setImageMaterialReplacer.enabled = false;
		}
		if (!setUnlocked) {
			setImageMaterialReplacer.enabled = true;
		}
	}

	/// <summary>
	/// The reward shows only while the set is unlocked and its reward is not yet claimed. The panel
	/// is filled only in that case, so a hidden panel keeps its last contents.
	/// </summary>
	private void UpdateRewardPanel() {
		var needToShowReward = setUnlocked && !setRewardClaimed;

		rewardPanel.gameObject.SetActive(needToShowReward);
		claimDescription.gameObject.SetActive(needToShowReward);

		if (needToShowReward) {
			rewardPanel.GetInstance<RewardPanel>().Set(reward, false, false);
		}
	}
	
	private void OnBtnEnterClicked() {
		if (enterToSet != null) {
			enterToSet(setId);
		}
	}

	/// <summary>
	/// The claim button is hidden before anything else, so it cannot be pressed again during the
	/// claim. The reward is given and recorded in SetManager before UpdateCard, so the refresh
	/// reads the post-claim state.
	/// </summary>
	private void OnClaimRewardClick() {
		claimButton.gameObject.SetActive(false);

		reward.Give(true);
		SetManager.Instance.ClaimReward(setId);

		rewardPanel.GetInstance<RewardPanel>().AnimateFlyingReward(reward, null, false);

		UpdateCard();
	}

	/// <summary>
	/// Leaves the material replacer disabled when the card goes away.
	/// </summary>
	private void OnDestroy() {
		if (setImageMaterialReplacer.enabled) {
			setImageMaterialReplacer.enabled = false;
		}
	}
}
