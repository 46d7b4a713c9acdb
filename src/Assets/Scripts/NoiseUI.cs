/*
 * Shows a noise meter whose bar grows and shifts from green through yellow to red as the noise
 * manager's level rises. The panel fades in once the level reaches 65% of the maximum and fades
 * out at 20% or below. During a cooldown the panel is shown with a full bar and a looping red
 * pulse, and CooldownEnded stops the pulse. Awake creates the tweens paused so they can be reused.
 * BattleEnded fades the panel out and deactivates it, and in PvP mode the object deactivates
 * itself in Start.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;


public class NoiseUI : MonoBehaviour
{
    const float AlphaShowNoiseAmount = 0.65f;       // if noise reaches this amount then show UI
    const float AlphaHideNoiseAmount = 0.20f;       // if noise is less than this amount then hide UI

    [SerializeField]
    private Image imageRedGlow;
    [SerializeField]
    private RectTransform imageFrontMask;
    [SerializeField]
    private Image imageFront;

    private static readonly Color32 Color1 = Color.green;
    private static readonly Color32 Color2 = Color.yellow;
    private static readonly Color32 ColorMax = Color.red;

    private CanvasGroup canvasGroup;
    private NoiseManager noiseManager;

    private bool isVisible;

    private Tweener tweenerAlphaShow;
    private Tweener tweenerAlphaHide;
    private Sequence sequenceCooldown;
    private bool isAnimatingCooldown;
    private GameController gameController;
    private bool isBattleEnded;


    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();

        // Completely hide the whole object
        canvasGroup.alpha = 0f;

        // Make red part hidden (for animation)
        imageRedGlow.color = new Color(1, 1, 1, 0);

        // Both fades are kept alive and paused so they can be replayed from the current alpha.
        // OnKill clears the field, so StopTweeners skips a tween that is already dead.
        tweenerAlphaShow = canvasGroup.DOFade(1, 0.5f)
            .SetAutoKill(false)
            .Pause()
            .OnKill(() => tweenerAlphaShow = null);

        tweenerAlphaHide = canvasGroup.DOFade(0, 0.5f)
            .SetAutoKill(false)
            .Pause()
            .OnKill(() => tweenerAlphaHide = null);

        // In the looping pulse the glow fades in over 0.3 s and out over 0.6 s, while the front
        // image fades in over the first 0.3 s and out from 0.3 s to 0.9 s, so both peak together.
        sequenceCooldown = DOTween.Sequence()
            .SetLoops(-1)
            .Pause()
            .OnKill(() => sequenceCooldown = null)
            .Append(imageRedGlow.DOFade(1, 0.3f))
            .Append(imageRedGlow.DOFade(0, 0.6f))
            .Insert(0, imageFront.DOFade(1, 0.3f))
            .Insert(0.3f, imageFront.DOFade(0, 0.6f));
    }

    private void Start() // Used OnEnable previously, it makes UI always hidden if we disable/enable something (modal windows, e.g.)
    {
        if (GameController.Settings.Mode == GameController.Mode.PvP)
        {
            // The object is deactivated before anything is subscribed, so OnDestroy finds null
            // fields and unsubscribes nothing.
            gameObject.SetActive(false);
            return;
        }

        gameController = GameController.Instance;
        gameController.BattleEnded += OnBattleEnded;

        noiseManager = gameController.NoiseManager;
        noiseManager.CooldownEnded += OnCooldownEnded;
    }

    private void OnDestroy()
    {
        StopTweeners();

        if (noiseManager != null)
        {
            noiseManager.CooldownEnded -= OnCooldownEnded;
        }

        if (gameController != null)
        {
            gameController.BattleEnded -= OnBattleEnded;
        }
    }

    private void StopTweeners()
    {
        if (tweenerAlphaShow != null) tweenerAlphaShow.Kill();
        if (tweenerAlphaHide != null) tweenerAlphaHide.Kill();
        if (sequenceCooldown != null) sequenceCooldown.Kill();
    }

    private void Update()
    {
        if (isBattleEnded)
        {
            // Don't update UI if battle is over (ignore noise comming after the very victory / defeat pulse)
            return;
        }

        if (noiseManager.IsCooldown)
        {
            AlphaShow();
            StartAnimatingCooldown();
        }
        else
        {
            // level is the fraction of the maximum, from 0 to 1 while noise stays within range.
            float level = noiseManager.Noise / noiseManager.MaxNoise;
            CheckAlphaShowHide(level);

            Color32 color;

            // The colour uses a two-segment gradient. A level of 0.25 gives the midpoint between
            // green and yellow, and 0.75 gives the midpoint between yellow and red.
            if (level < 0.5)
            {
                color = Color32.Lerp(Color1, Color2, level * 2);
            }
            else
            {
                color = Color32.Lerp(Color2, ColorMax, (level - 0.5f) * 2);
            }

            imageFront.color = color;

            Vector2 sizeDelta = imageFront.rectTransform.sizeDelta;
            // The mask width is the full bar width scaled by level, so a 200-wide bar at level 0.4
            // is masked to 80.
            sizeDelta.x *= level;
            imageFrontMask.sizeDelta = sizeDelta;
        }
    }

    private void CheckAlphaShowHide(float amount)
    {
        // Between 0.20 and 0.65 visibility is left as it was, which stops the panel flickering
        // near a single threshold.
        if (amount >= AlphaShowNoiseAmount)
        {
            AlphaShow();
            return;
        }

        if (amount <= AlphaHideNoiseAmount)
        {
            AlphaHide();
            return;
        }
    }

    private void AlphaShow()
    {
        if (isVisible)
        {
            return;
        }

        isVisible = true;

        // Pausing the hide tween and replaying the show tween from the current alpha turns a
        // half-finished fade-out around without a jump.
        tweenerAlphaHide.Pause();
        tweenerAlphaShow.ChangeStartValue(canvasGroup.alpha);
        tweenerAlphaShow.Play();
    }

    private void AlphaHide()
    {
        if (!isVisible)
        {
            return;
        }

        // Hiding waits until a running fade-in has finished, and later Update calls try again.
        if (tweenerAlphaShow.IsPlaying())
        {
            return;
        }

        isVisible = false;

        tweenerAlphaHide.ChangeStartValue(canvasGroup.alpha);
        tweenerAlphaHide.Play();
    }

    private void StartAnimatingCooldown()
    {
        if (isAnimatingCooldown)
        {
            return;
        }

        isAnimatingCooldown = true;

        imageRedGlow.color = new Color(1, 1, 1, 0);
        // The bar is set to full width and made transparent before the pulse restarts from the
        // beginning.
        imageFrontMask.sizeDelta = imageFront.rectTransform.sizeDelta;
        imageFront.color = new Color(1, 1, 1, 0);

        sequenceCooldown.Restart(true);
    }

    private void StopAnimatingCooldown()
    {
        sequenceCooldown.Pause();
        imageRedGlow.color = new Color(1, 1, 1, 0);
        isAnimatingCooldown = false;
    }

    private void OnCooldownEnded()
    {
        StopAnimatingCooldown();
        // Update is called directly so the bar shows the current noise level right away.
        Update();
    }

    private void OnBattleEnded()
    {
        isBattleEnded = true;
        StopTweeners();
        // A new fade is created here because StopTweeners has just killed the reusable ones.
        canvasGroup.DOFade(0, 0.5f).OnComplete(() => gameObject.SetActive(false));
    }
}
