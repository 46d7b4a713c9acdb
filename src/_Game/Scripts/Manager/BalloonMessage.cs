using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// A speech balloon with a text and an arrow pointing at something (spawned by BalloonMessageManager, or
// placed in a menu). One that closes on a tap tells its Closed listeners when the player tapped it away.
public class BalloonMessage : MonoBehaviour
{
    private const float AppearDuration = 0.2f;

    [SerializeField]
    private HorizontalLayoutGroup content;

    [SerializeField]
    private Corners corners;

    [SerializeField]
    private TextV2 text;

    [SerializeField]
    private Button button;

    [SerializeField]
    private CanvasGroup canvasGroup;

    private bool closeOnClick;
    private Tweener appearTween;

    // Closed by the player's tap.
    public event Action Closed = delegate { };

    // Where the arrow points, in the balloon's space.
    public Vector2 AnchoredPosition
    {
        get { return ((RectTransform)content.transform).anchoredPosition; }
        set { ((RectTransform)content.transform).anchoredPosition = value; }
    }

    private void Awake()
    {
        button.onClick.AddListener(OnClicked);
    }

    private void OnDestroy()
    {
        TweenUtils.KillAndNull(ref appearTween);
    }

    public void Init(Corners.CornerType cornerType, string message, bool closeOnClick, bool animateAppear)
    {
        this.closeOnClick = closeOnClick;
        text.text = message;
        corners.Init(cornerType, content, false, cornerType == Corners.CornerType.bottom);
        gameObject.SetActive(true);

        TweenUtils.KillAndNull(ref appearTween);
        canvasGroup.alpha = 1f;
        if (animateAppear)
        {
            canvasGroup.alpha = 0f;
            appearTween = canvasGroup.DOFade(1f, AppearDuration).OnKill(() => appearTween = null);
        }
    }

    public void SetTextAlignment(TextAnchor alignment)
    {
        text.alignment = alignment;
    }

    public void OverrideChildAlignment(TextAnchor alignment)
    {
        content.childAlignment = alignment;
    }

    public void Close()
    {
        Destroy(gameObject);
    }

    private void OnClicked()
    {
        if (!closeOnClick)
        {
            return;
        }

        Closed();
        Close();
    }
}
