/*
 * Animates menu show and hide on top of CommonMenu with a scale-and-fade effect, keeping at most
 * one DOTween sequence in a field. Show starts a coroutine that waits a frame, grows the window
 * from 0.9 to full scale while fading it in, and calls ShowCompleted when the fade ends. Hide
 * replaces any running sequence with a shrink to 0.75 and a fade-out, then deactivates the object
 * and raises the hide-finished event. Each sequence pushes a high FPS request under its own key
 * and pops it in its OnKill.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WindowMenu : CommonMenu
{
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private RawImage fadeImage;
    [SerializeField]
    private Button buttonClose;

    private Sequence sequence;

    public override RawImage FadeImage
    {
        get
        {
            return fadeImage;
        }
    }

    protected virtual Button ButtonClose
    {
        get
        {
            return buttonClose;
        }
    }

    protected virtual CanvasGroup CanvasGroup
    {
        get
        {
            return canvasGroup;
        }
    }

    /// <summary>
    /// Passed to DOTween's SetUpdate; when true, the show and hide tweens ignore Time.timeScale.
    /// </summary>
    protected bool UseIndependentUpdate { get; set; }

    protected override void Awake()
    {
        base.Awake();

        if (this.ButtonClose != null)
        {
            // Clicking close raises the menu-closed event and plays the click sound added on the
            // next line.
            this.ButtonClose.onClick.AddListener(this.RaiseMenuClosed);
            this.ButtonClose.gameObject.AddComponent<OnClickSound>();
        }

        if (fadeImage != null)
        {
            // Dark tint with alpha 0x99, about 60% opacity.
            this.fadeImage.color = new Color32(0x00, 0x18, 0x27, 0x99);
        }
    }

    protected virtual void OnDestroy()
    {
        TweenUtils.KillAndNull(ref this.sequence);
    }

    /// <summary>
    /// Hook for subclasses, called when the show fade-in completes rather than when the scale
    /// bounce ends.
    /// </summary>
    public virtual void ShowCompleted()
    {

    }

    public override void ShowFade()
    {
        if (FadeImage != null)
            this.FadeImage.gameObject.SetActive(true);
    }

    public override void HideFade()
    {
        if (FadeImage != null)
            this.FadeImage.gameObject.SetActive(false);
    }

    public override void Show()
    {
        base.Show();

        SoundManager.Instance.MenuShow();
        this.StartCoroutine(this.CoShow());

        this.ShowFade();
    }

    private IEnumerator CoShow()
    {
        // Killing the old sequence runs its OnKill, which pops its FPS request and, for a hide
        // sequence, raises hide-finished.
        if (this.sequence != null)
        {
            this.sequence.Kill();
        }

        // Keeps the window invisible at normal scale during the frame before the animation starts.
        this.CanvasGroup.transform.localScale = new Vector3(1f, 1f, 1f);
        this.CanvasGroup.alpha = 0f;

        // Waits one frame. If the menu was hidden in that frame, the animation never starts and no
        // FPS request is pushed.
        yield return null;
        if (!this.IsShowing)
        {
            yield break;
        }

        FpsManager.Instance.PushHighFps(this.GetType().Name + "_Show_WindowMenu");

        CanvasGroup.transform.localScale = new Vector3(0.9f, 0.9f, 1f);

        // The scale (0.6 s, elastic ease) and the fade (ShowTime) both start at time 0. OnKill
        // also runs on DOTween's default auto-kill after completion, so the pushed FPS request is
        // popped exactly once either way.
        this.sequence =
            DOTween.Sequence()
            .OnKill(() =>
                {
                    FpsManager.Instance.PopFps(this.GetType().Name + "_Show_WindowMenu");
                    this.sequence = null;
                })
            .SetUpdate(this.UseIndependentUpdate)
            .Append(
                CanvasGroup.transform
                .DOScale(new Vector3(1f, 1f, 1f), 0.6f).SetEase(Ease.OutElastic)
            )
            .Insert(0f,
                CanvasGroup.DOFade(1f, this.ShowTime).OnComplete(this.ShowCompleted)
            );
    }

    public override void Hide()
    {
        base.Hide();

        SoundManager.Instance.MenuShow();

        this.HideFade();

        //We reset scale for proper further animation.
        CanvasGroup.transform.localScale = new Vector3(1f, 1f, 1f);
        this.CanvasGroup.alpha = 1f;
        
        // Stops a still-running show sequence before the hide sequence takes its place.
        TweenUtils.KillAndNull(ref this.sequence);

        FpsManager.
            Instance.PushHighFps(this.GetType().Name + "_Hide_WindowMenu");

        // Shrinks to 0.75 while fading out over ShowTime, then waits 0.01 s. On completion the
        // scale goes back to 1, so the next CoShow starts from a known size, and the object is
        // deactivated. RaiseHideFinished sits in OnKill, so it also fires if this sequence is
        // killed early, for example by a following Show.
        this.sequence =
            DOTween.Sequence()
            .SetUpdate(this.UseIndependentUpdate)
            .Append(
                CanvasGroup.transform.DOScale(new Vector3(0.75f, 0.75f, 1f), this.ShowTime)
            )
            .Insert(0f,
                CanvasGroup.DOFade(0f, this.ShowTime)
            )
            .AppendInterval(0.01f)
            .OnComplete(() =>
                {
                    CanvasGroup.transform.localScale = new Vector3(1f, 1f, 1f);
                    this.gameObject.SetActive(false);
                })
            .OnKill(() =>
                {
                    FpsManager.Instance.PopFps(this.GetType().Name + "_Hide_WindowMenu");
                    this.sequence = null;
                    this.RaiseHideFinished();
                });
    }
}
