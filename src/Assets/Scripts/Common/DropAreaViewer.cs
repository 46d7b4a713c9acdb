/*
 * Shows a crosshair icon that follows the pointer over the battle road while an item card is being
 * placed. Show records the item type and a purchase check, activates the object and places the
 * icon. Each frame, Update calls CalcNewPos, which converts the pointer to a battle point and
 * colours the icon: green inside the drop zone, red outside it, and grey when the card can't be
 * bought. Hide fades the icon and then deactivates the object; the isHiding flag stops tracking
 * while the fade runs. GetFinalPosition returns the last battle point computed.
 */
using Constants;
using DG.Tweening;
using UnityEngine;

public class DropAreaViewer : MonoBehaviour
{
    [SerializeField]
    private Camera mainCamera;
    [SerializeField]
    private SpriteRenderer icon;
    [SerializeField]
    private SpriteHolder crosshairs;
    [SerializeField]
    private Transform spriteContainer;

    private const string BarrelPrefix = "barrel_";
    private const string GeneratorPrefix = "generator_";
    private const string GrenadePrefix = "grenade_";
    private const string AreaPrefix = "target_area";
    private static readonly Color VisibleIconColor = new Color(0, 1, 0);
    private static readonly Color HiddenIconColor = new Color(1, 0, 0.12f);

    private static readonly Color NotAvailableIconColor = new Color(0.63f, 0.63f, 0.63f);

    private float distanceToFinger = 75;
    private float fingerHandiCapTop = 150;
    private float fingerHandiCapBottom = 20;
    private float fingerHandiCapSide = 150;
    private float minZ = GameController.RoadMinZ;
    private float maxZ = GameController.RoadMaxZ;

    private float itemMinDistX = -187;
    private float itemMaxDistX = 238;

    private System.Func<bool> canBuyCardFunction;

    private Vector3 battlePoint;
    private Vector3 cursorPoint;

    private bool isHiding = false;
    private float halfTargetArea;

    public bool IsVisible
    {
        get
        {
            return visible;
        }
        private set
        {
            visible = value;
            UpdateIconColor();
        }
    }

    private string iconName;
    private bool visible;
    private bool wasShowing = false;
    private bool itemAvailable;

    /// <summary>
    /// The sprite is reloaded on every call because SetType may have changed iconName since the
    /// last refresh. When the item is unavailable, grey overrides the inside/outside colour.
    /// </summary>
    private void UpdateIconColor()
    {
        icon.sprite = crosshairs.GetSprite(iconName);
        if (!itemAvailable)
        {
            icon.color = NotAvailableIconColor;
        }
        else
        {
            icon.color = visible ? VisibleIconColor : HiddenIconColor;
        }
    }

