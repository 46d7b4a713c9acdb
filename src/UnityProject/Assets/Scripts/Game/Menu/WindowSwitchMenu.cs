/*
 * Shows one content panel at a time and moves to the previous or next one on a swipe or an arrow
 * tap, like a carousel. Three panel instances live under a shared container: the serialized
 * current one, plus left and right clones created lazily. Dragging moves the container, with a
 * rubber-band limit toward a side where no move is allowed. On release past a threshold the three
 * instances rotate roles, subclasses refill them through InitContent, and positions are shifted so
 * nothing jumps on screen; the container then tweens back to zero. A flag blocks input while that
 * tween runs, and high FPS is requested during it.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class WindowSwitchMenu : WindowMenu
{
    /// <summary>
    /// Raised on each drag step with the horizontal distance actually applied to the container,
    /// after rubber-band damping.
    /// </summary>
    public event Action<float> OnContentFlick = (float arg1) => { };
    /// <summary>
    /// Raised as the snap tween starts, with the slot distance times the move direction and the
    /// tween time. The distance is 0 when the panel snaps back without switching.
    /// </summary>
    public event Action<float, float> OnContentFlickEnded = (float arg1, float arg2) => { };

    /// <summary>
    /// Duration of the snap tween, in seconds.
    /// </summary>
    private const float SwitchTime = 0.3f;
    /// <summary>
    /// The container offset a release must exceed to switch panels.
    /// </summary>
    private const float DistanceToSwitchCard = 12f;
    /// <summary>
    /// The offset at which dragging toward a blocked side stops moving the container.
    /// </summary>
    private const float RubberDistance = 63f;

    [SerializeField]
    private RectTransform menuBackground;
    [SerializeField]
    private RectTransform content;
    [SerializeField]
    private CommonContent currentContent;
    [SerializeField]
    private SwitchMenuScroll swipeHandler;
    [SerializeField]
    private Button leftSwitchArrow;
    [SerializeField]
    private Button rightSwitchArrow;

    /// <summary>
    /// Used directly only after Awake, whose loop over Contents forces both clones to exist.
    /// </summary>
    private CommonContent leftContent;
    private CommonContent rightContent;

    /// <summary>
    /// +1 for a move to the left item, -1 for the right, 0 for no switch. It multiplies the
    /// distance sent with OnContentFlickEnded.
    /// </summary>
    private int contentShiftSign = 0;
    private float distanceBetweenContent;
    private float extraDistanceBetweenContent = 15f;
    /// <summary>
    /// True while the container snap tween runs; flicks and arrow presses are ignored meanwhile.
    /// </summary>
    private bool isFlickFeedbackActive;
    /// <summary>
    /// Set when the show animation completes and cleared on Hide. The current panel is activated or
    /// deactivated only while it is true.
    /// </summary>
    private bool isShowing = false;

    private string fpsSenderName;

    protected CommonContent CurrentContent
    {
        get
        {
            return this.currentContent;
        }
    }

    protected float ExtraDistanceBetweenContent
    {
        set
        {
            this.extraDistanceBetweenContent = value;
        }
    }

    public bool SwipeDeny { get; protected set; }

    protected CommonContent LeftContent
    {
        get
        {
            if (leftContent == null)
            {
                // A clone of the current panel, parented to the container and left inactive until
                // Show or a move enables it.
                this.leftContent = (CommonContent)Instantiate(currentContent);
                this.leftContent.transform.SetParent(this.content, false);
                this.leftContent.gameObject.SetActive(false);
            }

            return this.leftContent;
        }
    }

    protected CommonContent RightContent
    {
        get
        {
            if (rightContent == null)
            {
                this.rightContent = (CommonContent)Instantiate(this.currentContent);
                this.rightContent.transform.SetParent(this.content, false);
                this.rightContent.gameObject.SetActive(false);
            }

            return this.rightContent;
        }
    }

    /// <summary>
    /// Enumerating this creates both clones if they do not exist yet.
    /// </summary>
    private IEnumerable<CommonContent> Contents
    {
        get
        {
            yield return this.currentContent;
            yield return this.LeftContent;
            yield return this.RightContent;
        }
    }

    /// <summary>
    /// These defaults keep the base menu on one panel; subclasses decide from their own selection.
    /// </summary>
    protected virtual bool CanMoveLeft()
    {
        return false;
    }

    protected virtual bool CanMoveRight()
    {
        return false;
    }

    /// <summary>
    /// Called right after the three instances swap roles and before the arrows and neighbors are
    /// refreshed, so subclasses update their selection here.
    /// </summary>
    protected virtual void InitContent()
    {

    }

    /// <summary>
    /// Pops the high FPS request pushed when the snap tween starts. An override that skips this
    /// base call leaves the request pushed.
    /// </summary>
    protected virtual void InitContentAfterMove()
    {
        FpsManager.Instance.PopFps(this.fpsSenderName);
    }

    public override void Show()
    {
        this.InitArrows();
        this.SetLeftContentObjectActive(true);
        this.SetRightContentObjectActive(true);

        // Puts the container back at x 0 so the current panel is centered.
        this.content.localPosition = new Vector3(0.0f, this.content.localPosition.y, this.content.localPosition.z);

        base.Show();

    }

    public override void ShowCompleted()
    {
        this.isShowing = true;
        this.swipeHandler.IsEnabled = true;
        ActivateCurrentContent();
    }

    public override void Hide()
    {
        base.Hide();

        this.swipeHandler.IsEnabled = false;

        this.leftContent.gameObject.SetActive(false);
        this.rightContent.gameObject.SetActive(false);
        // The current panel is deactivated before isShowing is cleared, because
        // DeactivateCurrentContent does nothing once the flag is false.
        this.DeactivateCurrentContent();

        this.isShowing = false;
    }

    protected override void Awake()
    {
        // Combines this class name with the runtime subclass name, so each menu type pushes and
        // pops FPS under its own key.
        this.fpsSenderName = typeof(WindowSwitchMenu).Name + "_" + this.GetType().Name;
        base.Awake();

        this.OnContentFlickEnded += this.WindowSwitchMenu_OnContentFlickEnded;
        this.leftSwitchArrow.onClick.AddListener(this.OnLeftSwitchArrow);
        this.rightSwitchArrow.onClick.AddListener(this.OnRightSwitchArrow);
        this.FullscreenCloseButtonClicked.AddListener(this.RaiseMenuClosed);

        this.swipeHandler.OnFlick += this.OnFlick;
        this.swipeHandler.OnFlickEnded += this.OnFlickEnded;

        // Looping over Contents creates both clones here, so every later use of leftContent and
        // rightContent finds them. All three panels share this menu's swipe handler and forward
        // their close event.
        foreach (CommonContent item in this.Contents)
        {
            item.OnContentClosed += this.RaiseMenuClosed;
            item.SwipeHandler = this.swipeHandler;
        }

        this.InitContentPosition();
    }

    protected override void OnDestroy()
    {
        FpsManager.Instance.PopFps(this.fpsSenderName);

        base.OnDestroy();
    }

    private void WindowSwitchMenu_OnContentFlickEnded(float arg1, float arg2)
    {
        FpsManager.Instance.PushHighFps(this.fpsSenderName);
    }

    public virtual float GetDistanceBetweenContent(bool isScreenSizeDepends = true)
    {
        // Example with a 1080-wide canvas, an 800-wide background and the default extra of 15.
        // Screen mode gives 540 + 400 + 15 = 955, so a neighbor's near edge lands 15 past the
        // screen edge. The other mode gives 815, placing the panels side by side with a 15 gap.
        RectTransform canvasRectTransform = (RectTransform)MapController.Instance.CanvasHUD.transform;
        if (isScreenSizeDepends)
            return (canvasRectTransform.sizeDelta.x / 2) + (this.menuBackground.sizeDelta.x / 2) + this.extraDistanceBetweenContent;

        return this.menuBackground.sizeDelta.x + this.extraDistanceBetweenContent;
    }

    private void InitContentPosition()
    {
        // Measured once, in Awake; every later swap shifts positions by this stored value.
        this.distanceBetweenContent = GetDistanceBetweenContent();

        this.leftContent.transform.localPosition = new Vector3(-this.distanceBetweenContent, this.leftContent.transform.localPosition.y, this.leftContent.transform.localPosition.z);
        this.rightContent.transform.localPosition = new Vector3(this.distanceBetweenContent, this.rightContent.transform.localPosition.y, this.rightContent.transform.localPosition.z);
    }

    protected void InitArrows()
    {
        this.leftSwitchArrow.gameObject.SetActive(this.CanMoveLeft());
        this.rightSwitchArrow.gameObject.SetActive(this.CanMoveRight());
    }

    private void SetLeftContentObjectActive(bool active)
    {
        this.leftContent.gameObject.SetActive(active && this.CanMoveLeft());
    }

    private void SetRightContentObjectActive(bool active)
    {
        this.rightContent.gameObject.SetActive(active && this.CanMoveRight());
    }

    private void OnFlick(Vector2 currentPosition, Vector2 delta)
    {
        if (isFlickFeedbackActive || this.SwipeDeny)
        {
            return;
        }

        float movedDistance = delta.x;

        // A positive delta drags toward the left item. When that move is not allowed, the left
        // panel is hidden and movement is damped by (63 - x) / 100: at x 0 a delta of 10 moves
        // 6.3, at x 50 only 1.3, and past 63 nothing.
        if (delta.x > 0f && !CanMoveLeft())
        {
            this.leftContent.gameObject.SetActive(false);

            if (this.content.localPosition.x > RubberDistance)
            {
                return;
            }

            float progress = (RubberDistance - this.content.localPosition.x) / 100;
            movedDistance = Mathf.Max(0f, delta.x * progress);
        }

        // Mirror of the rubber band for the right side, using the distance from zero.
        if (delta.x < 0f && !CanMoveRight())
        {
            this.rightContent.gameObject.SetActive(false);

            if (this.content.localPosition.x < -RubberDistance)
            {
                return;
            }

            float progress = (RubberDistance - Mathf.Abs(this.content.localPosition.x)) / 100;
            movedDistance = Mathf.Min(0f, delta.x * progress);
        }

        this.content.localPosition += new Vector3(movedDistance, 0, 0);

        this.OnContentFlick(movedDistance);
    }

    private void OnFlickEnded()
    {
        // Reset first so a snap back without a switch reports a distance of 0.
        this.contentShiftSign = 0;

        if (isFlickFeedbackActive || this.SwipeDeny)
        {
            return;
        }

        bool isContentSwitched = false;
        // Example: released at x 30 with slot distance 955 and a left item available, so the left
        // panel becomes current.
        if (this.content.localPosition.x > DistanceToSwitchCard && this.CanMoveLeft())
        {
            this.contentShiftSign = 1;

            isContentSwitched = true;
            SoundManager.Instance.MenuShow();

            // Rotation: the old left becomes current, the old right is reused as the new left
            // slot, and the old current becomes the new right.
            CommonContent oldContent = this.currentContent;
            this.DeactivateCurrentContent();
            this.currentContent = this.leftContent;
            this.leftContent = this.rightContent;
            this.rightContent = oldContent;

            // InitContent runs before InitArrows and the neighbor toggles, because those call
            // CanMoveLeft and CanMoveRight, which depend on the selection updated there.
            this.InitContent();
            this.InitArrows();

            this.SetLeftContentObjectActive(true);
            this.SetRightContentObjectActive(true);

            // The new current moves from -d to 0, the recycled panel from +d to -d, and the old
            // current from 0 to +d.
            this.currentContent.transform.localPosition += new Vector3(this.distanceBetweenContent, 0, 0);
            this.leftContent.transform.localPosition += new Vector3(-this.distanceBetweenContent * 2, 0, 0);
            this.rightContent.transform.localPosition += new Vector3(this.distanceBetweenContent, 0, 0);

            // Shifting the container by -d cancels the panel shift on screen. With x 30 the
            // container goes to -925, the new current still appears at 30, and it then tweens to
            // 0.
            this.content.localPosition += new Vector3(-this.distanceBetweenContent, 0, 0);
        }
        else if (this.content.localPosition.x < -DistanceToSwitchCard && this.CanMoveRight())
        {
            // Mirror of the left case: the right item becomes current, the old left is reused on
            // the right, and the old current becomes left.
            this.contentShiftSign = -1;

            isContentSwitched = true;
            SoundManager.Instance.MenuShow();

            CommonContent oldContent = this.currentContent;
            this.DeactivateCurrentContent();
            this.currentContent = this.rightContent;
            this.rightContent = this.leftContent;
            this.leftContent = oldContent;

            this.InitContent();
            this.InitArrows();

            this.SetLeftContentObjectActive(true);
            this.SetRightContentObjectActive(true);

            this.currentContent.transform.localPosition += new Vector3(-this.distanceBetweenContent, 0, 0);
            this.leftContent.transform.localPosition += new Vector3(-this.distanceBetweenContent, 0, 0);
            this.rightContent.transform.localPosition += new Vector3(this.distanceBetweenContent * 2, 0, 0);

            this.content.localPosition += new Vector3(this.distanceBetweenContent, 0, 0);
        }

        // A position of exactly 0 leaves nothing to animate, so the completion steps run at once.
        if (this.content.localPosition.x != 0.0f)
        {
            this.isFlickFeedbackActive = true;
            // The new panel is activated only at the end of the tween, once it is in place.
            this.content.transform.DOLocalMoveX(0f, SwitchTime).OnComplete(() =>
                {
                    this.isFlickFeedbackActive = false;
                    this.InitContentAfterMove();
                    if (isContentSwitched)
                    {
                        this.ActivateCurrentContent();
                    }
                });
            // Subscribers, including this class's own handler that pushes high FPS, learn the
            // shift and duration as the tween starts.
            this.OnContentFlickEnded(this.distanceBetweenContent * this.contentShiftSign, WindowSwitchMenu.SwitchTime);
        }
		else
		{
			this.InitContentAfterMove();
            if (isContentSwitched)
            {
                this.ActivateCurrentContent();
            }
		}
    }

    protected void OnLeftSwitchArrow()
    {
        // Arrows do not check CanMoveLeft; they rely on InitArrows showing the button only when a
        // left item exists. The sign is set before the busy check.
        this.contentShiftSign = 1;

        if (isFlickFeedbackActive)
        {
            return;
        }

        SoundManager.Instance.MenuShow();

        CommonContent oldContent = this.currentContent;
        this.DeactivateCurrentContent();
        this.currentContent = this.leftContent;
        this.leftContent = this.rightContent;
        this.rightContent = oldContent;

        this.InitContent();
        this.InitArrows();

        this.SetLeftContentObjectActive(true);
        this.SetRightContentObjectActive(true);

        this.currentContent.transform.localPosition += new Vector3(this.distanceBetweenContent, 0, 0);
        this.leftContent.transform.localPosition += new Vector3(-this.distanceBetweenContent * 2, 0, 0);
        this.rightContent.transform.localPosition += new Vector3(this.distanceBetweenContent, 0, 0);

        // Unlike a swipe, the container starts at 0 here, so after the shift it sits at -d and
        // tweens back unless d is 0.
        this.content.localPosition += new Vector3(-this.distanceBetweenContent, 0, 0);

        if (this.content.localPosition.x != 0.0f)
        {
            this.isFlickFeedbackActive = true;
            this.content.transform.DOLocalMoveX(0f, SwitchTime).OnComplete(() =>
                {
                    this.isFlickFeedbackActive = false;
                    this.InitContentAfterMove();
                    this.ActivateCurrentContent();
                });
            this.OnContentFlickEnded(this.distanceBetweenContent * this.contentShiftSign, WindowSwitchMenu.SwitchTime);
        }
		else
		{
			this.InitContentAfterMove();
            this.ActivateCurrentContent();
		}
    }

    protected void OnRightSwitchArrow()
    {
        // Same steps as OnLeftSwitchArrow, in the opposite direction.
        this.contentShiftSign = -1;

        if (isFlickFeedbackActive)
        {
            return;
        }

        SoundManager.Instance.MenuShow();

        CommonContent oldContent = this.currentContent;
        this.DeactivateCurrentContent();

        this.currentContent = this.rightContent;
        this.rightContent = this.leftContent;
        this.leftContent = oldContent;

        this.InitContent();
        this.InitArrows();

        this.SetLeftContentObjectActive(true);
        this.SetRightContentObjectActive(true);

        this.currentContent.transform.localPosition += new Vector3(-this.distanceBetweenContent, 0, 0);
        this.leftContent.transform.localPosition += new Vector3(-this.distanceBetweenContent, 0, 0);
        this.rightContent.transform.localPosition += new Vector3(this.distanceBetweenContent * 2, 0, 0);

        this.content.localPosition += new Vector3(this.distanceBetweenContent, 0, 0);

        if (this.content.localPosition.x != 0.0f)
        {
            this.isFlickFeedbackActive = true;
            this.content.transform.DOLocalMoveX(0f, SwitchTime).OnComplete(() =>
                {
                    this.isFlickFeedbackActive = false;
                    this.InitContentAfterMove();
                    this.ActivateCurrentContent();
                });
            this.OnContentFlickEnded(this.distanceBetweenContent * this.contentShiftSign, WindowSwitchMenu.SwitchTime);
        }
		else
		{
			this.InitContentAfterMove();
            this.ActivateCurrentContent();
		}
    }

    private void ActivateCurrentContent()
    {
        // Unlock and Lock are paired with activation and deactivation only while the menu is fully
        // shown.
        if (this.isShowing)
        {
            Unlock();
            this.currentContent.Activate();
        }
    }

    private void DeactivateCurrentContent()
    {
        if (this.isShowing)
        {
            Lock();
            this.currentContent.Deactivate();
        }
    }
}
