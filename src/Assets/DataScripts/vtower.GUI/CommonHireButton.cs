/*
 * Turns pointer events into press, release and click hooks for a hire card, and redraws the card
 * every LateUpdate. InitCard must run first: it stores the unit, looks up its cost and records the
 * content's resting position. Until then Refresh does nothing. The public pointer handlers keep
 * IsPressed and PointerInside up to date and forward to protected virtual hooks for subclasses to
 * override. Subclasses call RaiseHired after a hire to redraw and notify listeners.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Card of the battle's units panel: a unit (or item) to hire for its cost once its cooldown is over.
/// Shows the unit colored when it can be hired and brown otherwise, the cooldown left and the cost.
/// </summary>
public abstract class CommonHireButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
    IPointerExitHandler, IPointerClickHandler
{
    private const float PressedOffsetY = -4f;

    /// <summary>
    /// Starts with an empty handler, so raising it needs no null check.
    /// </summary>
    public event Action<CommonHireButton> Hired = delegate { };

    [SerializeField]
    private Image buttonImage;

    [SerializeField]
    private Image unitIcon;

    [SerializeField]
    private Image unitIconBrown;

    [SerializeField]
    private Image cooldownFill;

    [SerializeField]
    private TextV2 costText;

    [SerializeField]
    private RectTransform content;

    private CreatureTemplate.CostInfo cost;
    private Vector2 contentPosition;
    private bool isOffset;
    private bool moveOnPress = true;
    private bool checkInteractable = true;

    public CreatureTemplate.CreatureType UnitId { get; private set; }

    public Image ButtonImage
    {
        get { return buttonImage; }
    }

    protected Image UnitIcon
    {
        get { return unitIcon; }
    }

    protected Image UnitIconBrown
    {
        get { return unitIconBrown; }
    }

    // the card goes down by itself while pressed
    protected bool MoveOnPress
    {
        get { return moveOnPress; }
        set { moveOnPress = value; }
    }

    // pressing a card that can't be hired does nothing
    protected bool CheckInteractable
    {
        get { return checkInteractable; }
        set { checkInteractable = value; }
    }

    protected bool PointerInside { get; private set; }

    protected bool IsPressed { get; private set; }

    protected CooldownManager CooldownManager
    {
        get { return GameController.Instance.CooldownManager; }
    }

    protected void InitCard(CreatureTemplate.CreatureType unitId)
    {
        UnitId = unitId;
        cost = UnitsManager.Instance.GetUnitCost(unitId);
        // Recorded once here; UpdateOffset places the content relative to this value, not to where
        // the content is now.
        contentPosition = content.anchoredPosition;
        costText.text = cost.Amount.ToString();
        Refresh();
    }

    /// <summary>
    /// False unless the controller exists, the battle is in progress, the unit's cooldown is over
    /// and the spawner's water manager can pay the cost. Any missing piece counts as false.
    /// </summary>
    protected bool CanBuyCard()
    {
        var controller = GameController.Instance;
        if (controller == null || cost == null || controller.BattleState != GameController.BattleStateEnum.InProgress)
            return false;

        if (controller.CooldownManager == null || !controller.CooldownManager.IsCooldownOver(UnitId))
            return false;

        var spawner = HumanSpawner.Instance;
        return spawner != null && spawner.WaterManager != null && spawner.WaterManager.CanSpendResources(cost);
    }

    protected void RaiseHired()
    {
        // Redrawn before listeners run, so they see the card's state after the hire.
        Refresh();
        Hired(this);
    }

    protected void UpdateOffset(bool pressed)
    {
        // The flag makes repeated press or release calls no-ops, so the content never drifts.
        // Content resting at (10, 20) goes to (10, 16) when pressed and back to (10, 20), however
        // often either call is made.
        if (isOffset == pressed)
            return;

        isOffset = pressed;
        content.anchoredPosition = contentPosition + (pressed ? new Vector2(0, PressedOffsetY) : Vector2.zero);
    }

    protected virtual void OnClick()
    {
        SoundManager.Instance.ButtonTap();
    }

    protected virtual void OnPointerDown()
    {
        if (MoveOnPress && (!CheckInteractable || CanBuyCard()))
            UpdateOffset(true);
    }

    protected virtual void OnPointerUp()
    {
        if (MoveOnPress)
            UpdateOffset(false);
    }

    protected virtual void OnPointerExit()
    {
        if (MoveOnPress)
            UpdateOffset(false);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!enabled)
            return;

        IsPressed = true;
        PointerInside = true;
        OnPointerDown();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Only a press this card recorded is released. A press while disabled set nothing, so its
        // release is ignored.
        if (!IsPressed)
            return;

        IsPressed = false;
        OnPointerUp();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        PointerInside = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Leaving the card lifts the content even while the pointer is still held down.
        PointerInside = false;
        if (enabled)
            OnPointerExit();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // With CheckInteractable on, a card that can't be bought swallows the click, so no tap
        // sound plays.
        if (!enabled || (CheckInteractable && !CanBuyCard()))
            return;

        OnClick();
    }

    private void LateUpdate()
    {
        Refresh();
    }

    private void Refresh()
    {
        if (cost == null || GameController.Instance == null || GameController.Instance.CooldownManager == null)
            return;

        bool canBuy = CanBuyCard();
        unitIcon.gameObject.SetActive(canBuy);
        unitIconBrown.gameObject.SetActive(!canBuy);
        // Shows the complement of the ratio: a ratio of 0.25 fills 0.75, and a ratio of 0 shows
        // the fill full.
        cooldownFill.fillAmount = 1f - CooldownManager.GetCooldownRatio(UnitId);
    }
}
