/*
 * Base window for entering a map tile. It wires the close and OK buttons in Awake, and on each
 * Show it resets the stars, sets the tile sprite and refreshes the reward panel, in that order.
 * Subclasses customise it through the virtual SetStars, SetTileImage, SetReward,
 * OnToggleInfoClicked and OnButtonOKClicked hooks and through the protected accessors.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EnterTheTileMenu : WindowMenu
{
    [SerializeField]
    private PrefabInstance rewardPanelInstance;
    [SerializeField]
    private TextV2 textCaption;
    [SerializeField]
    private TextV2 textName;
    [SerializeField]
    private TextV2 textReward;
    [SerializeField]
    private TextV2 buttonOkText;
    [SerializeField]
    private Image imageTile;
    [SerializeField]
    private Image imageTileShadow;
    [SerializeField]
    private Image starsBackground;
    [SerializeField]
    private Image buttonOkResourceImage;
    [SerializeField]
    private RawImage fadeFg;
    [SerializeField]
    private GameObject skull;
    [SerializeField]
    private List<GameObject> stars;
    [SerializeField]
    private Button buttonOK;
    [SerializeField]
    private GreenGlow glow;
    [SerializeField]
    private HintPanel hint;

    /// <summary>
    /// Stays null until the first Show, which is when ResetRewardPanel fetches it.
    /// </summary>
    private RewardPanel rewardPanel;

    protected TextV2 TextCaption { get { return textCaption; } }
    protected TextV2 TextName { get { return textName; } }
    protected TextV2 TextButtonOk { get { return buttonOkText; } }
    protected RewardPanel RewardPanel { get { return rewardPanel; } }
    protected List<GameObject> Stars { get { return stars; } }
    protected Image StarsBackground { get { return starsBackground; } }
    protected GameObject Skull { get { return skull; } }
    protected RawImage FadeFg { get { return fadeFg; } }
    protected Image ButtonOkResourceImage { get { return buttonOkResourceImage; } }

    protected override void Awake()
    {
        base.Awake();

        this.FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        buttonOK.onClick.AddListener(OnButtonOKClicked);
        // Adds a click-sound component to the OK button at runtime.
        buttonOK.gameObject.AddComponent<OnClickSound>();
    }
    /// <summary>
    /// Subclasses should call this base first: the panel is reset, then they fill it.
    /// </summary>
    protected virtual void SetReward()
    {
        RewardPanel.Reset();
    }

    /// <summary>
    /// Fetches the panel instance and subscribes ToggleInfoClicked only once, so repeated shows do
    /// not add duplicate handlers. SetReward runs on every show, after rewardPanel is assigned.
    /// </summary>
    private void ResetRewardPanel()
    {
        if (rewardPanel == null)
        {
            textReward.text = LocalizationManager.Instance.Get("quest.reward");

            rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
            rewardPanel.ToggleInfoClicked += OnToggleInfoClicked;
        }

        SetReward();
    }

    protected virtual void SetTileImage(int tileIndex, SpriteHolder tilesHolder)
    {
        // Indexes below 1 become 1, so the base Show call with 0 loads the sprite "tile1".
        if (tileIndex < 1)
        {
            tileIndex = 1;
        }

        // The same sprite goes to the tile and its shadow, and both are resized to the sprite's
        // native size.
        Sprite sprite = tilesHolder.GetSprite("tile" + tileIndex);
        imageTile.sprite = sprite;
        imageTileShadow.sprite = sprite;
        imageTile.SetNativeSize();
        imageTileShadow.SetNativeSize();
    }

    protected virtual void SetStars()
    {
        for (int i = 0; i < stars.Count; i++)
        {
            stars[i].SetActive(false);
        }
        skull.gameObject.SetActive(false);
        starsBackground.gameObject.SetActive(false);
    }

    public override void Show()
    {
        base.Show();
        glow.gameObject.SetActive(true);
        SetStars();
        // Passes 0 as a placeholder index; overrides may replace it.
        SetTileImage(0, MapController.Instance.MapGenerator.TilesSpriteHolder);
        ResetRewardPanel();
    }

    public override void Hide()
    {
        base.Hide();
        glow.gameObject.SetActive(false);
        hint.HideTip();
    }

    protected virtual void OnToggleInfoClicked(Toggle toggle)
    {

    }

    /// <summary>
    /// Removes itself from the closed menu so a later popup does not call it twice.
    /// </summary>
    protected void OnItemListMenuClosed(CommonMenu menu, CommonMenu.CloseOptions options)
    {
        menu.MenuClosed -= OnItemListMenuClosed;
        RewardPanel.ToggleInfo.isOn = false;
    }

    protected virtual void OnButtonOKClicked()
    {

    }
}
