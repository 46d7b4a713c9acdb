/*
 * A scroll rect that pans the map camera. The content is sized from the map borders in world units
 * multiplied by the zoom, and each change of the content's position moves the camera to a start
 * position plus that offset divided by the zoom. Init requires the config to be loaded; it sizes
 * the content, centres the start position on the map, sets the elastic zone and places the camera
 * at the last played mission. ReqireScrollZoneUpdate resizes again for new borders and keeps the
 * view in place. Pointer down arms a tap when vertical velocity is low, a drag disarms it, and
 * pointer up raises Tapped with the screen position.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

public class ScrollMap : InverseScrollRect, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Starts with an empty handler, so raising the event with no subscribers is harmless.
    /// </summary>
    public event Action<Vector2> Tapped = delegate { };

    private const int PreferredElasticZoneSize = 300;

    [SerializeField, FormerlySerializedAs("_mainCamera")]
    private Camera mainCamera;

    /// <summary>
    /// Borders from the previous resize, stored as (min, max), and compared against the next ones
    /// to find the direction of growth.
    /// </summary>
    private Vector2 lastScrollHorizontalBorder = Vector2.zero;
    private Vector2 lastScrollVerticalBorder = Vector2.zero;
    private float downmostCameraY;
    private bool willFireTappedOnPointerUp;
    /// <summary>
    /// Camera world position that corresponds to a content anchoredPosition of zero.
    /// </summary>
    private Vector2 cameraStartPosition;

    protected float Zoom
    {
        get { return GetZoom(); }
    }

    protected Camera MainCamera
    {
        get { return this.mainCamera; }
    }

    protected override void Awake()
    {
        base.Awake();
        gameObject.AddComponent<InverseScrollRectWatchDog>();
    }

    /// <summary>
    /// Virtual, so derived maps can supply a scale other than MapController's.
    /// </summary>
    protected virtual float GetZoom()
    {
        return MapController.Instance.ScaleFactor;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        onValueChanged.AddListener(this.OnScrollValueChanged);
    }

    protected override void OnDisable()
    {
        Stop();
        onValueChanged.RemoveAllListeners();
        base.OnDisable();
    }

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Order matters: the content is sized first, then the start position and the elastic zone are
    /// set, and the camera is placed last because that step reads cameraStartPosition. The elastic
    /// zone scales with zoom: Zoom 2 gives 600 on each axis.
    /// </summary>
    public virtual void Init()
    {
        if (ConfigAndDateLoader.Instance.IsConfigLoaded == false)
        {
            throw new InvalidOperationException("ScrollMap: config not loaded");
        }
        
        gameObject.SetActive(true);

        var horizontalMapBorders = TilesStorage.Instance.GetMapHorizontalBorders();
        var verticalMapBorders = TilesStorage.Instance.GetMapVerticalBorders();
        IncreaseScrollZone(horizontalMapBorders, verticalMapBorders, false);

        var mapCenter = GetMapCenter(horizontalMapBorders, verticalMapBorders);
        this.cameraStartPosition = mapCenter;
        this.elasticClampedZoneSize = Vector2.one * PreferredElasticZoneSize * this.Zoom;

        ReplaceCameraToLastPlayedMission();
    }

    public void ReqireScrollZoneUpdate()
    {
        var horizontalMapBorders = TilesStorage.Instance.GetMapHorizontalBorders();
        var verticalMapBorders = TilesStorage.Instance.GetMapVerticalBorders();
        IncreaseScrollZone(horizontalMapBorders, verticalMapBorders, true);
    }

    /// <summary>
    /// Example: borders (0,100) and (0,50) at Zoom 2 on a 1920×1080 screen give a 200×100 map and
    /// content of 200+160+960 = 1320 by 100+80+540 = 720. resizeShift is half the change in size.
    /// </summary>
    private void IncreaseScrollZone(Vector2 horizontalMapBorders, Vector2 verticalMapBorders, bool savePosition)
    {
        const int mapPadding = 160;
        const int bottomUiHeigth = 80;
        var mapSize = GetMapSize(horizontalMapBorders, verticalMapBorders);
        var newSize = new Vector2(mapSize.x + mapPadding + Screen.width / 2, mapSize.y + bottomUiHeigth + Screen.height / 2);
        var resizeShift = (newSize - this.content.sizeDelta) / 2;
        this.content.sizeDelta = newSize;

        // The content moves by the shift while the start position moves back by shift/Zoom. Since
        // the camera sits at start + anchoredPosition/Zoom, the visible spot is unchanged apart
        // from snapping.
        if (savePosition == true)
        {
            var directionHorizontal = GetResizeDirection(this.lastScrollHorizontalBorder, horizontalMapBorders);
            var directionVertical = GetResizeDirection(this.lastScrollVerticalBorder, verticalMapBorders);
            var xShift = directionHorizontal * resizeShift.x;
            var yShift = directionVertical * resizeShift.y;

            this.content.anchoredPosition += new Vector2(xShift, yShift);
            this.cameraStartPosition -= new Vector2(xShift, yShift) / Zoom;
        }

        this.lastScrollHorizontalBorder = horizontalMapBorders;
        this.lastScrollVerticalBorder = verticalMapBorders;
    }

    /// <summary>
    /// Returns 1 when only the min border decreased, -1 when only the max border increased, and 0
    /// otherwise, including when both changed. For example, (0,100) to (-20,100) gives 1.
    /// </summary>
    private int GetResizeDirection(Vector2 previous, Vector2 current)
    {
        if (previous.x > current.x && previous.y == current.y)
        {
            return 1;
        }
        if (previous.x == current.x && previous.y < current.y)
        {
            return -1;
        }
        return 0;
    }

    private Vector2 GetMapSize(Vector2 horizontalMapBorders, Vector2 verticalMapBorders)
    {
        var width = horizontalMapBorders.y - horizontalMapBorders.x;
        var height = verticalMapBorders.y - verticalMapBorders.x;
        return new Vector2(width, height) * Zoom;
    }

    private Vector2 GetMapCenter(Vector2 horizontalMapBorders, Vector2 verticalMapBorders)
    {
        return new Vector2((horizontalMapBorders.y + horizontalMapBorders.x) / 2,
            (verticalMapBorders.y + verticalMapBorders.x) / 2);
    }

    /// <summary>
    /// Falls back to the starting tile when no cell holds the mission. Tracing the offset: the
    /// camera ends at the cell's x, and at its y plus 40 before snapping.
    /// </summary>
    private void ReplaceCameraToLastPlayedMission()
    {
        const int devOffset = -40;
        int lastPlayedId = MissionsStorage.Instance.LastPlayedMissionId;
        Cell cell = TilesStorage.Instance.CellCollection.GetCellByMission(lastPlayedId);
        Vector2 cellCoords = cell == null ? TilesStorage.Instance.CellCollection.StartingTile : cell.Coord;
        Vector2 cellRealCoords = TileUtils.Map2RealCoords(cellCoords);
        Vector2 mainCamPosShift = this.cameraStartPosition - cellRealCoords;
        mainCamPosShift.y += devOffset;

        this.content.anchoredPosition = Vector2.zero;
        this.content.anchoredPosition -= mainCamPosShift * Zoom;
        // Called directly so the camera jumps at once to match the new content position.
        OnScrollValueChanged(this.normalizedPosition);
    }

    public void Stop()
    {
        StopMovement();
    }

    /// <summary>
    /// Converts the content offset to world units, snaps each axis to a 1/8 grid plus half a step,
    /// and keeps the camera's z.
    /// </summary>
    protected virtual void OnScrollValueChanged(Vector2 normalizedPosition)
    {
        var contentOffset = content.anchoredPosition / Zoom; // need a copy
        const int ppu = 8; // pixels per unit
        float viewportOffset = 1f / (2 * ppu);
        contentOffset.x = Mathf.Round(contentOffset.x * ppu) / ppu + viewportOffset;
        contentOffset.y = Mathf.Round(contentOffset.y * ppu) / ppu + viewportOffset;
        this.mainCamera.transform.localPosition = new Vector3(this.cameraStartPosition.x + contentOffset.x,
            cameraStartPosition.y + contentOffset.y, this.mainCamera.transform.localPosition.z);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Only vertical velocity is checked: a tap is armed when the inherited velocity's y is
        // below 150 times the zoom.
        if (Math.Abs(velocity.y) < 150 * Zoom)
        {
            willFireTappedOnPointerUp = true;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (willFireTappedOnPointerUp)
        {
            willFireTappedOnPointerUp = false;
            Tapped(eventData.position);
        }
    }

    /// <summary>
    /// Any drag cancels a pending tap before normal scrolling happens.
    /// </summary>
    public override void OnDrag(PointerEventData eventData)
    {
        willFireTappedOnPointerUp = false;
        base.OnDrag(eventData);
    }
}
