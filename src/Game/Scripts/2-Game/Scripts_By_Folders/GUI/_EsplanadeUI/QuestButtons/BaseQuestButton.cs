/*
 * Drives one quest icon on a quests panel: it holds the quest kind, passes button clicks on
 * through ButtonClicked, and plays a completion animation that ends with a fading balloon.
 * Subclasses set Type (and CurrentUnitType for units), then call SetBalloonText and either
 * PrepareToAnimateAsCompleted or SetRedMark and SetCompleted. SetCompleted does nothing here and
 * changes visuals only where a subclass overrides it. Awake must run before Init, because Init
 * uses the QuestAnimation component that Awake adds. OnDestroy kills any running completion
 * sequence and calls the overridable Unsubscribe so subclasses can drop their event handlers.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BaseQuestButton : MonoBehaviour
{
    /// <summary>
    /// Starts with an empty delegate, so RaiseButtonClicked can invoke it without a null check even
    /// when nobody has subscribed.
    /// </summary>
    public event Action<BaseQuestButton> ButtonClicked = delegate { };


    [SerializeField] private Button button;
    [SerializeField] private Image imageNew;
    [SerializeField] private CanvasGroup groupBalloon;
    [SerializeField] private TextV2 textBalloon;

    private Sequence sequenceCompleted;



    public enum QuestType
    {
        Unit,
        CrashSupport,
        CoinsVideo,
        StaminaVideo,
        TimeBoxes,
        RateGame,
        Trader,
        Offers,
        DownloadDA
    }
    

    /// <summary>
    /// QuestButton.QuestType names the same nested enum declared above, reached through the derived
    /// class.
    /// </summary>
    public QuestButton.QuestType Type { get; protected set; }
    public CreatureTemplate.CreatureType CurrentUnitType { get; protected set; }
    public bool NeedAnimateAsCompleted { get; set; }
    public bool IsInteractable { get { return button.interactable; } }

    public bool LastSibling { get; set; }

    public QuestAnimation QuestAnimation { get; private set; }
    public Button Button { get { return button; } }
    protected Image ImageNew { get { return imageNew; } }


    /// <summary>
    /// Hides the balloon until AnimateAsCompleted shows it, and gives each button its own
    /// QuestAnimation component.
    /// </summary>
    protected virtual void Awake()
    {
        groupBalloon.gameObject.SetActive(false);

        this.QuestAnimation = gameObject.AddComponent<QuestAnimation>();
    }

    private void OnDestroy()
    {
        TweenUtils.KillAndNull(ref sequenceCompleted, false);
        Unsubscribe();
    }

    /// <summary>
    /// Passes true only for the left panel; every other panel type gives false.
    /// </summary>
    public void Init(QuestsPanel.PanelType panelType)
    {
        this.QuestAnimation.Init(panelType == QuestsPanel.PanelType.Left);
    }

    public void Init(QuestsPanel.PanelType panelType, QuestButton.QuestType type)
    {
        this.Type = type;
        this.Init(panelType);
    }

    public virtual void Unsubscribe()
    {
    }

    protected void RaiseButtonClicked()
    {
        this.ButtonClicked(this);
    }

    /// <summary>
    /// Reads Type, so Type must be set before this is called. Unit, RateGame and DownloadDA get
    /// their own keys, and all other types share the generic completion key.
    /// </summary>
    protected void SetBalloonText()
    {
        string str;
        switch (Type)
        {
            case QuestType.Unit:
                str = "quest.unit.newUnit";
                break;
            case QuestType.RateGame:
                str = "gui.menu.rate.needfeedback";
                break;
            case QuestType.DownloadDA:
                str = "quest.firstDeadAhead.balloon";
                break;
            default:
                str = "quest.complete";
                break;
        }

        this.textBalloon.text = LocalizationManager.Instance.Get(str);
    }

    public void SetRedMark(bool active)
    {
        ImageNew.gameObject.SetActive(active);
    }

    public virtual void SetCompleted(bool isCompleted)
    {
    }

    /// <summary>
    /// Resets the icon to its plain look, shakes it, then switches to the completed look and shows
    /// the balloon. After the shake comes a 0.3 s wait, the balloon is activated, it fades in over
    /// 0.1 s, holds for 2 s and fades out over 0.3 s. The balloon therefore lasts 2.7 s after the
    /// shake and ends active but fully transparent.
    /// </summary>
    public void AnimateAsCompleted()
    {
        NeedAnimateAsCompleted = false;

        SetRedMark(false);
        SetCompleted(false);
        groupBalloon.alpha = 0;

        // A second call restarts the animation instead of running two sequences on the same
        // balloon.
        if (sequenceCompleted != null)
            sequenceCompleted.Kill(false);
        sequenceCompleted = QuestAnimation.CreateSequenceShake();
        // Clears the field when the sequence dies, so a later Kill or OnDestroy never works on a
        // finished tween.
        sequenceCompleted.OnKill(() => sequenceCompleted = null);
        sequenceCompleted.AppendCallback(() =>
            {
                SetRedMark(true);
                SetCompleted(true);
            })
            .AppendInterval(0.3f).AppendCallback(() => groupBalloon.gameObject.SetActive(true))
            .Append(groupBalloon.DOFade(1, 0.1f)).AppendInterval(2)
            .Append(groupBalloon.DOFade(0, 0.3f)).Play();
    }

    public void DisableButton()
    {
        button.interactable = false;
    }

    /// <summary>
    /// Tells the owning manager that this quest has been shown. All nine declared types are
    /// handled, so the throw is reached only for a value outside the enum.
    /// </summary>
    public void OnAppearedOnQuestsPanel()
    {
        switch (Type)
        {
            case QuestButton.QuestType.Unit:
                UnitsManager.Instance.SetUnitAppearedOnQuestsPanel(CurrentUnitType);
                break;
            case QuestButton.QuestType.CrashSupport:
                SpecialQuestManager.Instance.CrashQuest.SetAppearedOnQuestsPanel();
                break;
            case QuestButton.QuestType.CoinsVideo:
            case QuestButton.QuestType.StaminaVideo:
                SpecialQuestManager.Instance.GetVideoQuest(Type).SetAppearedOnQuestsPanel();
                break;
            case QuestButton.QuestType.TimeBoxes:
                SpecialQuestManager.Instance.TimeBoxesQuest.SetAppearedOnQuestsPanel();
                break;
            case QuestButton.QuestType.RateGame:
                SpecialQuestManager.Instance.RateGameQuest.SetAppearedOnQuestsPanel();
                break;
            case QuestButton.QuestType.DownloadDA:
                SpecialQuestManager.Instance.CrossPromoQuestDA.SetAppearedOnQuestsPanel();
                break;
            case QuestButton.QuestType.Trader:
                SellerManager.Instance.DidAppearOnQuestsPanel = true;
                break;
            case QuestButton.QuestType.Offers:
                SpecialQuestManager.Instance.OffersQuest.SetAppearedOnQuestsPanel();
                break;
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Puts the button in its pre-completion look and raises the flag that AnimateAsCompleted
    /// clears. The animation itself starts only when AnimateAsCompleted is called.
    /// </summary>
    protected void PrepareToAnimateAsCompleted()
    {
        NeedAnimateAsCompleted = true;
        SetRedMark(false);

        SetCompleted(false);
    }
}
