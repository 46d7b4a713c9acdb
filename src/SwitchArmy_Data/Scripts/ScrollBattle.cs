/*
 * Scrolls a battle view sideways: the content's x drives the camera and three background layers.
 * Init reads the layer transforms and camera from BackgroundManager, sizes the content from the
 * mission width and the camera zoom, and sets the elastic zone. It then starts the content shifted
 * left and tweens it back to zero with input blocked. OnScrollValueChanged uses the transforms and
 * the camera set by Init, so Init must run before the content moves.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ScrollBattle : MonoBehaviour
{
    public const int ContentLeftBorder = -382;
    public const int ContentRightBorderSmallMission = 384;
    private const int ContentRightBorderLargeMission = 720;

    private const int HalfElasticZoneWidthForLargeMission = 120;

    [SerializeField]
    private InverseScrollRect scrollRect;
    [SerializeField]
    private Canvas canvas;

    private Transform sky;
    private Transform farForest;
    private Transform forest;
    private Camera mainCamera;

    private float leftmostCameraXAtRest;
    private float startCameraMoveDist;

    public int HalfElasticZoneSize { get; private set; }

    /// <summary>
    /// Blocking works by turning the scroll rect component off and on.
    /// </summary>
    public bool IsBlocked
    {
        get { return !scrollRect.enabled; }
        set { scrollRect.enabled = !value; }
    }

    /// <summary>
    /// Setting X stops inertia and then updates the camera and layers right away from the new
    /// content position.
    /// </summary>
    public float X
    {
        get { return this.scrollRect.content.anchoredPosition.x; }
        set
        {
            scrollRect.StopMovement();
            Vector2 newPosition = this.scrollRect.content.anchoredPosition;
            newPosition.x = value;
            this.scrollRect.content.anchoredPosition = newPosition;
            OnScrollValueChanged(scrollRect.normalizedPosition);
        }
    }

    /// <summary>
    /// Screen pixels per world unit of the orthographic camera. For example, a screen height of
    /// 1080 and orthographicSize 5 give 108.
    /// </summary>
    private float Zoom
    {
        get { return Screen.height / (2 * this.mainCamera.orthographicSize); }
    }

    private void OnEnable()
    {
        scrollRect.onValueChanged.AddListener(this.OnScrollValueChanged);
    }

    /// <summary>
    /// Removes every listener on the event, not just the one added in OnEnable.
    /// </summary>
    private void OnDisable()
    {
        scrollRect.onValueChanged.RemoveAllListeners();
    }

    /// <summary>
    /// Example for a small mission with pixelWidth 480 and Zoom 1: mapWidth is 384 + 382 = 766,
    /// content width is 480 and the half zone is 143. For a large mission, 1102 - 240 = 862 exceeds
    /// 480, so the content is 862 wide and the half zone stays 120.
    /// </summary>
    public void Init(bool isLargeMission, BackgroundManager backgroundManager, Camera camera)
    {
        this.sky = backgroundManager.Sky;
        this.farForest = backgroundManager.FarForest;
        this.forest = backgroundManager.Forest;
        this.mainCamera = camera;

        startCameraMoveDist = 74f;

        var contentRightBorder = isLargeMission ? ContentRightBorderLargeMission : ContentRightBorderSmallMission;
        canvas.gameObject.GetComponent<CanvasScaler>().scaleFactor = Zoom;

        var mapWidth = contentRightBorder - ContentLeftBorder;
        var visibleAreaWidth = this.mainCamera.pixelWidth / Zoom;

        float newSizeDeltaX;
        if (isLargeMission) {
            newSizeDeltaX = mapWidth - HalfElasticZoneWidthForLargeMission * 2;
            if (newSizeDeltaX < visibleAreaWidth) {
                newSizeDeltaX = visibleAreaWidth;
                HalfElasticZoneSize = (int)((mapWidth - visibleAreaWidth) / 2);
            }
            else {
                HalfElasticZoneSize = HalfElasticZoneWidthForLargeMission;
            }
        }
        else {
            newSizeDeltaX = visibleAreaWidth;
            HalfElasticZoneSize = (int)((mapWidth - visibleAreaWidth) / 2);
        }
        scrollRect.content.SetSizeDeltaX(newSizeDeltaX);
        scrollRect.elasticClampedZoneSize = new Vector2(this.HalfElasticZoneSize, 0);
        
        // Camera x when the content x is 0. In the small-mission example it is -382 + 143 + 240 =
        // 1.
        this.leftmostCameraXAtRest = ContentLeftBorder + HalfElasticZoneSize + (visibleAreaWidth / 2);

        IsBlocked = true;
        // Starts left by the smaller of the half zone and 74, for example -74 when the half zone
        // is 143. X is tweened to 0 over two seconds, and input is unblocked when the tween ends.
        this.X = -Mathf.Min(HalfElasticZoneSize, startCameraMoveDist);

        DOTween.To(() => this.X, (x) => this.X = x, 0, 2f)
            .OnComplete(() => IsBlocked = false);
    }

    public void Stop()
    {
        scrollRect.StopMovement();
    }

    /// <summary>
    /// Ignores the normalised position and uses the content's anchored x directly.
    /// </summary>
    private void OnScrollValueChanged(Vector2 normalizedPosition)
    {
        var contentOffset = this.scrollRect.content.anchoredPosition.x;
        var newPosition = this.mainCamera.transform.localPosition;
        var parallaxScrollValue = contentOffset;
        newPosition.x = this.leftmostCameraXAtRest + parallaxScrollValue;

        // Pixel Perfect Camera
        const int ppu = 8;                                                  // pixels per unit
        const float viewportOffset = 1f / (2 * ppu);
        // Snaps to a 1/8 grid and adds half a step. For example, 1.30 becomes round(10.4) / 8 +
        // 0.0625 = 1.3125.
        newPosition.x = Mathf.Round(newPosition.x * ppu) / ppu + viewportOffset;

        this.mainCamera.transform.localPosition = newPosition;

        // Parallax
        newPosition = this.sky.transform.localPosition;
        // The sky follows the content offset fully, the far forest at 0.875 of it and the forest
        // at 0.75.
        newPosition.x = parallaxScrollValue * 1;
        this.sky.transform.localPosition = newPosition;

        newPosition = this.farForest.transform.localPosition;
        newPosition.x = parallaxScrollValue * 0.875f;
        this.farForest.transform.localPosition = newPosition;

        newPosition = this.forest.transform.localPosition;
        newPosition.x = parallaxScrollValue * 0.75f;
        this.forest.transform.localPosition = newPosition;
    }
}
