/*
 * A hire card that fires an action at a position picked in a drop area, driven by three states:
 * None, Drag and WaitClick. Pressing the card and dragging out of it, or tapping it and then
 * pressing elsewhere, enters Drag, which blocks map scrolling and shows the area. Releasing the
 * pointer fires the action at the area's final position and returns the card to None. SetState is
 * the one place that blocks or unblocks the scroller and shows or hides the area. Init must run
 * before use, and the tutorial subscription it adds is removed in OnDestroy.
 */
using System.Collections.Generic;
using Arcade.UnityGame.Utils;
using Tutorial;
using UnityEngine;
using UnityEngine.EventSystems;

public class ActionHireButton : CommonHireButton
{
    [SerializeField]
    private SpriteHolder spriteHolderItems;

    private DropAreaViewer area;
    private HireState state;
    private PointerEventData eventData;
    private List<RaycastResult> raycastResults;

    public void Init(CreatureTemplate.CreatureType unitId, DropAreaViewer grenadeDmgArea)
    {
        // The pointer data and result list are created once and reused by every raycast in
        // IsMouseOverButton, so polling allocates nothing per frame.
        eventData = new PointerEventData(EventSystem.current);
        raycastResults = new List<RaycastResult>();

        area = grenadeDmgArea;

        InitCard(unitId);

        var sprite = spriteHolderItems.GetSprite(unitId.ToString());
        UnitIcon.sprite = sprite;
        UnitIconBrown.sprite = sprite;
        UnitIcon.SetNativeSize();
        UnitIconBrown.SetNativeSize();
        
        MoveOnPress = false;
        CheckInteractable = false;
        
        SetState(HireState.None);
        
        Events.Instance.TutorialUIActiveChanging += OnTutorialUIActiveChanging;
    }

    /// <summary>
    /// Raycasts all UI under the mouse and reports whether this button's own object was hit; a hit
    /// on a child object does not count.
    /// </summary>
    private bool IsMouseOverButton()
    {
        eventData.position = Input.mousePosition;
        EventSystem.current.RaycastAll(eventData, raycastResults);
        foreach (var result in raycastResults)
        {
            if (result.gameObject != null && result.gameObject == gameObject)
            {
                return true;
            }
        }

        return false;
    }

    private void Update()
    {
        switch (state)
        {
            case HireState.WaitClick:
                // In WaitClick, a press anywhere except on the button starts the drag. A press on
                // the button is left to OnPointerUp, which cancels WaitClick.
                if (Input.GetMouseButtonDown(0))
                {
                    if (!IsMouseOverButton())
                    {
                        SetState(HireState.Drag);
                    }
                }
                break;
            case HireState.Drag:
                // The release is polled here because the drag may have begun with a press off the
                // button.
                if (Input.GetMouseButtonUp(0))
                {
                    InstAction(area.GetFinalPosition());
                    SetState(HireState.None);
                }
                break;
        }
    }

    private void OnTutorialUIActiveChanging()
    {
        // The base handler is called directly, so this class's OnPointerUp does not run and no
        // action fires. The state then returns to None, which unblocks scrolling and hides the
        // area.
        base.OnPointerUp();
				SetState(HireState.None);
    }

    protected override void OnPointerDown()
    {
        base.OnPointerDown();

        UpdateOffset(true);
    }

    protected override void OnPointerUp()
    {
        base.OnPointerUp();

        // A tap (press and release inside) toggles None to WaitClick and WaitClick back to None.
        // Releasing while in Drag fires the action.
        switch (state)
        {
            case HireState.WaitClick:
                if (PointerInside)
                {
                    SetState(HireState.None);
                }
                break;

            case HireState.None:
                if (PointerInside)
                {
                    SetState(HireState.WaitClick);
                }
                break;

            case HireState.Drag:
                InstAction(area.GetFinalPosition());
                SetState(HireState.None);
                break;
        }
    }

    protected override void OnPointerExit()
    {
        base.OnPointerExit();

        // Dragging out of the button while still pressed switches straight to Drag.
        if (state == HireState.None && IsPressed)
        {
            SetState(HireState.Drag);
        }
    }

    private void InstAction(Vector3 pos)
    {
        // Nothing is recorded or spawned when the area is hidden or the card cannot be bought.
        // Callers still reset the state to None afterwards.
        if (!area.IsVisible || !CanBuyCard())
        {
            return;
        }

        if (Analytics.Instance.CurrentMissionStats != null)
        {
            Analytics.Instance.CurrentMissionStats.AddUnit(UnitId);
        }

        CooldownManager.UpdateLastCallTime(UnitId);
        HumanSpawner.Instance.SpawnAction(UnitId, pos);
        Events.Instance.RaiseActionHired(UnitId);

        RaiseHired();
    }
    
    private void OnDestroy()
    {
        Events.Instance.TutorialUIActiveChanging -= OnTutorialUIActiveChanging;
    }

    private void SetState(HireState state)
    {
        // With no GameController, the state is not changed at all.
        if (GameController.Instance == null)
        {
            return;
        }

        this.state = state;

        switch (state)
        {
            case HireState.None:
                // None guards against a missing Scroller or area, while Drag and WaitClick assume
                // both exist.
                if (GameController.Instance != null && GameController.Instance.Scroller != null)
                {
                    GameController.Instance.Scroller.IsBlocked = false;
                }
                UpdateOffset(false);
                if (area != null)
                {
                    area.Hide();
                }
                break;

            case HireState.Drag:
                GameController.Instance.Scroller.IsBlocked = true;
                UpdateOffset(true);
                // CanBuyCard is passed as a method rather than a value, so the area can query
                // affordability itself.
                area.Show(UnitId, CanBuyCard);
                break;

            case HireState.WaitClick:
                // WaitClick blocks scrolling but keeps the area hidden until a press off the
                // button switches to Drag.
                GameController.Instance.Scroller.IsBlocked = true;
                UpdateOffset(true);
                area.Hide();
                break;
        }
    }

    private enum HireState
    {
        None,
        Drag,
        WaitClick,
    }
}
