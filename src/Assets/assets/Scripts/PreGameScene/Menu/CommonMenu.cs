/*
 * Base behaviour for menus: it tracks whether the menu is showing and raises MenuClosed and
 * HideFinished at most once each per Show, with Show arming both. Closing goes through
 * RaiseMenuClosed for a normal close, or through Hide, which reports BlockRestoringMenus unless a
 * close was already raised. The first reason raised is the one listeners receive. On demand it
 * builds stretched, invisible child buttons: one behind the content for tap-outside closing, and
 * one on top that swallows every click while locked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public abstract class CommonMenu : MonoBehaviour
{
    /// <summary>
    /// Built on first access to FullscreenCloseButtonClicked, so menus that never use it get no
    /// extra child object.
    /// </summary>
    private Button fullscreenCloseButton;

    private Button locker;
    /// <summary>
    /// Cleared as MenuClosed fires, so repeated close calls during one showing raise the event only
    /// once.
    /// </summary>
    private bool isCloseEventPending;
    private bool isHideFinishedEventPending;

    /// <summary>
    /// Both events start with empty handlers, so they can be invoked without a null check.
    /// </summary>
    public event Action<CommonMenu, CloseOptions> MenuClosed = (a, b) => { };
    public event Action<CommonMenu> HideFinished = a => { };

    public enum CloseOptions
    {
        // normal case, restore saved menu when this menu is closed
        Default,

        // clear menu states, this menu should restore other saved menus but skip its own
        BlockRestoringMenus,
    }

    /// <summary>
    /// Awake sets this to 0.1; subclasses may overwrite it.
    /// </summary>
    public float ShowTime { get; protected set; }

    public bool IsShowing { get; private set; }

    public string MenuName => this.GetType().Name;

    protected Button.ButtonClickedEvent FullscreenCloseButtonClicked
    {
        get
        {
            if (fullscreenCloseButton == null)
            {
                fullscreenCloseButton = CreateFullscreenCloseButton();
            }

            return fullscreenCloseButton.onClick;
        }
    }

    protected static string Localize(string key)
    {
        return LocalizationManager.Instance.Get(key);
    }

    protected virtual void Awake()
    {
        ShowTime = 0.1f;
    }

    public virtual RawImage FadeImage => null;

    public virtual void ShowFade()
    {
    }

    public virtual void HideFade()
    {
    }

    public virtual void Show()
    {
        // Show must alternate with Hide; a second Show without a Hide throws.
        if (IsShowing)
        {
            throw new UnityException("Window is already showing: " + this.name);
        }

        IsShowing = true;

        isCloseEventPending = true;
        isHideFinishedEventPending = true;
    }

    public virtual void Hide()
    {
        if (!IsShowing)
        {
            throw new UnityException("Window is already hidden: " + this.name);
        }

        IsShowing = false;
        // If RaiseMenuClosed already ran during this showing, this call does nothing and listeners
        // keep the earlier Default option.
        RaiseMenuClosedWithOptions(CloseOptions.BlockRestoringMenus);
    }

    public void RaiseMenuClosed()
    {
        RaiseMenuClosedWithOptions(CloseOptions.Default);
    }

    public void RaiseMenuClosedWithOptions(CloseOptions closeOptions = CloseOptions.Default)
    {
        if (isCloseEventPending)
        {
            isCloseEventPending = false;
            MenuClosed(this, closeOptions);
        }
    }

    protected void RaiseHideFinished()
    {
        if (isHideFinishedEventPending)
        {
            isHideFinishedEventPending = false;
            HideFinished(this);
        }
    }

    private Button CreateFullscreenCloseButton()
    {
        var button = CreateFullscreenButton("FullscreenCloseButton");
        button.gameObject.AddComponent<OnClickSound>();
        // It goes just above the fade image, so it is drawn over the fade but under later
        // siblings; with no fade image it becomes the first child, behind all content.
        button.transform.SetSiblingIndex(FadeImage != null ? FadeImage.transform.GetSiblingIndex() + 1 : 0);
        return button;
    }

    public void Lock()
    {
        if (locker == null)
        {
            locker = CreateLocker();
        }

        locker.gameObject.SetActive(true);
    }

    public void Unlock()
    {
        // Unlock before any Lock is a no-op.
        if (locker == null)
        {
            return;
        }

        locker.gameObject.SetActive(false);
    }

    private Button CreateLocker()
    {
        var result = CreateFullscreenButton("Locker");
        // As the last sibling it is drawn over every other child and takes their clicks.
        result.transform.SetAsLastSibling();
        return result;
    }

    private Button CreateFullscreenButton(string name)
    {
        var empty = Instantiate(CommonUIPrefabs.Instance.Empty, transform, false);
        // Zero sizeDelta with anchors spanning 0 to 1 stretches the object over the whole parent.
        empty.sizeDelta = Vector2.zero;
        empty.anchorMin = Vector2.zero;
        empty.anchorMax = Vector2.one;
        empty.pivot = Vector2.zero;
        empty.gameObject.name = name;

        var button = empty.gameObject.AddComponent<Button>();
        // Disabling the transition and navigation keeps the button invisible and out of keyboard
        // or gamepad focus.
        button.transition = Selectable.Transition.None;
        var navigation = button.navigation;
        navigation.mode = Navigation.Mode.None;
        button.navigation = navigation;
        empty.gameObject.AddComponent<TextV2>();

        empty.gameObject.SetActive(true);

        return button;
    }

    public virtual bool CanSaveState()
    {
        return true;
    }

    /// <summary>
    /// The base version throws, so a menu whose CanSaveState stays true needs its own override
    /// before SaveState is called.
    /// </summary>
    public virtual void SaveState(out Action<CommonMenu> initializer, out Action<CommonMenu> actionAfterPresent,
        out bool stopSavingState)
    {
        throw new NotImplementedException("SaveState is not implemented for menu " + MenuName);
    }
}
