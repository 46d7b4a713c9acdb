/*
 * Retry button that restarts the mission after a rewarded video. A click fades the screen in the
 * ad colour; LaunchVideo then subscribes to VideoFinished, raises LockUserFeedbackChanged(true)
 * and plays the video. OnVideoFinished unsubscribes, unlocks, claims the reward, and restarts the
 * mission if stamina covers the cost. awaitingForFinishStaminaVideo guards the whole flow against
 * repeated clicks and stray finish events.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RetryVideoButton : MonoBehaviour
{
    [SerializeField] private Button buttonVideo;
    [SerializeField] private TextV2 textButtonVideo;

    private int costStamina;
    private bool isCampaign;
    private bool awaitingForFinishStaminaVideo = false;



    /// <summary>
    /// The empty default delegate lets LaunchVideo and OnVideoFinished raise this event when no
    /// listener is attached.
    /// </summary>
    public event Action<bool> LockUserFeedbackChanged = delegate { };



    public void Init(int costStamina)
    {
        this.costStamina = costStamina;
        textButtonVideo.text = LocalizationManager.Instance.Get("gui.btn.retry");
        buttonVideo.onClick.AddListener(OnButtonVideoClicked);
    }

    public void SetActive(bool isOn)
    {
        transform.parent.gameObject.SetActive(isOn);
    }
    
    /// <summary>
    /// The controller uses this to decide visibility; the click handler checks IsVideoAvailable
    /// instead.
    /// </summary>
    public bool VideoAvailable { get { return this.VideoQuest.CheckVideoAvailability(true); } }
    private RestartMissionStaminaVideoQuest VideoQuest { get { return SpecialQuestManager.Instance.RestartMissionStamina; } }

    private void OnButtonVideoClicked()
    {
        if (GameController.Instance.ExitProcessStarted)
            return;

        // If the video has become unavailable since the button was shown, the button hides itself.
        if (!this.VideoQuest.IsVideoAvailable)
        {
            Debug.LogWarning("OnButtonWatchVideoClicked called, but video is not available");
            SetActive(false);
            return;
        }

        if (this.awaitingForFinishStaminaVideo)
        {
            Debug.LogWarning("Aready waiting for finish stamina video");
            return;
        }
        
        awaitingForFinishStaminaVideo = true;
        GameController.Instance.FadeController.FadeColor = Colors.AdsBackground;
        GameController.Instance.FadeController.ShowFade(LaunchVideo);
    }

    private void LaunchVideo()
    {
        // The ad colour is used only for the fade-in; the original colour is restored before the
        // video plays.
        GameController.Instance.FadeController.FadeColor = GameController.Instance.FadeController.OriginalColor;
        this.VideoQuest.VideoFinished += OnVideoFinished;
        LockUserFeedbackChanged(true);
        this.VideoQuest.PlayVideo();
    }

    private void OnVideoFinished()
    {
        // Ignores a finish event that was not started by this button's own click.
        if (!awaitingForFinishStaminaVideo)
            return;
        awaitingForFinishStaminaVideo = false;
        this.VideoQuest.VideoFinished -= OnVideoFinished;
        LockUserFeedbackChanged(false);
        if (this.VideoQuest.IsWaitingForClaim)
        {
            // The claim comes before the stamina check, so the check sees stamina after the claim.
            // A successful restart returns early and skips InstantHideFade; every other path hides
            // the fade at once.
            this.VideoQuest.ClaimReward(false);
            if (!GameController.Instance.ExitProcessStarted && StaminaManager.Instance.Stamina >= this.costStamina)
            {
                GameController.Instance.ExitFromBattle(true, false, () =>
                {
                    StaminaManager.Instance.Remove(costStamina);
                });
                return;
            }
            else
            {
                Debug.LogWarning("Video finished, but still can't restart mission");
            }
        }
        GameController.Instance.FadeController.InstantHideFade();
    }

    /// <summary>
    /// Drops the handler if the object is destroyed mid-video, so a later finish event never
    /// reaches a destroyed button.
    /// </summary>
    private void OnDestroy()
    {
        if (awaitingForFinishStaminaVideo)
        {
            this.VideoQuest.VideoFinished -= OnVideoFinished;
            awaitingForFinishStaminaVideo = false;
        }
    }
}
