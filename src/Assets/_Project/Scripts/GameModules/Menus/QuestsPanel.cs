/*
 * Builds and maintains a scrolling column of quest buttons, choosing which buttons exist from
 * manager singletons and the events they raise, and fades scroll arrows in and out as the content
 * moves. A button is either placed straight into the scroll content or parked in a hidden
 * container and later slid in with an animation. Every animation (appearing, completing, hiding)
 * goes through one action queue guarded by isQueueBusy, so only one runs at a time. Each queued
 * action must call OnQueuedActionFinished exactly once, or the queue stops. Start builds the
 * buttons and subscribes to events, and OnDestroy removes the same handlers for the same panel
 * type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Buttons under scrollRect.content are tracked in visibleButtons, and buttons waiting to be
/// animated in are tracked in newButtons.
/// </summary>
public class QuestsPanel : MonoBehaviour
{
    [SerializeField]
    private ScrollRect scrollRect;

    [SerializeField]
    private Image arrowUp;

    [SerializeField]
    private Image arrowDown;

    [SerializeField]
    private QuestButton questButtonPrefab;

    [SerializeField]
    private TimeBoxesQuestButton timeBoxesQuestButtonPrefab;

    [SerializeField]
    private BaseQuestButton offersButtonPrefab;

    [SerializeField]
    private CanvasGroup scrollCanvasGroup;

    /// <summary>
    /// Selects which events this panel listens to and which buttons it builds.
    /// </summary>
    [SerializeField]
    private PanelType panelType;

    /// <summary>
    /// Stays false until CreateButtons finishes. Until then, buttons follow their own DidAppear
    /// flags and CoAnimateNewQuests does nothing.
    /// </summary>
    private bool didCreateButtons;

    /// <summary>
    /// True from the moment a queued action starts until it calls OnQueuedActionFinished.
    /// </summary>
    private bool isQueueBusy;

    /// <summary>
    /// Hidden container, parented to the panel rather than the scroll content, that holds new
    /// buttons until they are animated into the list.
    /// </summary>
    private RectTransform newQuestsQueue;

    /// <summary>
    /// Together with lastClickedUnitType, lets FindLastClickedButton find the crash button again
    /// after its menu closes.
    /// </summary>
    private BaseQuestButton.QuestType lastClickedButtonType;

    private CreatureTemplate.CreatureType lastClickedUnitType;

    /// <summary>
    /// Order matches the sibling order under scrollRect.content, and the animation code indexes
    /// both in step.
    /// </summary>
    private List<BaseQuestButton> visibleButtons = new List<BaseQuestButton>();

    private List<BaseQuestButton> newButtons = new List<BaseQuestButton>();

    private Queue<Action> queuedActions = new Queue<Action>();

    /// <summary>
    /// Leaves out buttons whose IsInteractable is false. This is evaluated lazily, so each
    /// enumeration reflects the list at that moment.
    /// </summary>
    private IEnumerable<BaseQuestButton> VisibleButtons
    {
        get
        {
            return visibleButtons.Where((BaseQuestButton b) => b.IsInteractable);
        }
    }

    /// <summary>
    /// Interactable visible buttons followed by pending ones. Used to find an existing button of a
    /// type so it is not created twice, or to find one to hide.
    /// </summary>
    private IEnumerable<BaseQuestButton> AllButtons
    {
        get
        {
            foreach (BaseQuestButton button in VisibleButtons)
            {
                yield return button;
            }
            foreach (BaseQuestButton button in newButtons)
            {
                yield return button;
            }
        }
    }

    public enum PanelType
    {
        /// <summary>
        /// None matches neither switch case, so a None panel neither subscribes to events nor
        /// creates buttons.
        /// </summary>
        None = -1,
        Left,
        Right
    }

    /// <summary>
    /// Hooks the arrow update to scrolling and creates the holding container for buttons that have
    /// not yet been animated in.
    /// </summary>
    private void Awake()
    {
        scrollRect.onValueChanged.AddListener(OnScrollValueChanged);
        RectTransform rectTransform = UnityEngine.Object.Instantiate(CommonUIPrefabs.Instance.Empty, base.transform, false);
        rectTransform.gameObject.name = "NewQuestsQueue";
        newQuestsQueue = TransformExtensions.Init(rectTransform);
    }

    private void Start()
    {
        // Deferred to a coroutine so that building can wait for the scroll view's layout.
        StartCoroutine(CoWaitForScrollContent());
    }

    private void OnDestroy()
    {
        // Mirrors the subscriptions made in CreateButtons. Removing a handler that was never added
        // has no effect, so this also holds if CreateButtons never ran.
        switch (panelType)
        {
        case PanelType.Left:
            SpecialQuestManager.Instance.CoinsVideo.QuestButtonStateChanged -= OnVideoQuestButtonStateChanged;
            SpecialQuestManager.Instance.StaminaVideo.QuestButtonStateChanged -= OnVideoQuestButtonStateChanged;
            UnitsManager.Instance.NewUnitCanBeHired -= OnNewUnitCanBeHired;
            UnitsManager.Instance.UnitClaimed -= OnUnitClaimed;
            RateGame.Instance.NeedRateChanged -= OnNeedRateGameChanged;
            RateGame.Instance.Rated -= OnGameRated;
            SpecialQuestManager.Instance.CrossPromoQuestDA.NeedCheckForCreateButton -= OnNeedCheckCreateFirstDeadAhead;
            SpecialQuestManager.Instance.CrossPromoQuestDA.HideFromPanel -= OnNeedHideDeadAheadCrossPromo;
            break;
        case PanelType.Right:
            TimeBoxes.Instance.FeatureBecameAvailable -= OnTimeBoxesFeatureBecameAvailable;
            OffersManager.Instance.Changed -= OnOffersChanged;
            Shop.Instance.ShopBundleBought -= OnShopBundleBought;
            break;
        }
    }

    private IEnumerator CoWaitForScrollContent()
    {
        // Waits only while there are visible buttons and both the content and the viewport have
        // zero height. With no visible buttons yet, the loop ends at once.
        while (visibleButtons.Count > 0 && scrollRect.content.rect.height <= 0f && ((RectTransform)scrollRect.transform).rect.height <= 0f)
        {
            yield return null;
        }
        CreateButtons();
        // (0, 1) is the top of a vertical scroll and is used to set the arrows for the initial
        // view.
        OnScrollValueChanged(new Vector2(0f, 1f));
    }

    /// <summary>
    /// Runs the action at once if the queue is idle. Otherwise it waits until the running action
    /// reports completion.
    /// </summary>
    private void EnqueueAction(Action action)
    {
        queuedActions.Enqueue(action);
        DoQueuedActions();
    }

    private void DoQueuedActions()
    {
        // Only one action runs at a time. The busy flag is set before the action is invoked, so an
        // action that enqueues more work does not start that work straight away.
        if (!isQueueBusy && queuedActions.Count > 0)
        {
            Action action = queuedActions.Dequeue();
            isQueueBusy = true;
            action();
        }
    }

    /// <summary>
    /// A call with no action running throws, which catches a second completion report from the same
    /// action.
    /// </summary>
    private void OnQueuedActionFinished()
    {
        if (!isQueueBusy)
        {
            throw new InvalidOperationException();
        }
        isQueueBusy = false;
        // Starts the next waiting action, if there is one.
        DoQueuedActions();
    }

    private void OnVideoQuestButtonStateChanged(VideoQuest quest, bool isActive)
    {
        // StaminaVideo maps to its own type, and any other quest is treated as the coins video.
        BaseQuestButton.QuestType questType = ((quest != SpecialQuestManager.Instance.StaminaVideo) ? BaseQuestButton.QuestType.CoinsVideo : BaseQuestButton.QuestType.StaminaVideo);
        BaseQuestButton baseQuestButton = AllButtons.FirstOrDefault((BaseQuestButton b) => b.Type == questType);
        if (isActive)
        {
            // Creates the button only if none exists, so repeated "active" events do not make
            // duplicates.
            if (baseQuestButton == null)
            {
                CreateCommonVideoButton(questType);
                // Before the first build, CoAnimateNewQuests exits at once and the button stays
                // queued.
                StartCoroutine(CoAnimateNewQuests());
            }
        }
        else if (baseQuestButton != null)
        {
            HideButton(baseQuestButton);
        }
    }

    private void OnNewUnitCanBeHired(CreatureTemplate.CreatureType unitId)
    {
        // The unit needs both a shop bundle containing it and the NeedClaim state, which
        // CreateNewUnitButton also demands.
        if (Shop.Instance.HaveShopBundleWithUnit(unitId) && UnitsManager.Instance.GetUnitUnlockInfo(unitId).State == UnitsManager.UnitUnlockState.NeedClaim)
        {
            CreateNewUnitButton(unitId);
            StartCoroutine(CoAnimateNewQuests());
        }
    }

    private void OnUnitClaimed(CreatureTemplate.CreatureType unitId)
    {
        HideButton((BaseQuestButton b) => b.Type == BaseQuestButton.QuestType.Unit && b.CurrentUnitType == unitId);
    }

    /// <summary>
    /// Hides the first matching button in AllButtons and does nothing if none matches.
    /// </summary>
    private void HideButton(Func<BaseQuestButton, bool> predicate)
    {
        BaseQuestButton baseQuestButton = AllButtons.FirstOrDefault(predicate);
        if (!(baseQuestButton == null))
        {
            HideButton(baseQuestButton);
        }
    }

    private void HideButton(BaseQuestButton button)
    {
        // A button still waiting in the new queue was never shown, so it is destroyed without
        // animation.
        int index = newButtons.IndexOf(button);
        if (index != -1)
        {
            newButtons.RemoveAt(index);
            UnityEngine.Object.Destroy(button.gameObject);
            return;
        }
        // A shown button must be interactable and in visibleButtons, or this throws.
        if (VisibleButtons.FirstOrDefault((BaseQuestButton b) => b == button) == null)
        {
            throw new InvalidOperationException("button not found in VisibleButtons");
        }
        // Coroutines cannot start on an inactive GameObject. While the panel is inactive, the
        // button is left in place.
        if (base.gameObject.activeInHierarchy)
        {
            StartCoroutine(CoAnimateButtonHiding(button));
        }
    }

    private void OnNeedRateGameChanged()
    {
        CreateRateGameButton();
    }

    private void OnNeedCheckCreateFirstDeadAhead()
    {
        TryCreateCrossPromoDeadAhead();
    }

    private void OnGameRated()
    {
        HideButton((BaseQuestButton b) => b.Type == BaseQuestButton.QuestType.RateGame);
    }

    private void OnNeedHideDeadAheadCrossPromo()
    {
        HideButton((BaseQuestButton b) => b.Type == BaseQuestButton.QuestType.DownloadDA);
    }

    private void OnTimeBoxesFeatureBecameAvailable()
    {
        CreateTimeBoxesButton();
    }

    private void CreateCommonVideoButton(BaseQuestButton.QuestType type)
    {
        VideoQuest videoQuest = SpecialQuestManager.Instance.GetVideoQuest(type);
        // After the initial build, every new video button animates in. During the build, only a
        // quest that is not waiting for claim and has never appeared animates in.
        bool animateAsNew = didCreateButtons || (!videoQuest.IsWaitingForClaim && !videoQuest.DidAppearOnQuestsPanel);
        QuestButton questButton = UnityEngine.Object.Instantiate(questButtonPrefab);
        AddButton(questButton, animateAsNew);
        // AddButton already called Init(panelType), and InitSpecial then sets the quest type.
        questButton.InitSpecial(type);
        questButton.ButtonClicked += OnQuestButtonClicked;
    }

    /// <summary>
    /// Compares whether the offers button should exist with whether it does. Equal and present
    /// refreshes its timer, equal and absent does nothing, needed and absent creates it, and
    /// present but not needed hides it.
    /// </summary>
    private void CheckOffersButton()
    {
        BaseQuestButton baseQuestButton = AllButtons.FirstOrDefault((BaseQuestButton b) => b.Type == BaseQuestButton.QuestType.Offers);
        // A random coins bundle in the shop shows the button even when OffersManager has no
        // discount.
        bool isRandomCoinsBundle = Shop.GetShopBundleCategory(Shop.Instance.ActiveShopBundle) == Shop.ShopBundleCategory.RandomCoinsBundle;
        bool needButton = isRandomCoinsBundle || OffersManager.Instance.HaveAnyDiscount();
        bool hasButton = baseQuestButton != null;
        if (needButton == hasButton)
        {
            if (hasButton)
            {
                if (isRandomCoinsBundle)
                {
                    baseQuestButton.GetComponent<OfferTimer>().SetShopBundle();
                }
                else
                {
                    baseQuestButton.GetComponent<OfferTimer>().SetOffer(OffersManager.Instance.GetActiveOffer());
                }
            }
            return;
        }
        if (needButton)
        {
            BaseQuestButton offersButton = UnityEngine.Object.Instantiate(offersButtonPrefab);
            // The button is given the Right panel type explicitly, and LastSibling makes it slide
            // in at the bottom of the list instead of the top.
            AddButton(offersButton, !SpecialQuestManager.Instance.OffersQuest.DidAppearOnQuestsPanel);
            offersButton.Init(PanelType.Right, BaseQuestButton.QuestType.Offers);
            // Clicks go through the Unity button's onClick here, not ButtonClicked, so
            // OnQuestButtonClicked never sees Offers.
            offersButton.Button.onClick.AddListener(OnOffersButtonClicked);
            if (isRandomCoinsBundle)
            {
                offersButton.GetComponent<OfferTimer>().SetShopBundle();
            }
            else
            {
                offersButton.GetComponent<OfferTimer>().SetOffer(OffersManager.Instance.GetActiveOffer());
            }
            offersButton.LastSibling = true;
            StartCoroutine(CoAnimateNewQuests());
        }
        else
        {
            HideButton(baseQuestButton);
        }
    }

    private void OnOffersButtonClicked()
    {
        if (Shop.GetShopBundleCategory(Shop.Instance.ActiveShopBundle) == Shop.ShopBundleCategory.RandomCoinsBundle)
        {
            MenuManager.Instance.Present<AssistantPackShopMenu>(delegate(AssistantPackShopMenu m)
            {
                m.Init(AssistantPackShopMenu.OpenState.Top);
            });
            return;
        }
        Offer activeOffer = OffersManager.Instance.GetActiveOffer();
        // If there is no usable offer, this re-runs CheckOffersButton, which refreshes the button
        // or hides it, and opens no menu.
        if (activeOffer == null || activeOffer.Save == null || activeOffer.Save.SelectedTemplates.Count <= 0)
        {
            CheckOffersButton();
            return;
        }
        // Only the first selected template is shown in the card menu.
        CreatureTemplate.CreatureType unitToInit = activeOffer.Save.SelectedTemplates[0];
        MenuManager.Instance.Present<CardMenu>(delegate(CardMenu m)
        {
            m.SetUnit(unitToInit, true);
        });
    }

    private void CreateTimeBoxesButton()
    {
        if (TimeBoxes.Instance.IsFeatureAvailable)
        {
            TimeBoxesQuestButton timeBoxesQuestButton = UnityEngine.Object.Instantiate(timeBoxesQuestButtonPrefab);
            AddButton(timeBoxesQuestButton, !SpecialQuestManager.Instance.TimeBoxesQuest.DidAppearOnQuestsPanel);
            timeBoxesQuestButton.Init(this);
            timeBoxesQuestButton.ButtonClicked += OnQuestButtonClicked;
        }
    }

    private void TryCreateCrossPromoDeadAhead()
    {
        if (!SpecialQuestManager.Instance.CrossPromoQuestDA.IsNeedOnPanel())
        {
            return;
        }
        // Skips creation if a DownloadDA button already exists, visible or pending.
        BaseQuestButton baseQuestButton = AllButtons.FirstOrDefault((BaseQuestButton b) => b.Type == BaseQuestButton.QuestType.DownloadDA);
        if (!(baseQuestButton != null))
        {
            QuestButton questButton = UnityEngine.Object.Instantiate(questButtonPrefab);
            AddButton(questButton, !SpecialQuestManager.Instance.CrossPromoQuestDA.DidAppearOnQuestsPanel);
            questButton.InitSpecial(BaseQuestButton.QuestType.DownloadDA);
            questButton.ButtonClicked += OnQuestButtonClicked;
            // After the initial build, this animates the new button in at once. During the build
            // it waits in the queue.
            if (didCreateButtons)
            {
                StartCoroutine(CoAnimateNewQuests());
            }
        }
    }

    private void CreateRateGameButton()
    {
        if (RateGame.Instance.NeedRate)
        {
            QuestButton questButton = UnityEngine.Object.Instantiate(questButtonPrefab);
            AddButton(questButton, !SpecialQuestManager.Instance.RateGameQuest.DidAppearOnQuestsPanel);
            questButton.InitSpecial(BaseQuestButton.QuestType.RateGame);
            questButton.ButtonClicked += OnQuestButtonClicked;
        }
    }

    private void CreateTraderButton()
    {
        if (SellerManager.Instance.IsSellerUnlocked)
        {
            QuestButton questButton = UnityEngine.Object.Instantiate(questButtonPrefab);
            AddButton(questButton, !SellerManager.Instance.DidAppearOnQuestsPanel);
            questButton.InitSpecial(BaseQuestButton.QuestType.Trader);
            questButton.ButtonClicked += OnQuestButtonClicked;
        }
    }

    private void CreateNewUnitButtons()
    {
        // Unlike OnNewUnitCanBeHired, this does not require a shop bundle, so every unit in
        // NeedClaim gets a button at startup.
        foreach (CreatureTemplate humanUnit in UnitsManager.Instance.HumanUnits)
        {
            UnitsManager.UnitUnlockState state = UnitsManager.Instance.GetUnitUnlockInfo(humanUnit).State;
            if (state == UnitsManager.UnitUnlockState.NeedClaim)
            {
                CreateNewUnitButton(humanUnit.UnitId);
            }
        }
    }

    private void CreateNewUnitButton(CreatureTemplate.CreatureType type)
    {
        UnitsManager.UnitUnlockState state = UnitsManager.Instance.GetUnitUnlockInfo(type).State;
        // A precondition: callers must only pass units in the NeedClaim state.
        if (state != UnitsManager.UnitUnlockState.NeedClaim)
        {
            throw new InvalidOperationException();
        }
        QuestButton questButton = UnityEngine.Object.Instantiate(questButtonPrefab);
        // Animates in only units that never appeared on the panel before.
        AddButton(questButton, !UnitsManager.Instance.DidUnitAppearOnQuestsPanel(type));
        questButton.InitUnit(type);
        questButton.ButtonClicked += OnQuestButtonClicked;
    }

    private void CreateCrashButton()
    {
        if (SpecialQuestManager.Instance.CrashQuest.IsActive)
        {
            QuestButton questButton = UnityEngine.Object.Instantiate(questButtonPrefab);
            AddButton(questButton, !SpecialQuestManager.Instance.CrashQuest.DidAppearOnQuestsPanel);
            questButton.InitSpecial(BaseQuestButton.QuestType.CrashSupport);
            questButton.ButtonClicked += OnQuestButtonClicked;
        }
    }

    private void CreateButtons()
    {
        // May run only once, while no button has been added straight to the content.
        if (visibleButtons.Count != 0)
        {
            throw new InvalidOperationException();
        }
        // Clears whatever children the content already has. Destroy is deferred to the end of the
        // frame, so indexing by childCount stays valid during the loop.
        for (int i = 0; i < scrollRect.content.childCount; i++)
        {
            UnityEngine.Object.Destroy(scrollRect.content.GetChild(i).gameObject);
        }
        switch (panelType)
        {
        case PanelType.Left:
            // Subscribes before building so that changes made during the build still reach this
            // panel.
            SpecialQuestManager.Instance.CoinsVideo.QuestButtonStateChanged += OnVideoQuestButtonStateChanged;
            SpecialQuestManager.Instance.StaminaVideo.QuestButtonStateChanged += OnVideoQuestButtonStateChanged;
            UnitsManager.Instance.NewUnitCanBeHired += OnNewUnitCanBeHired;
            UnitsManager.Instance.UnitClaimed += OnUnitClaimed;
            RateGame.Instance.NeedRateChanged += OnNeedRateGameChanged;
            RateGame.Instance.Rated += OnGameRated;
            SpecialQuestManager.Instance.CrossPromoQuestDA.NeedCheckForCreateButton += OnNeedCheckCreateFirstDeadAhead;
            SpecialQuestManager.Instance.CrossPromoQuestDA.HideFromPanel += OnNeedHideDeadAheadCrossPromo;
            break;
        case PanelType.Right:
            TimeBoxes.Instance.FeatureBecameAvailable += OnTimeBoxesFeatureBecameAvailable;
            OffersManager.Instance.Changed += OnOffersChanged;
            Shop.Instance.ShopBundleBought += OnShopBundleBought;
            break;
        }
        switch (panelType)
        {
        case PanelType.Left:
            CreateCrashButton();
            CreateRateGameButton();
            CreateTraderButton();
            CreateNewUnitButtons();
            // Calling the handler directly with the current state creates the video buttons that
            // are active now.
            OnVideoQuestButtonStateChanged(SpecialQuestManager.Instance.CoinsVideo, SpecialQuestManager.Instance.CoinsVideo.IsQuestButtonActive);
            OnVideoQuestButtonStateChanged(SpecialQuestManager.Instance.StaminaVideo, SpecialQuestManager.Instance.StaminaVideo.IsQuestButtonActive);
            TryCreateCrossPromoDeadAhead();
            break;
        case PanelType.Right:
            CreateTimeBoxesButton();
            CheckOffersButton();
            break;
        }
        // Forces layout so the content height is current before the arrows are recalculated.
        Canvas.ForceUpdateCanvases();
        OnScrollValueChanged(scrollRect.normalizedPosition);
        // Set last, so every button created above used its own DidAppear flag and no new-quest
        // animation ran during the build.
        didCreateButtons = true;
    }

    private void OnShopBundleBought(Shop.ShopBundleType bundle, List<CreatureTemplate.CreatureType> units)
    {
        CheckOffersButton();
    }

    private void OnOffersChanged()
    {
        CheckOffersButton();
    }

    private void AddButton(BaseQuestButton button, bool animateAsNew)
    {
        // Init(panelType) runs before any type-specific Init done by the caller.
        button.Init(panelType);
        if (animateAsNew)
        {
            // Pending buttons sit in the hidden container until CoAnimateNewQuestsQueuedAction
            // moves them into the content.
            newButtons.Add(button);
            button.transform.SetParent(newQuestsQueue, false);
            return;
        }
        visibleButtons.Add(button);
        button.transform.SetParent(scrollRect.content, false);
        // Layout must be computed before the button's resting position can be read.
        Canvas.ForceUpdateCanvases();
        button.QuestAnimation.SetInitialPosition(true, true);
    }

    private void OnQuestButtonClicked(BaseQuestButton button)
    {
        // Stores type and unit for FindLastClickedButton, which OnQuestUnitMenuClosed uses for the
        // crash quest.
        lastClickedButtonType = button.Type;
        lastClickedUnitType = button.CurrentUnitType;
        switch (button.Type)
        {
        case BaseQuestButton.QuestType.Unit:
            ShowUnitCardMenu(button.CurrentUnitType);
            break;
        case BaseQuestButton.QuestType.CrashSupport:
        {
            // Only the crash path subscribes to MenuClosed, so only this menu's closing triggers
            // OnQuestUnitMenuClosed.
            QuestUnitMenu questUnitMenu = MenuManager.Instance.GetMenu<QuestUnitMenu>();
            questUnitMenu.MenuClosed += OnQuestUnitMenuClosed;
            questUnitMenu.InitCrash();
            MenuManager.Instance.Show<QuestUnitMenu>();
            break;
        }
        case BaseQuestButton.QuestType.CoinsVideo:
        case BaseQuestButton.QuestType.StaminaVideo:
            MenuManager.Instance.Present<QuestUnitMenu>(delegate(QuestUnitMenu m)
            {
                m.InitVideo(button.Type, false);
            });
            break;
        case BaseQuestButton.QuestType.TimeBoxes:
            MenuManager.Instance.Present<TimeBoxesMenu>(delegate(TimeBoxesMenu m)
            {
                m.Init();
            });
            break;
        case BaseQuestButton.QuestType.RateGame:
            MenuManager.Instance.Present<RateGameMenu>();
            break;
        case BaseQuestButton.QuestType.DownloadDA:
            MenuManager.Instance.Present<CrossPromoMenu>(delegate(CrossPromoMenu m)
            {
                m.Init(SpecialQuestManager.Instance.CrossPromoQuestDA);
            });
            break;
        case BaseQuestButton.QuestType.Trader:
            MenuManager.Instance.Present<TraderMenu>(delegate(TraderMenu m)
            {
                m.Init(false);
            });
            break;
        }
    }

    private void ShowUnitCardMenu(CreatureTemplate.CreatureType unitType)
    {
        CreatureTemplate creature = UnitsManager.Instance.GetCreature(unitType);
        // The button may only be clicked while its unit is in NeedClaim. The unit is then claimed
        // before its card is shown.
        if (UnitsManager.Instance.GetUnitUnlockInfo(creature).State != UnitsManager.UnitUnlockState.NeedClaim)
        {
            throw new InvalidOperationException();
        }
        UnitsManager.Instance.ClaimUnit(unitType, true);
        MenuManager.Instance.Present<CardMenu>(delegate(CardMenu m)
        {
            m.SetUnit(unitType, true);
        });
    }

    private BaseQuestButton FindLastClickedButton()
    {
        // Matches both quest type and unit type, so for non-unit quests the stored unit type must
        // also match.
        return VisibleButtons.FirstOrDefault((BaseQuestButton b) => lastClickedButtonType == b.Type && lastClickedUnitType == b.CurrentUnitType);
    }

    private void OnQuestUnitMenuClosed(CommonMenu commonMenu, CommonMenu.CloseOptions options)
    {
        QuestUnitMenu questUnitMenu = (QuestUnitMenu)commonMenu;
        // Unsubscribes first so the handler runs once for each menu opening.
        questUnitMenu.MenuClosed -= OnQuestUnitMenuClosed;
        MenuManager.Instance.Hide<QuestUnitMenu>();
        switch (questUnitMenu.MenuType)
        {
        case BaseQuestButton.QuestType.CoinsVideo:
        case BaseQuestButton.QuestType.StaminaVideo:
            break;
        // Disables the crash quest and then animates the clicked button away.
        case BaseQuestButton.QuestType.CrashSupport:
            SpecialQuestManager.Instance.CrashQuest.Disable();
            StartCoroutine(CoAnimateButtonHiding(FindLastClickedButton()));
            break;
        }
    }

    private void OnScrollValueChanged(Vector2 value)
    {
        // Each arrow's alpha is the hidden distance divided by 20, so 10 units hidden gives 0.5.
        // At zero or less the arrow is switched off.
        float y = scrollRect.content.localPosition.y;
        Color color = arrowUp.color;
        float upAlpha = ((y < 0f) ? 0f : (y / 20f));
        arrowUp.gameObject.SetActive(upAlpha != 0f);
        color.a = upAlpha;
        arrowUp.color = color;
        // A negative viewport height is treated as zero.
        float viewHeight = ((RectTransform)scrollRect.transform).rect.height;
        if (viewHeight <= 0f)
        {
            viewHeight = 0f;
        }
        float height = scrollRect.content.rect.height;
        // Example: content height 500 scrolled up by 100 leaves 400 below the top. With a 300
        // viewport, 100 is hidden below, so the down alpha is 5.
        float contentBelowTop = height - scrollRect.content.localPosition.y;
        float hiddenBelow = contentBelowTop - viewHeight;
        Color color2 = arrowDown.color;
        float downAlpha = ((hiddenBelow < 0f) ? 0f : (hiddenBelow / 20f));
        arrowDown.gameObject.SetActive(downAlpha != 0f);
        color2.a = downAlpha;
        arrowDown.color = color2;
    }

    /// <summary>
    /// Public entry point. Completed-quest animations finish first, then pending buttons slide in.
    /// </summary>
    public IEnumerator CoAnimateCompletedAndNewQuests()
    {
        yield return StartCoroutine(CoAnimateCompletedQuests());
        yield return StartCoroutine(CoAnimateNewQuests());
    }

    private IEnumerator CoAnimateCompletedQuests()
    {
        // Snapshots the list first, because queued animations change visibleButtons while this
        // loop waits.
        List<BaseQuestButton> completedButtons = new List<BaseQuestButton>();
        foreach (BaseQuestButton visibleButton in VisibleButtons)
        {
            if (visibleButton.NeedAnimateAsCompleted)
            {
                completedButtons.Add(visibleButton);
            }
        }
        foreach (BaseQuestButton button in completedButtons)
        {
            yield return StartCoroutine(CoAnimateCompletedQuest(button));
        }
    }

    /// <summary>
    /// Fire-and-forget. The flag also makes CoAnimateNewQuestsQueuedAction play the completion if
    /// the button is still waiting to appear.
    /// </summary>
    public void AnimateCompletedQuest(BaseQuestButton button)
    {
        button.NeedAnimateAsCompleted = true;
        EnqueueAction(delegate
        {
            StartCoroutine(CoAnimateCompletedQuestQueuedAction(button));
        });
    }

    private IEnumerator CoAnimateCompletedQuest(BaseQuestButton button)
    {
        bool isFinished = false;
        // Polls a flag that the queued action sets, so the caller resumes only after its turn in
        // the queue has run.
        EnqueueAction(delegate
        {
            StartCoroutine(CoAnimateCompletedQuestQueuedAction(button, delegate
            {
                isFinished = true;
            }));
        });
        while (!isFinished)
        {
            yield return null;
        }
    }

    private IEnumerator CoAnimateCompletedQuestQueuedAction(BaseQuestButton button, Action onFinish = null)
    {
        // A null or destroyed button just reports completion, which keeps the queue moving.
        if (button != null)
        {
            button.AnimateAsCompleted();
            // The completion animation gets a fixed one-second wait.
            yield return new WaitForSeconds(1f);
        }
        // The queue is released before onFinish runs, so the next queued action can start before
        // the waiting coroutine resumes.
        OnQueuedActionFinished();
        if (onFinish != null)
        {
            onFinish();
        }
    }

    private IEnumerator CoAnimateNewQuests()
    {
        // Before the initial build, pending buttons stay queued for a later call.
        if (!didCreateButtons)
        {
            yield break;
        }
        bool isFinished = false;
        EnqueueAction(delegate
        {
            StartCoroutine(CoAnimateNewQuestsQueuedAction(delegate
            {
                isFinished = true;
            }));
        });
        while (!isFinished)
        {
            yield return null;
        }
    }

    private IEnumerator CoAnimateNewQuestsQueuedAction(Action onFinish)
    {
        // An empty queue still has to report completion, or the queue would stay busy.
        if (newQuestsQueue.childCount == 0)
        {
            OnQueuedActionFinished();
            onFinish();
            yield break;
        }
        List<float> yTo = new List<float>();
        // Blocks input on the list while buttons move.
        scrollCanvasGroup.interactable = false;
        VerticalLayoutGroup verticalGroup = scrollRect.content.GetComponent<VerticalLayoutGroup>();
        while (newQuestsQueue.childCount > 0)
        {
            // Empties the hidden container one child at a time, oldest first.
            BaseQuestButton buttonToShow = newQuestsQueue.GetChild(0).GetComponent<BaseQuestButton>();
            newButtons.Remove(buttonToShow);
            buttonToShow.transform.SetParent(scrollRect.content, false);
            // The list and the sibling order change together: LastSibling buttons go to the end,
            // and all others go to the top.
            if (buttonToShow.LastSibling)
            {
                visibleButtons.Add(buttonToShow);
                buttonToShow.transform.SetAsLastSibling();
            }
            else
            {
                visibleButtons.Insert(0, buttonToShow);
                buttonToShow.transform.SetAsFirstSibling();
            }
            Canvas.ForceUpdateCanvases();
            yTo.Clear();
            // With the new button in place, records the final y of every button from list index 1
            // on. Example: new N inserted above A and B gives a list of N, A, B and records the
            // targets of A and B.
            for (int i = 1; i < visibleButtons.Count; i++)
            {
                BaseQuestButton baseQuestButton = visibleButtons[i];
                yTo.Add(baseQuestButton.transform.localPosition.y);
            }
            // Deactivating the new button and forcing layout puts the others back where they were
            // without it. Disabling the layout group then stops it from overriding the tweens.
            buttonToShow.gameObject.SetActive(false);
            Canvas.ForceUpdateCanvases();
            verticalGroup.enabled = false;
            buttonToShow.gameObject.SetActive(true);
            buttonToShow.QuestAnimation.SetInitialPosition(true, true);
            // The button starts at its resting slot but pushed off to the left, and the appear
            // sequence slides it in.
            buttonToShow.QuestAnimation.HideToLeftImmediate();
            SoundManager.Instance.NewQuest();
            // Marks the quest as having appeared, which decides whether it animates as new next
            // time.
            buttonToShow.OnAppearedOnQuestsPanel();
            Sequence sequence = buttonToShow.QuestAnimation.CreateSequenceAppear();
            sequence.AppendCallback(delegate
            {
                buttonToShow.SetRedMark(true);
            });
            sequence.AppendInterval(0.6f);
            // Each other button slides to its recorded y over 0.2 s, starting with the appear
            // animation. The 0.6 s interval keeps the sequence running after the red mark.
            for (int j = 1; j < visibleButtons.Count; j++)
            {
                BaseQuestButton baseQuestButton2 = visibleButtons[j];
                sequence.Insert(0f, baseQuestButton2.transform.DOLocalMoveY(yTo[j - 1], 0.2f));
            }
            sequence.Play();
            yield return sequence.WaitForCompletion();
            if (buttonToShow.NeedAnimateAsCompleted)
            {
                buttonToShow.AnimateAsCompleted();
                yield return new WaitForSeconds(1f);
            }
            // The layout group is turned back on after each button, so the next iteration's
            // measurements see a normal layout.
            verticalGroup.enabled = true;
        }
        scrollCanvasGroup.interactable = true;
        OnQueuedActionFinished();
        onFinish();
    }

    private IEnumerator CoAnimateButtonHiding(BaseQuestButton buttonToHide)
    {
        // Disables the button immediately, before its turn in the queue comes.
        buttonToHide.DisableButton();
        bool isFinished = false;
        EnqueueAction(delegate
        {
            StartCoroutine(CoAnimateButtonHidingQueuedAction(buttonToHide, delegate
            {
                isFinished = true;
            }));
        });
        while (!isFinished)
        {
            yield return null;
        }
    }

    private IEnumerator CoAnimateButtonHidingQueuedAction(BaseQuestButton buttonToHide, Action onFinish)
    {
        // A null button, such as when FindLastClickedButton finds nothing, just releases the
        // queue.
        if (buttonToHide == null)
        {
            OnQueuedActionFinished();
            onFinish();
            yield break;
        }
        int buttonIndex = visibleButtons.FindIndex((BaseQuestButton b) => b == buttonToHide);
        // Hiding the button and forcing layout gives the positions the buttons below it will take.
        // It is then shown again so its disappear animation can play.
        buttonToHide.gameObject.SetActive(false);
        Canvas.ForceUpdateCanvases();
        List<float> yTo = new List<float>();
        for (int i = buttonIndex + 1; i < visibleButtons.Count; i++)
        {
            BaseQuestButton baseQuestButton = visibleButtons[i];
            yTo.Add(baseQuestButton.transform.localPosition.y);
        }
        buttonToHide.gameObject.SetActive(true);
        // Unsubscribes the button and clears its red mark before it is removed.
        buttonToHide.Unsubscribe();
        buttonToHide.SetRedMark(false);
        Canvas.ForceUpdateCanvases();
        // Scrolling, layout and input are all frozen so the tweens are not overridden or
        // interrupted.
        scrollRect.enabled = false;
        VerticalLayoutGroup verticalGroup = scrollRect.content.GetComponent<VerticalLayoutGroup>();
        verticalGroup.enabled = false;
        scrollCanvasGroup.interactable = false;
        buttonToHide.QuestAnimation.SetInitialPosition(false, true);
        Sequence sequence = buttonToHide.QuestAnimation.CreateSequenceDisappear();
        // yIndex maps list position j to the recorded target of the j-th button after the hidden
        // one.
        for (int j = buttonIndex + 1; j < visibleButtons.Count; j++)
        {
            int yIndex = j - (buttonIndex + 1);
            BaseQuestButton baseQuestButton2 = visibleButtons[j];
            sequence.Insert(0f, baseQuestButton2.transform.DOLocalMoveY(yTo[yIndex], 0.2f));
        }
        sequence.Play();
        yield return sequence.WaitForCompletion();
        UnityEngine.Object.Destroy(buttonToHide.gameObject);
        visibleButtons.Remove(buttonToHide);
        // Destroy takes effect at the end of the frame, so waiting one frame keeps the destroyed
        // button out of the layout rebuilt below.
        yield return null;
        scrollRect.enabled = true;
        verticalGroup.enabled = true;
        scrollCanvasGroup.interactable = true;
        OnQueuedActionFinished();
        onFinish();
    }
}
