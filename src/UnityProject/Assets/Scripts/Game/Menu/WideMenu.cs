/*
 * Slides a menu panel up from one screen height below its resting spot on show and back down on
 * hide with DOTween, toggling a dark fade overlay. Hiding restores the panel's position after the
 * slide, deactivates the object and raises the hide-finished event.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class WideMenu : CommonMenu
{
    [SerializeField]
    private RectTransform movablePart;
    [SerializeField]
    private RawImage fadeImage;
    [SerializeField]
    private Button buttonClose;

    public override RawImage FadeImage
    {
        get
        {
            return fadeImage;
        }
    }

    protected Button ButtonClose
    {
        get
        {
            return buttonClose;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        if (this.buttonClose != null)
        {
            this.buttonClose.onClick.AddListener(this.RaiseMenuClosed);
        }
    }

    public override void ShowFade()
    {
        this.FadeImage.color = new Color(0.0f, 0.0f, 0.0f, 0.6f);
        this.FadeImage.gameObject.SetActive(true);
    }

    public override void HideFade()
    {
        this.FadeImage.gameObject.SetActive(false);
    }

    public override void Show()
    {
        base.Show();

        SoundManager.Instance.MenuShow();

        // The current position is the resting target; e.g. resting y=0 on a 1080-pixel screen
        // starts the slide at y=-1080.
        Vector3 moveTo = movablePart.localPosition;

        Vector3 startPos = moveTo;
        startPos.y -= Screen.height;
        movablePart.localPosition = startPos;

        movablePart.DOLocalMove(moveTo, this.ShowTime);

        this.ShowFade();
    }

    public override void Hide()
    {
        base.Hide();

        SoundManager.Instance.MenuShow();

        // Completing any running show tween first makes the captured start the resting position,
        // not a mid-slide one.
        movablePart.DOKill(true);
        Vector3 start = movablePart.localPosition;

        Vector3 stopPos = start;
        stopPos.y -= Screen.height;

        movablePart.DOLocalMove(stopPos, this.ShowTime)
            .OnComplete(() =>
                {
                    // Restoring the resting position lets the next Show capture it again as its
                    // target.
                    movablePart.localPosition = start;
                    this.gameObject.SetActive(false);
                    this.RaiseHideFinished();
                }
            );

        this.HideFade();
    }
}
