/*
 * Runs the battle buff HUD: a bar of buff buttons, a fly-in effect for the chosen buff, and a
 * countdown while that buff runs. Awake creates a BuffPanel_buttonsViewer and passes its clicks on
 * as BuffButtonClicked with the buff type. A caller then calls AnimateClickedBuff, which records
 * buffCalled and fades the bar out. When the fade completes, the appearance sequence plays, and
 * when that finishes, a large copy of the button appears and the timer coroutine starts.
 * BuffExpired stops the timer, fades it out, and then resets buffCalled to None and shows the
 * buttons again. At battle end or exit the panel hides, and isHidden makes later button checks and
 * effects return early.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class BuffPanel_v2 : MonoBehaviour
{
    /// <summary>
    /// Starts with an empty handler so OnBuffCalled can raise it when nothing has subscribed.
    /// </summary>
    public event Action<BuffManager.Type> BuffButtonClicked = _ => { };

    private const float FadeTime = 0.2f;

    [SerializeField] private CanvasGroup panelCanvas;
    [SerializeField] private CanvasGroup timerGroupCanvas;
    [SerializeField] private Transform scaledButtonHolder;
    [SerializeField] private TextV2 timer;
    [SerializeField] private BuffPanel_buttonsViewer buffsViewerPrefab;
    [SerializeField] private RectTransform buffsViewerHolder;

    private BuffActionsManager buffActionsManager;
    private BuffButton buttonForEffect;
    private BuffButton scaledButton;

    /// <summary>
    /// None means no buff is running. CheckBuffButtons only shows the bar while the value is None,
    /// and the effect, completion and timer methods throw if it is None.
    /// </summary>
    private BuffManager.Type buffCalled = BuffManager.Type.None;
    private Sequence buffAppearanceSequence;
    /// <summary>
    /// Set by Cleanup and never cleared in this class, so after a hide or disable this instance no
    /// longer rebuilds its buttons or plays effects.
    /// </summary>
    private bool isHidden;
    private Coroutine coTimer;
    private BuffPanel_buttonsViewer buffsViewer;

    private void Awake()
    {
        // The viewer is created once per panel instance, so enabling the panel again reuses the
        // same viewer and buttons.
        buffsViewer = Instantiate(buffsViewerPrefab);
        buffsViewer.transform.SetParent(buffsViewerHolder, false);
        buffsViewer.BuffCalled += OnBuffCalled;
    }
    private void OnEnable()
    {
        // Cached so that OnDisable can unsubscribe from BuffExpired.
        buffActionsManager = GameController.Instance.BuffActionsManager;

        GameController.Instance.BattleEnded += HidePanel;
        GameController.Instance.ExitProcessBegin += HidePanel;
        buffActionsManager.BuffExpired += OnBuffExpired;

        // Turn off panel
        var featureAvailable = BuffManager.Instance.IsFeatureAvailable && BuffManager.Instance.TotalBuffCount > 0;
        // The subscriptions are made before this check. Deactivating here runs OnDisable, which
        // then has subscriptions to remove and calls Cleanup.
        if(!featureAvailable)
        {
            gameObject.SetActive(false);
            return;
        }

        CheckBuffButtons();
    }
    private void OnDisable()
    {
        // Only the GameController events are guarded against a null instance; buffActionsManager
        // comes from the value cached in OnEnable.
        if (GameController.Instance != null)
        {
            GameController.Instance.BattleEnded -= HidePanel;
            GameController.Instance.ExitProcessBegin -= HidePanel;
        }
        buffActionsManager.BuffExpired -= OnBuffExpired;
        // Cleanup sets isHidden, so a later OnEnable reaches CheckBuffButtons but returns at once.
        Cleanup();
    }

    /// <summary>
    /// Refreshes the viewer, then fades its bar to 1 if there is at least one button and no buff is
    /// running, otherwise to 0, and calls callback when the fade completes. E.g. two buttons with
    /// buffCalled None gives alpha 1 with raycasts on; any running buff gives 0 with raycasts off.
    /// </summary>
    private void CheckBuffButtons(TweenCallback callback = null, bool allowRemoveButtons = true)
    {
        if (isHidden)
            return;

        buffsViewer.CheckBuffButtons(allowRemoveButtons);

        bool buttonsVisible = buffsViewer.Buttons.Count > 0 && buffCalled == BuffManager.Type.None;
        foreach (var button in buffsViewer.Buttons)
        {
            button.ParticlesObjectActive = buttonsVisible;
        }

        float destinationValue = buttonsVisible ? 1 : 0;
        // Raycast blocking changes at once rather than after the 0.2 s fade, so a bar that is
        // fading out cannot be clicked.
        buffsViewer.BarCanvas.blocksRaycasts = buttonsVisible;
        buffsViewer.BarCanvas.DOFade(destinationValue, FadeTime).OnComplete(callback);
    }
    private void OnBuffCalled(BuffButton buffButton)
    {
        BuffButtonClicked(buffButton.Type);
    }

    public void AnimateClickedBuff(BuffManager.Type buffType)
    {
        buffCalled = buffType;
        // The bar fades out first, and the appearance effect only starts from the fade's
        // completion callback. Removal is off for this refresh, so zero-count buttons stay while
        // the bar fades.
        CheckBuffButtons(DoBuffAppearanceEffect, false);
        SoundManager.Instance.BuffBattle();
    }

    // Appear buff on the HUD
    private void DoBuffAppearanceEffect()
    {
        if (isHidden)
            return;

        // The effect needs a running buff and no effect button left over from an earlier run.
        if (buffCalled == BuffManager.Type.None)
            throw new InvalidOperationException("BuffPanel_v2 Failed to make appearance effect. BuffCalled unexpected type: " + buffCalled);

        if (buttonForEffect != null)
            throw new InvalidOperationException("BuffPanel_v2 Expected that button for effect = null. BuffCalled type: " + buffCalled);

        buttonForEffect = Instantiate(buffsViewer.BuffButtonPrefab);
        buttonForEffect.name = "BuffAppearanceEffect_button";
        buttonForEffect.transform.SetParent(GameController.Instance.CanvasHUD.transform, false);
        buttonForEffect.Init(buffCalled, 1);
        buttonForEffect.gameObject.SetActive(true);
        buttonForEffect.SetAsActive();
        buttonForEffect.ParticlesObjectActive = false;

        // The copy starts invisible at 24 times its size. The sequence below shrinks it to 1 over
        // 0.5 s and fades it in over 0.3 s, both starting at time 0.
        buttonForEffect.transform.localScale = new Vector3(1, 1, 1) * 24;
        buttonForEffect.CanvasGroup.alpha = 0;
        buttonForEffect.CanvasGroup.blocksRaycasts = false;
        buttonForEffect.CanvasGroup.interactable = false;

        // OnKill clears the field, so KillTweens and later checks never see a finished or killed
        // sequence.
        buffAppearanceSequence = DOTween.Sequence().OnKill(()=> {
            buffAppearanceSequence = null;
        });
        buffAppearanceSequence.Append(buttonForEffect.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack, 0.5f));
        buffAppearanceSequence.Insert(0, buttonForEffect.CanvasGroup.DOFade(1, 0.3f));
        // At 0.35 s, during the shrink, the camera shakes and the screen glow turns on for the
        // buff.
        buffAppearanceSequence.InsertCallback(0.35f, () =>
        {
            GameController.Instance.CameraController.ShakeOnGroundHit(0.5f);
            GameController.Instance.ScreenGlow.SetActive(true, buffCalled);
        });
        // The fade-out starts at 1.3 s and lasts 0.6 s, so the sequence and its OnComplete end at
        // 1.9 s.
        buffAppearanceSequence.Insert(1.3f, buttonForEffect.CanvasGroup.DOFade(0, 0.6f));
        buffAppearanceSequence.OnComplete(BuffAppearanceEffectComplete);
    }
    private void BuffAppearanceEffectComplete()
    {
        if (buffCalled == BuffManager.Type.None)
            throw new InvalidOperationException("BuffPanel_v2 Failed to complete starting buff. BuffCalled unexpected type: " + buffCalled);

        if (buttonForEffect == null)
            throw new InvalidOperationException("BuffPanel_v2 Expected that buttonForEffect != null. BuffCalled type: " + buffCalled);

        // The effect button is destroyed and cleared before the timer appears, which keeps the
        // null check in DoBuffAppearanceEffect valid for the next buff.
        Destroy(buttonForEffect.gameObject);
        buttonForEffect = null;

        SetTimerGroupState(true);
        coTimer = StartCoroutine(UpdateTimer());
    }

    // Display timer
    private IEnumerator UpdateTimer()
    {
        if (buffCalled == BuffManager.Type.None)
            throw new InvalidOperationException("BuffPanel_v2 Failed to update timer. BuffCalled unexpected type: " + buffCalled);

        // The start value is one a real remaining time will not reach, so the first pass writes
        // the text.
        int totalSeconds = int.MaxValue;

        while (true)
        {
            TimeSpan remaining = buffActionsManager.GetRemainingTime(buffCalled);
            int _totalSeconds = (int)remaining.TotalSeconds;
            // The text is rebuilt only when the whole-second count changes, not on every frame.
            if (_totalSeconds != totalSeconds)
            {
                totalSeconds = _totalSeconds;
                // Minutes come from TotalMinutes, so times over an hour still show, e.g. 75 s
                // gives 01:15 and 3725 s gives 62:05.
                timer.text = string.Format("{0:D2}:{1:D2}", (int)remaining.TotalMinutes, (int)remaining.Seconds);
            }
            // Runs once per frame until OnBuffExpired or Cleanup stops it.
            yield return null;
        }
    }

    // Timer expired, remove timer, turn on buttons
    private void OnBuffExpired(BuffManager.Type buffType)
    {
        if (coTimer != null)
        {
            StopCoroutine(coTimer);
            coTimer = null;
        }

        GameController.Instance.ScreenGlow.SetActive(false, buffCalled);
        // buffCalled is reset only after the timer has faded out, so the buttons come back once
        // the timer is gone.
        SetTimerGroupState(false, () =>
        {
            buffCalled = BuffManager.Type.None;
            CheckBuffButtons();
        });
    }
    private void SetTimerGroupState(bool visible, TweenCallback callback = null)
    {
        if (visible)
        {
            // Any earlier large button is destroyed first so only one sits in the holder.
            if (scaledButton != null)
            {
                Destroy(scaledButton.gameObject);
                scaledButton = null;
            }

            scaledButton = Instantiate(buffsViewer.BuffButtonPrefab);
            scaledButton.transform.SetParent(scaledButtonHolder, false);
            scaledButton.Init(buffCalled, 1);
            scaledButton.gameObject.SetActive(true);
            scaledButton.SetAsActive();
            scaledButton.SetScale(2);
        }

        // When hiding, the large button stays in place with its particles turned off.
        if (scaledButton != null)
        {
            scaledButton.ParticlesObjectActive = visible;
        }

        float destValue = visible ? 1 : 0;
        timerGroupCanvas.DOFade(destValue, FadeTime).OnComplete(callback);
    }

    private void HidePanel()
    {
        if (isHidden)
            return;

        // Cleanup runs first to stop the timer and kill the appearance sequence before the panel
        // fades. After that the glow and all particles are switched off.
        Cleanup();
        panelCanvas.DOFade(0, FadeTime);
        GameController.Instance.ScreenGlow.SetActive(false, BuffManager.Type.None);
        foreach(var buff in buffsViewer.Buttons)
        {
            buff.ParticlesObjectActive = false;
        }
        // The effect button is only deactivated here. It is not destroyed, and buttonForEffect
        // keeps its reference.
        if (buttonForEffect != null)
        {
            buttonForEffect.ParticlesObjectActive = false;
            buttonForEffect.gameObject.SetActive(false);
        }
        if (scaledButton != null)
        {
            scaledButton.ParticlesObjectActive = false;
        }
    }
    private void KillTweens()
    {
        TweenUtils.KillAndNull(ref buffAppearanceSequence, false);
    }
    private void Cleanup()
    {
        if (coTimer != null)
        {
            StopCoroutine(coTimer);
            coTimer = null;
        }

        isHidden = true;
        KillTweens();
    }
}
