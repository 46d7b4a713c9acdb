/*
 * Victory screen panel that offers extra rewards for watching a video. Init reads the
 * first-three-stars and first-victory rewards from the victory video quest and shows a group for
 * each one present; quest events then toggle the content and its button. When a finished video
 * leaves the quest waiting for a claim, the rewards fly to the mission reward panel and this panel
 * fades out.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class VictoryVideoRewardPanel : MonoBehaviour
{
    [SerializeField] private CanvasGroup content;
    
    [SerializeField] private PrefabInstance buttonWatchVideoInstance;
    
    [SerializeField] private RectTransform topStickerPartPlace;
    [SerializeField] private Image imageTopStickerPart;
    
    [SerializeField] private VerticalLayoutGroup groupFirstThreeStars;
    [SerializeField] private VerticalLayoutGroup groupFirstVictory;
    
    [SerializeField] private PrefabInstance rewardPanelInstanceFirstThreeStars;
    [SerializeField] private PrefabInstance rewardPanelInstanceFirstVictory;
    
    
    [SerializeField] private TextV2 textBonus;
    [SerializeField] private TextV2 textFirstThreeStars;
    [SerializeField] private TextV2 textFirstVictory;

    private VictoryVideoQuest VideoQuest
    {
        get { return SpecialQuestManager.Instance.VictoryVideo; }
    }

    public bool CanShow
    {
        get { return VideoQuest.IsVideoAvailable; }
    }

    public int RewardsNumber { get; private set; }

    private bool isRewardActivated = false;
    private bool isWatchingVideo = false;

    private RewardPanel rewardPanelFirstThreeStars;
    /// <summary>
    /// Fetches the instance from its PrefabInstance on first access and caches it; the other two
    /// lazy properties below work the same way.
    /// </summary>
    private RewardPanel RewardPanelFirstThreeStars
    {
        get
        {
            return rewardPanelFirstThreeStars ?? (rewardPanelFirstThreeStars = rewardPanelInstanceFirstThreeStars.GetInstance<RewardPanel>());
        }
    }

    private RewardPanel rewardPanelFirstVictory;
    private RewardPanel RewardPanelFirstVictory
    {
        get
        {
            return rewardPanelFirstVictory ?? (rewardPanelFirstVictory = rewardPanelInstanceFirstVictory.GetInstance<RewardPanel>());
        }
    }

    private RewardPanel missionRewardPanel;
    private QuestReward firstThreeStarsReward;
    private QuestReward firstVictoryReward;

    private WatchVideoButton buttonWatchVideo;
    private WatchVideoButton ButtonWatchVideo
    {
        get
        {
            return buttonWatchVideo ?? (buttonWatchVideo = buttonWatchVideoInstance.GetInstance<WatchVideoButton>());
        }
    }

    private void Awake()
    {
        textBonus.text = LocalizationManager.Instance.Get("menu.victory.bonus");
        textFirstThreeStars.text = LocalizationManager.Instance.Get("menu.victory.firstThreeStars");
        textFirstVictory.text = LocalizationManager.Instance.Get("menu.victory.firstVictory");

        ButtonWatchVideo.Clicked += OnButtonVideoClicked;
        ButtonWatchVideo.Init(WatchVideoButton.TextType.Get);
    }

    /// <summary>
    /// Subscribes, then applies the current availability at once so the content matches it without
    /// waiting for an event.
    /// </summary>
    private void OnEnable()
    {
        var questPanel = VideoQuest;
        questPanel.VideoAvailabilityChanged += OnVideoAvailabilityChanged;
        questPanel.VideoFinished += OnVideoFinished;
        OnVideoAvailabilityChanged(questPanel.IsVideoAvailable);
    }

    private void OnDisable()
    {
        var questPanel = VideoQuest;
        questPanel.VideoAvailabilityChanged -= OnVideoAvailabilityChanged;
        questPanel.VideoFinished -= OnVideoFinished;
    }

    /// <summary>
    /// RewardsNumber counts the present rewards, and the top sticker parts are shown only when it
    /// equals 2. Each reward's group is shown only if that reward is non-null.
    /// </summary>
    public void Init(RewardPanel missionRewardPanel)
    {
        this.missionRewardPanel = missionRewardPanel;

        var questPanel = VideoQuest;

        firstThreeStarsReward = questPanel.FirstThreeStarsRewardIfCanWatch;
        firstVictoryReward = questPanel.FirstVictoryRewardIfCanWatch;

        isRewardActivated = false;
        if (firstThreeStarsReward != null)
        {
            RewardsNumber += 1;
            RewardPanelFirstThreeStars.Set(firstThreeStarsReward, false, true);
        }

        if (firstVictoryReward != null)
        {
            RewardsNumber += 1;
            RewardPanelFirstVictory.Set(firstVictoryReward, false, true);
        }

        var isSeveralRewards = RewardsNumber == 2;
        topStickerPartPlace.gameObject.SetActive(isSeveralRewards);
        imageTopStickerPart.gameObject.SetActive(isSeveralRewards);
        groupFirstThreeStars.gameObject.SetActive(firstThreeStarsReward != null);
        groupFirstVictory.gameObject.SetActive(firstVictoryReward != null);

        content.alpha = 1f;
    }

    private void OnVideoAvailabilityChanged(bool isAvailable)
    {
        RefreshContent(isAvailable);
    }

    /// <summary>
    /// Once rewards are flying, nothing changes. While a video plays, the content stays visible and
    /// the button is greyed with the greenish grayscale material; otherwise the content follows
    /// availability and the button is interactable.
    /// </summary>
    private void RefreshContent(bool isVideoAvailable)
    {
        if (isRewardActivated)
        {
            return;
        }

        if (isWatchingVideo)
        {
            content.gameObject.SetActive(true);
            Disabler.SetUIElementInteractableOrGrayscale(ButtonWatchVideo.GetComponent<Selectable>(), false, Materials.Instance.UIGrayscaleGreenish);
        }
        else
        {
            content.gameObject.SetActive(isVideoAvailable);
            Disabler.SetUIElementInteractableOrGrayscale(ButtonWatchVideo.GetComponent<Selectable>(), true, null);
        }
    }

    /// <summary>
    /// The watching flag is set before the refresh so the button is greyed during playback even if
    /// availability drops.
    /// </summary>
    private void OnButtonVideoClicked()
    {
        isWatchingVideo = true;

        var questPanel = VideoQuest;
        RefreshContent(questPanel.IsVideoAvailable);

        questPanel.PlayVideo();
    }
    
    /// <summary>
    /// Clears the watching flag. Without a pending claim it only refreshes; otherwise it locks the
    /// panel and flies the rewards.
    /// </summary>
    private void OnVideoFinished()
    {
        var questPanel = VideoQuest;
        isWatchingVideo = false;
        
        if (!questPanel.IsWaitingForClaim)
        {
            RefreshContent(questPanel.IsVideoAvailable);
            return;
        }

        isRewardActivated = true;
        FlyRewards();
    }

    /// <summary>
    /// The counter starts at 1 as a guard, and the closing callback() releases it, so Hide runs
    /// only after every started animation has called back, even one that finishes synchronously.
    /// With both rewards the counter reaches 3, and the guard call plus two callbacks bring it to
    /// 0; with no rewards it goes from 1 to 0 at once.
    /// </summary>
    private void FlyRewards()
    {
        int counter = 1;
        Action callback = () =>
            {
                if (--counter == 0)
                {
                    Hide();
                }
            };
        
        if (firstThreeStarsReward != null)
        {
            ++counter;
            RewardPanelFirstThreeStars.AnimateFlyingRewardToRewardPanel(firstThreeStarsReward, missionRewardPanel, callback);
        }

        if (firstVictoryReward != null)
        {
            ++counter;
            RewardPanelFirstVictory.AnimateFlyingRewardToRewardPanel(firstVictoryReward, missionRewardPanel, callback);
        }
        
        callback();
    }

    /// <summary>
    /// Activates the panel and fades the content in from 0 over 0.1 s.
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
        content.alpha = 0f;
        content.DOFade(1f, 0.1f);
    }
    
    /// <summary>
    /// Fades the content out over 0.1 s, then deactivates only the content object; the panel's own
    /// GameObject stays active.
    /// </summary>
    private void Hide()
    {
        content.alpha = 1f;
        content.DOFade(0f, 0.1f).OnComplete(() =>
        {
            content.gameObject.SetActive(false);
        });
    }
}