    private void Awake()
    {
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            //windows-specefic setting to point exactly where mouse cursor is;
            distanceToFinger = 0f;
        }
        // Gives iconName and halfTargetArea valid values before any colour refresh can run.
        SetType(CreatureTemplate.CreatureType.item_bomb);
        BattleDebugEffects.Instance.ShowForDropArea(transform.position, spriteContainer, false, 80, Color.gray);
    }

    /// <summary>
    /// Runs each time Show activates the object, so the scroller stops while an item is being
    /// aimed.
    /// </summary>
    private void OnEnable()
    {
        GameController.Instance.Scroller.Stop();
    }

    public void Show(CreatureTemplate.CreatureType name, System.Func<bool> canBuyCardFunction)
    {
        this.canBuyCardFunction = canBuyCardFunction;
        // Cancels a Hide fade that is still running, so its completion callback can't deactivate
        // the viewer that was just shown again.
        DOTween.Kill(icon);
        gameObject.SetActive(true);
        SetType(name);
        
        // Resets the first-entry test, so the stricter threshold in CalcNewPos applies again.
        wasShowing = false;
        isHiding = false;
        // CalcNewPos calls canBuyCardFunction, so it needs the callback stored above.
        CalcNewPos();
    }

    private void SetType(CreatureTemplate.CreatureType name)
    {
        var halfWidth = 0f;
        if (name == CreatureTemplate.CreatureType.item_barrel ||
            name == CreatureTemplate.CreatureType.item_red_barrel ||
            name == CreatureTemplate.CreatureType.item_nitrogen)
        {
            iconName = BarrelPrefix + AreaPrefix;
            // A negative value shifts the icon below the pointer; the same value also feeds the
            // zone margins.
            halfTargetArea = -15;
        }
        else if (name == CreatureTemplate.CreatureType.item_generator)
        {
            iconName = GeneratorPrefix + AreaPrefix;
            halfTargetArea = -7;
            halfWidth = 2;
        }
        else if (name == CreatureTemplate.CreatureType.item_bomb ||
            name == CreatureTemplate.CreatureType.item_medkit ||
            name == CreatureTemplate.CreatureType.item_molotov)
        {
            iconName = GrenadePrefix + AreaPrefix;
            halfTargetArea = -20;
        }
        else
        {
            // Any other creature type has no drop icon.
            throw new System.InvalidOperationException();
        }
        
        icon.transform.localPosition = new Vector3(halfWidth, halfTargetArea, 0);
        icon.transform.parent.gameObject.SetActive(true);
        // Restores full alpha after a previous fade; the next colour refresh replaces the white.
        icon.color = new Color(1, 1, 1, 1);
    }

    public Vector3 GetFinalPosition()
    {
        return battlePoint;
    }

    public void Hide()
    {
        if (IsVisible)
        {
            isHiding = true;
            // Sets the field rather than the property so UpdateIconColor doesn't recolour the icon
            // during the fade.
            visible = false;

            DOTween.ToAlpha(() => icon.color, x => icon.color = x, 0f, 0.2f).SetTarget(icon).SetUpdate(UpdateType.Fixed).OnComplete(
                delegate
                {
                    isHiding = false;
                    gameObject.SetActive(false);
                });
        }
        else
        {
            isHiding = false;
            if (gameObject != null)
            {
                gameObject.SetActive(false);
            }
        }
    }

    private void Update()
    {
        CalcNewPos();
    }

    private void CalcNewPos()
    {
        // While fading out, position and colour stay frozen.
        if (isHiding)
        {
            return;
        }

        var newItemAvailable = canBuyCardFunction();
        if (newItemAvailable != itemAvailable)
        {
            itemAvailable = newItemAvailable;
            UpdateIconColor();
        }

        ScreenUtils.ScreenToBattlePoint(
            mainCamera,
            Input.mousePosition,
            distanceToFinger,
            out battlePoint,
            out cursorPoint,
            itemMinDistX,
            itemMaxDistX);

        // Example: barrel (halfTargetArea -15) with distanceToFinger 75 gives 150 + |-15 - 75| =
        // 240, so x may range from -427 to 478.
        var reserveDistanceSide = GetReserveDistance(fingerHandiCapSide);
        if (!wasShowing)
        {
            // On first entry, a barrel needs z ≥ minZ - 20 + 15 = minZ - 5. Once shown, the bottom
            // margin widens to 20 + 90 = 110. This gap stops the icon flickering at the edge. The
            // top edge is only checked after first entry.
            if (cursorPoint.z >= minZ - fingerHandiCapBottom - halfTargetArea 
                && cursorPoint.x >= itemMinDistX - reserveDistanceSide
                && cursorPoint.x <= itemMaxDistX + reserveDistanceSide)
            {
                wasShowing = true;
                IsVisible = true;
            }
            else
            {
                IsVisible = false;
            }
        }
        else
        {            
            var reserveDistanceBottom = GetReserveDistance(fingerHandiCapBottom);
            var reserveDistanceTop = GetReserveDistance(fingerHandiCapTop);
            IsVisible = minZ - reserveDistanceBottom <= cursorPoint.z
                && cursorPoint.z <= maxZ + reserveDistanceTop 
                && cursorPoint.x >= itemMinDistX - reserveDistanceSide
                && cursorPoint.x <= itemMaxDistX + reserveDistanceSide;
        }

        transform.position = battlePoint;
        
        // Outside an active battle the icon hides. Once isHiding is set, later frames return
        // early.
        if (GameController.Instance.BattleState != GameController.BattleStateEnum.InProgress)
        {
            Hide();
        }
    }

    /// <summary>
    /// Adds the handicap to the distance between the icon offset and the finger offset.
    /// </summary>
    private float GetReserveDistance(float handicap)
    {
        return handicap + Mathf.Abs(halfTargetArea - distanceToFinger);
    }
}
