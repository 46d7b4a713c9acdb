/*
 * Shows a window with a rendered photo card of a unit, its localized name and description, and an
 * OK button. Init picks the boss or regular layout and marks the unit as visited. OnEnable builds
 * the photo from those choices, moves the content under the zombiepedia camera and shows the
 * camera's render texture in a RawImage. OnDisable undoes each step, so Init has to run before the
 * object is enabled.
 */
using UnityEngine;

public class NewUnitFotoMenu : WindowMenu
{
    [SerializeField]
    private ZP_foto fotoPrefab;

    [SerializeField]
    private ZP_foto fotoBigPrefab;

    [SerializeField]
    private TextV2 titleLabel;

    [SerializeField]
    private TextV2 zombieNameLabel;

    [SerializeField]
    private TextV2 buttonOkLabel;

    [SerializeField]
    private UnityEngine.UI.Button buttonOk;

    [SerializeField]
    private RectTransform pixelContentHolder;

    [SerializeField]
    private RectTransform pixelContentSmall;

    [SerializeField]
    private RectTransform pixelContentBig;

    [SerializeField]
    private UnityEngine.UI.RawImage fotoHolder;

    [SerializeField]
    private RectTransform descriptionHolder;

    [SerializeField]
    private TextV2 description;

    /// <summary>
    /// Created in OnEnable and destroyed in OnDisable, so it exists only while the window is
    /// enabled.
    /// </summary>
    private ZP_foto fotoInstance;

    /// <summary>
    /// This field and the using fields below are set only by Init and read by OnEnable for the
    /// layout.
    /// </summary>
    private ZP_foto usingPrefab;

    private CreatureTemplate.CreatureType unit;

    private RenderTexture fotoTexture;

    private RectTransform usingContent;

    private Color32 usingBottomShadowColor;

    private float usingAngle;

    private Vector2 usingContentOffset;

    private Vector2 usingDescriptionOffset;

    protected override void Awake()
    {
        base.Awake();

        FadeImage.color = Colors.FadeBlack;
        UseIndependentUpdate = true;
        // Registered once in Awake, so repeated Init or enable cycles do not add duplicate click
        // handlers.
        buttonOk.onClick.AddListener(OnButtonOkClicked);
    }

    public void Init(CreatureTemplate.CreatureType unit)
    {
        this.unit = unit;

        titleLabel.text = LocalizationManager.Instance.Get("gui.menu.newUnitFoto.title");
        zombieNameLabel.text = LocalizationManager.Instance.Get("zombiepedia.unit.name." + unit);
        buttonOkLabel.text = LocalizationManager.Instance.Get("gui.btn.ok");
        description.text = LocalizationManager.Instance.Get("zombiepedia.unit.descr." + unit);

        pixelContentSmall.gameObject.SetActive(false);
        pixelContentBig.gameObject.SetActive(false);

        // Bosses get the big prefab and holder, a darker shadow, a 1.7 degree tilt and a wider
        // description offset (100 against 71).
        if (UnitsManager.IsBoss(unit))
        {
            usingPrefab = fotoBigPrefab;
            usingContent = pixelContentBig;
            usingBottomShadowColor = new Color32(31, 21, 10, 255);
            usingAngle = 1.7f;
            usingContentOffset = new Vector2(-107, -77);
            usingDescriptionOffset = new Vector2(100, 5);
        }
        else
        {
            usingPrefab = fotoPrefab;
            usingContent = pixelContentSmall;
            usingBottomShadowColor = new Color32(109, 109, 109, 255);
            usingAngle = -5f;
            usingContentOffset = new Vector2(-113, -40);
            usingDescriptionOffset = new Vector2(71, 5);
        }

        // The unit is marked visited as soon as the window is initialised, before it is shown or
        // closed.
        ZombiepediaManager.Instance.MarkUnitAsVisited(unit);
    }

    public override void Show()
    {
        base.Show();

        SoundManager.Instance.MenuShow();
    }

    private void OnEnable()
    {
        fotoInstance = Instantiate(usingPrefab);
        fotoInstance.transform.SetParent(usingContent, false);
        fotoInstance.transform.Rotate(Vector3.forward, usingAngle);
        fotoInstance.Init(new ZombiepediaInitInfo
        {
            UnitType = unit
        });
        fotoInstance.ShadowRight.gameObject.SetActive(false);
        fotoInstance.ShadowBottom.color = usingBottomShadowColor;
        fotoInstance.Staple.gameObject.SetActive(true);

        // setup camera
        var camera = GameController.Instance.ZombiepediaCamera;
        // A half-height of 128 gives a view 256 units tall, which matches the 256x256 texture at
        // one unit per pixel.
        camera.Camera.orthographicSize = 128f;

        fotoTexture = ZombiepediaScriptable.MakeTexture("FotoTexture", 256, 256);
        usingContent.gameObject.SetActive(true);
        // The content is parented under the camera's holder so the camera can render it, and
        // OnDisable moves it back.
        usingContent.SetParent(camera.ContentHolder.transform, false);

        camera.CallDelayedRender(fotoTexture);
        (usingContent.transform as RectTransform).anchoredPosition = usingContentOffset;

        fotoHolder.texture = fotoTexture;
        // Sizes the RawImage to the texture, which here is 256x256.
        fotoHolder.SetNativeSize();

        descriptionHolder.anchoredPosition = usingDescriptionOffset;
    }

    private void OnDisable()
    {
        fotoHolder.texture = null;

        usingContent.gameObject.SetActive(false);
        // Returning the content to its original holder lets the next OnEnable find it there and
        // reparent it again.
        usingContent.SetParent(pixelContentHolder, false);
        Destroy(fotoInstance.gameObject);

        fotoTexture.DiscardContents();
        fotoTexture = null;

        // Camera cleanup is skipped when no GameController instance exists at disable time.
        if (GameController.Instance != null)
        {
            GameController.Instance.ZombiepediaCamera.Clean();
        }

        Game.Instance.UnloadUnusedAssetsInNextFrame();
    }

    private void OnButtonOkClicked()
    {
        SoundManager.Instance.MenuShow();

        RaiseMenuClosed();
    }
}
