/*
 * Builds the standard quest icon for unit quests and for the special quests CrashSupport,
 * CoinsVideo, StaminaVideo, RateGame, Trader and DownloadDA. InitUnit or InitSpecial sets Type
 * first, then picks the balloon text, the head sprite, the starting red-mark and tap state, and
 * adds a click handler. Video and Trader quests also subscribe to manager events, which
 * Unsubscribe removes. SetCompleted maps each type and completion flag to one of three tap sprite
 * pairs. The special click handler clears the quest's new state before raising the shared
 * ButtonClicked event, and the pointer handlers nudge the head mask down while the button is
 * pressed.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class QuestButton : BaseQuestButton
{
    /// <summary>
    /// Cast to int and used as the PositionChanger index of the head image.
    /// </summary>
    private enum PositionIcon
    {
        Default = 0,
        SpriteHeadStamina = 1,
        DowloadDA = 2,
    }

    /// <summary>
    /// Names become sprite keys: Gold gives quest_gold and quest_gold_tap for the pressed state.
    /// </summary>
    private enum QuestTap
    {
        Gold,
        Green,
        Red,
    }


    [SerializeField] private SpriteHolder questTapHolder;
    [SerializeField] private SpriteHolder spriteHolderHumans;
    [SerializeField] private SpriteHolder spriteHolderBattleItems;

    [SerializeField] private Transform headMask;
    [SerializeField] private Image imageHead;
    [SerializeField] private Sprite spriteHeadCowboy;
    [SerializeField] private Sprite spriteHeadDoctor;
    [SerializeField] private Sprite spriteHeadRadio;
    [SerializeField] private Sprite spriteHeadCinema;
    [SerializeField] private Sprite spriteHeadStamina;
    [SerializeField] private Sprite spriteHeadTrader;
    [SerializeField] private Sprite spriteHeadDA;

    /// <summary>
    /// Resting Y of the head mask, taken in Awake, so press and release always move relative to the
    /// same origin and repeated presses do not drift.
    /// </summary>
    private float headMaskOriginY;


    protected override void Awake()
    {
        base.Awake();
        this.headMaskOriginY = this.headMask.localPosition.y;
    }

    /// <summary>
    /// Type is set before SetBalloonText and PrepareToAnimateAsCompleted because both read it. The
    /// head sprite is looked up by the unit type's name, in the human holder or the battle-item
    /// holder.
    /// </summary>
    public void InitUnit(CreatureTemplate.CreatureType unitType)
    {
        this.Type = QuestType.Unit;
        this.SetBalloonText();
        this.CurrentUnitType = unitType;
        this.SetHeadSprite(
            UnitsManager.IsHumanPerson(unitType) ? this.spriteHolderHumans.GetSprite(unitType.ToString()) : this.spriteHolderBattleItems.GetSprite(unitType.ToString()),
            PositionIcon.Default);
        if (!UnitsManager.IsHumanPerson(unitType))
        {
            // Raises non-human icons 10 units above where the image sits after SetHeadSprite.
            this.imageHead.transform.localPosition += new Vector3(0, 10, 0);
        }
        this.Button.onClick.AddListener(this.OnUnitButtonClicked);
        this.PrepareToAnimateAsCompleted();
    }

    /// <summary>
    /// Accepts only the six special types listed; Unit, TimeBoxes and Offers throw. Because the
    /// listener is added after the switch, a rejected type gets no click handler.
    /// </summary>
    public void InitSpecial(QuestType questType)
    {
        this.Type = questType;
        SetBalloonText();
        switch (questType)
        {
            case QuestType.CrashSupport:
                this.SetHeadSprite(this.spriteHeadRadio, PositionIcon.Default);
                this.SetRedMark(SpecialQuestManager.Instance.CrashQuest.IsNew);
                this.SetCompleted(false);
            break;

            case QuestType.CoinsVideo:
            case QuestType.StaminaVideo:
                this.CommonVideoInit();
                break;

            case QuestType.RateGame:
                this.SetHeadSprite(this.spriteHeadCowboy, PositionIcon.Default);
                this.PrepareToAnimateAsCompleted();
                break;

            case QuestType.Trader:
                this.SetHeadSprite(this.spriteHeadTrader, PositionIcon.Default);
                this.SetRedMark(SellerManager.Instance.IsNew);
                this.SetCompleted(false);
                // Keeps the red mark in step with the seller's new state; Unsubscribe removes this
                // handler.
                SellerManager.Instance.IsNewStateChanged += OnTraderIsNewStateChanded;
                break;

            case QuestType.DownloadDA:
                this.SetHeadSprite(this.spriteHeadDA, PositionIcon.DowloadDA);
                this.SetRedMark(SpecialQuestManager.Instance.CrossPromoQuestDA.IsNew);
                this.PrepareToAnimateAsCompleted();
                break;

            default:
                throw new InvalidOperationException("Init special quest with wrong type: " + questType);
        }
        this.Button.onClick.AddListener(this.OnSpecialQuestButtonClicked);
    }

    /// <summary>
    /// A video quest whose reward is waiting to be claimed is prepared for the completion
    /// animation. Otherwise the red mark follows IsNew and the tap shows the uncompleted look.
    /// Claimed is subscribed here and dropped in Unsubscribe.
    /// </summary>
    private void CommonVideoInit()
    {
        var quest = SpecialQuestManager.Instance.GetVideoQuest(Type);
        quest.Claimed += OnVideoQuestRewardClaimed;
        if (this.Type == QuestType.CoinsVideo)
        {
            this.SetHeadSprite(this.spriteHeadCinema, PositionIcon.Default);
        }
        else
        {
            this.SetHeadSprite(this.spriteHeadStamina, PositionIcon.SpriteHeadStamina);
        }
        if (quest.IsWaitingForClaim)
        {
            this.PrepareToAnimateAsCompleted();
        }
        else
        {
            SetRedMark(quest.IsNew);
            SetCompleted(false);
        }
    }

    /// <summary>
    /// Once the reward is taken, the icon returns to the uncompleted look with no red mark.
    /// </summary>
    private void OnVideoQuestRewardClaimed()
    {
        SetRedMark(false);
        SetCompleted(false);
    }

    /// <summary>
    /// For example, Red gives the normal sprite quest_red and the pressed sprite quest_red_tap.
    /// SpriteState is a struct, so it is copied, changed and assigned back.
    /// </summary>
    private void SetQuestTap(QuestTap tap)
    {
        // Set state sprites
        string tapName = "quest_" + tap.ToString().ToLowerInvariant();
        this.Button.image.sprite = this.questTapHolder.GetSprite(tapName);
        SpriteState state = this.Button.spriteState;
        state.pressedSprite = this.questTapHolder.GetSprite(tapName + "_tap");
        this.Button.spriteState = state;
    }

    /// <summary>
    /// SetNativeSize runs after the sprite swap, so the image takes the new sprite's size.
    /// </summary>
    private void SetHeadSprite(Sprite head, PositionIcon positionIndex)
    {
        this.imageHead.sprite = head;
        this.imageHead.SetNativeSize();
        this.imageHead.GetComponent<PositionChanger>().PositionIndex = (int)positionIndex;
    }

    /// <summary>
    /// Removes only the subscriptions InitSpecial made for Trader and video quests; other types
    /// have none to remove here.
    /// </summary>
    public override void Unsubscribe()
    {
        switch (Type)
        {
            case QuestType.Trader:
                SellerManager.Instance.IsNewStateChanged -= OnTraderIsNewStateChanded;
                break;

            case QuestType.CoinsVideo:
            case QuestType.StaminaVideo:
                var quest = SpecialQuestManager.Instance.GetVideoQuest(Type);
                quest.Claimed -= OnVideoQuestRewardClaimed;
                break;
        }
        base.Unsubscribe();
    }

    /// <summary>
    /// Lowers the head mask 3 units below its resting Y while pressed; OnPointerUp puts it back.
    /// </summary>
    public void OnPointerDown(PointerEventData data)
    {
        Vector3 pos = this.headMask.localPosition;
        pos.y = this.headMaskOriginY - 3;
        this.headMask.localPosition = pos;
    }

    public void OnPointerUp(PointerEventData data)
    {
        Vector3 pos = this.headMask.localPosition;
        pos.y = this.headMaskOriginY;
        this.headMask.localPosition = pos;
    }
    
    private void OnTraderIsNewStateChanded(bool isNew)
    {
        SetRedMark(isNew);
    }

    /// <summary>
    /// Unit and TimeBoxes show gold when completed and green otherwise, and the videos show gold or
    /// red. CrashSupport and Trader are always red, while RateGame and DownloadDA are always green.
    /// Offers has no case and throws, as does any other value.
    /// </summary>
    public override void SetCompleted(bool isCompleted)
    {
        switch (Type)
        {
            case QuestType.Unit:
            case QuestType.TimeBoxes:
                SetQuestTap(isCompleted ? QuestTap.Gold : QuestTap.Green);
                break;
            case QuestType.CrashSupport:
                SetQuestTap(QuestTap.Red);
                break;
            case QuestType.CoinsVideo:
            case QuestType.StaminaVideo:
                SetQuestTap(isCompleted ? QuestTap.Gold : QuestTap.Red);
                break;

            case QuestType.RateGame:
                SetQuestTap(QuestTap.Green);
                break;

            case QuestType.Trader:
                SetQuestTap(QuestTap.Red);
                break;

            case QuestType.DownloadDA:
                SetQuestTap(QuestTap.Green);
                break;

            default:
                throw new InvalidOperationException("unexpected QuestType: " + Type);
        }
    }

    private void OnUnitButtonClicked()
    {
        this.RaiseButtonClicked();
    }

    /// <summary>
    /// For videos, the red mark stays on while a reward waits to be claimed. CrashSupport, RateGame
    /// and DownloadDA always clear it. Trader falls to the default and only raises the click.
    /// </summary>
    private void OnSpecialQuestButtonClicked()
    {
        switch (Type)
        {
            case QuestType.CoinsVideo:
            case QuestType.StaminaVideo:
                VideoQuest video = SpecialQuestManager.Instance.GetVideoQuest(Type);
                if (!video.IsWaitingForClaim)
                {
                    SetRedMark(false);
                }
                video.RemoveNewState();
                break;

            case QuestType.CrashSupport:
                SpecialQuestManager.Instance.CrashQuest.RemoveNewState();
                SetRedMark(false);
                break;

            case QuestType.RateGame:
                SpecialQuestManager.Instance.RateGameQuest.RemoveNewState();
                SetRedMark(false);
                break;

            case QuestType.DownloadDA:
                SpecialQuestManager.Instance.CrossPromoQuestDA.RemoveNewState();
                SetRedMark(false);
                break;

            default:
                break; // no action needed
        }

        this.RaiseButtonClicked();
    }
}
