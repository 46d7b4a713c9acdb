/*
 * Loading screen view, driven through ILoadScreen by a presenter that also receives its button
 * clicks. Show picks the section with or without a progress bar. SetProgress scales the bar's
 * width against the width measured in Awake. Hide fades out the first time it is called and
 * switches off at once after that.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LoadScreen : MonoBehaviour, ILoadScreen
{
    [SerializeField]
    private TextV2 loadingBarText;

    [SerializeField]
    private RectTransform progressBarRect;

    [SerializeField]
    private RectTransform loadingBar;

    [SerializeField]
    private Button button;

    [SerializeField]
    private TextV2 textButton;

    [SerializeField]
    private TextV2 debugText;

    [SerializeField]
    private SectionSelector sectionSelector;

    [SerializeField]
    private Animator slowLoadingAnimator;

    [SerializeField]
    private CanvasGroup canvasGroup;

    private int animWhite;

    private float progressBarWidth;

    private bool willFade = true;

    public ILoadScreenPresenter Presenter { get; set; }

    /// <summary>
    /// Unity's overloaded == makes a destroyed object compare equal to null, so this reports
    /// destruction.
    /// </summary>
    bool ILoadScreen.IsDestroyed => this == null;

    MonoBehaviour ILoadScreen.MonoBehaviour => this;

    private void Awake()
    {
        // The full width is read once, so a progress of 1 fills the bar to this width.
        progressBarWidth = progressBarRect.sizeDelta.x;
        animWhite = Animator.StringToHash("White");
        button.onClick.AddListener(OnButtonClicked);
        // The debug text is shown only when the game is not a production build.
        debugText.gameObject.SetActive(!Game.IsProduction);
        slowLoadingAnimator.gameObject.SetActive(false);
    }

    private void OnButtonClicked()
    {
        Presenter.OnButtonClicked();
    }

    void ILoadScreen.Show(bool withProgressBar)
    {
        ToggleElements(withProgressBar);
        base.gameObject.SetActive(value: true);
    }

    private void ToggleElements(bool withProgressBar)
    {
        // Section 0 is the layout with the progress bar and section 1 the one without.
        sectionSelector.ActiveSectionIndex = (withProgressBar ? 0 : 1);
        slowLoadingAnimator.gameObject.SetActive(false);
    }

    void ILoadScreen.Hide()
    {
        // Only the first Hide fades, over 0.75 seconds; willFade is never set back, so later hides
        // are instant.
        if (willFade)
        {
            willFade = false;
            DOTween.To(() => canvasGroup.alpha, delegate (float x)
            {
                canvasGroup.alpha = x;
            }, 0f, 0.75f).OnComplete(delegate
            {
                base.gameObject.SetActive(value: false);
                // Alpha goes back to 1 after the object is switched off, so the next Show is fully
                // opaque.
                canvasGroup.alpha = 1f;
            });
        }
        else
        {
            base.gameObject.SetActive(value: false);
        }
    }

    void ILoadScreen.SetProgress(float progress)
    {
        // A progress within 0.0001 of 0.5 is skipped and the bar keeps its last width; otherwise
        // 0.25 with a full width of 400 gives 100.
        if (!(Mathf.Abs(progress - 0.5f) < 0.0001f))
        {
            loadingBar.sizeDelta = new Vector2(progressBarWidth * progress, loadingBar.sizeDelta.y);
        }
    }

    void ILoadScreen.SetText(string text)
    {
        loadingBarText.text = text;
    }

    void ILoadScreen.SetDebugText(string text)
    {
        debugText.text = "#" + text;
    }

    void ILoadScreen.SetButtonEnabled(bool enabled)
    {
        button.gameObject.SetActive(enabled);
    }

    void ILoadScreen.SetButtonText(string text)
    {
        textButton.text = text;
    }

    void ILoadScreen.SetSlowLoadingIndicatorVisible(bool visible)
    {
        slowLoadingAnimator.gameObject.SetActive(visible);
        if (visible)
        {
            // The indicator plays its White state, using the hash computed in Awake.
            slowLoadingAnimator.Play(animWhite);
        }
    }
}
