/*
 * Presents the pre-battle window for one mission, building on the tile-entry base menu, and starts
 * the battle when the player confirms. Init must run before Show, because the stars, tile image,
 * reward and caption overrides all read the stored mission. Each Show fills the caption, the
 * stamina cost and an optional buffs viewer, and the base class calls SetStars, SetTileImage and
 * SetReward. The OK button checks stamina, charges it, fades the screen to opaque and only then
 * asks the map to load the battle. SaveState lets the menu manager rebuild the window later for
 * the same mission.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;

public class EnterTheBattleMenu : EnterTheTileMenu
{
    [SerializeField]
    private PrefabInstance missionComplexityText;
    [SerializeField]
    private BuffPanel_buttonsViewer buffsViewerPrefab;
    [SerializeField]
    private RectTransform buffsViewerHolder;
    [SerializeField]
    private Image image;
    [SerializeField]
    private SectionSelector sectionSelector;
    [SerializeField]
    private TextV2 isNotAvailableTextLeft;
    [SerializeField]
    private TextV2 isNotAvailableTextRight;
    [SerializeField]
    private TextV2 starsCount;

    /// <summary>
    /// Set by Init and read by every override; it stays null until Init has been called.
    /// </summary>
    private MissionInfo mission;

    /// <summary>
    /// One-shot request to open the possible-rewards info after the show animation; ShowCompleted
    /// clears it once it has been used.
    /// </summary>
    private bool openInfoOnShowComplete;

    /// <summary>
    /// Created lazily on the first Show that has buffs to display, and kept for later shows.
    /// </summary>
    private BuffPanel_buttonsViewer buffsViewer;

    protected override void SetReward()
    {
        base.SetReward();
        // True while the mission has no wins yet, so the reward shown is the one for a first win.
        bool isFirstCompleted = MissionsStorage.Instance.GetMissionData(mission.Id, true).Wins == 0;
        MissionsStorage.PossibleMissionReward possibleReward = MissionsStorage.Instance.CalcPossibleMissionReward(mission);
        
        RewardPanel.Set(mission.GetReward(isFirstCompleted), false);
        // The possible-items hint appears if at least one possible reward item is non-null or the
        // mission has a non-empty badge string.
        if (possibleReward.Items.Any(r => r != null) || !string.IsNullOrEmpty(mission.Badges))
        {
            RewardPanel.SetPossibleItems();
        }
    }

    public void Init(MissionInfo missionInfo, bool openInfo)
    {
        string spriteLabel;
        // Picks the header icon by priority: boss missions get the skull, then missions with a
        // star requirement get the stars icon, and all others get the zombies icon.
        if (MissionsStorage.Instance.IsBossMission(missionInfo))
        {
            spriteLabel = "skullMenu";
        }
        else
        {
            if (missionInfo.UnlockStars > 0)
            {
                spriteLabel = "starsMenu";
            }                
            else
            {
                spriteLabel = "zombiesMenu";
            }
        }
        this.image.sprite = MapController.Instance.SpriteHolderMissionIcons.GetSprite(spriteLabel);

        mission = missionInfo;
        openInfoOnShowComplete = openInfo;
        missionComplexityText.GetInstance<MissionComplexityText>().InitForMission(missionInfo, MissionComplexityText.Format.EnterTheBattle);
        ActivateLockedByStarsPanel(missionInfo);
    }

    /// <summary>
    /// Section 0 is the locked panel and section 1 is the normal content; only a mission locked by
    /// stars gets section 0.
    /// </summary>
    private void ActivateLockedByStarsPanel(MissionInfo missionInfo)
    {
        if (!MissionsStorage.Instance.IsMissionLockedByStars(missionInfo))
        {
            sectionSelector.ActiveSectionIndex = 1;
            return;
        }

        // The localized sentence comes in two parts placed on either side of the required star
        // count, for example part one, then 12, then part two.
        string[] split = LocalizationManager.Instance.GetSplit("menu.CollectToUnlock");
        isNotAvailableTextLeft.text = split[0];
        isNotAvailableTextRight.text = split[1];
        starsCount.text = missionInfo.UnlockStars.ToString();
        sectionSelector.ActiveSectionIndex = 0;
    }

    /// <summary>
    /// Subscribing in OnEnable and unsubscribing in OnDisable keeps buff refreshes limited to while
    /// the menu is active.
    /// </summary>
    private void OnEnable()
    {
        BuffManager.Instance.BuffStorageChanged += OnBuffStorageChanged;
    }

    private void OnDisable()
    {
        BuffManager.Instance.BuffStorageChanged -= OnBuffStorageChanged;

    }

    private void OnBuffStorageChanged()
    {
        if (buffsViewer!=null)
        {
            buffsViewer.CheckBuffButtons(true);
        }
    }

    protected override void SetStars()
    {
        base.SetStars();

        // A completed mission lights its first starCount stars, since i <= starCount - 1 means i <
        // starCount. With 3 stars and starCount 2, stars 0 and 1 are lit and the background is
        // shown because not every star is earned.
        if (MissionsStorage.Instance.IsMissionCompleted(mission.Id))
        {
            Skull.gameObject.SetActive(false);
            int starCount = MissionsStorage.Instance.GetStarCount(mission.Id);
            StarsBackground.gameObject.SetActive(starCount != Stars.Count);
            for (int i = 0; i < Stars.Count; i++)
            {
                Stars[i].SetActive(i <= starCount - 1);
            }
        }
        else
        {
            Skull.gameObject.SetActive(true);
            StarsBackground.gameObject.SetActive(false);
            for (int i = 0; i < Stars.Count; i++)
            {
                Stars[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Ignores the index passed in and uses the tile of the map cell that holds this mission; the
    /// base method still clamps it to at least 1.
    /// </summary>
    protected override void SetTileImage(int tileIndex, SpriteHolder tilesHolder)
    {
        tileIndex = TilesStorage.Instance.CellCollection.GetCellByMission(mission.Id).TileId;
        base.SetTileImage(tileIndex, tilesHolder);
    }

    public override void Show()
    {

        base.Show();

        TextCaption.text = LocalizationManager.Instance.Get("gui.menu.entrybattle.title");
        TextName.text = LocalizationManager.Instance.Get("mission.id" + mission.Id);

        // The OK button shows the stamina cost, which differs for side battles; OnButtonOKClicked
        // uses the same choice when it charges stamina.
        TextButtonOk.text = mission.IsAdditional ? WebConfigParams.Instance.StaminaSpendSideBattle.ToString() : WebConfigParams.Instance.StaminaSpendBattle.ToString();

        // The viewer is created only once, when the buff feature is available and the player owns
        // any buffs; later shows reuse it.
        if (BuffManager.Instance.IsFeatureAvailable && BuffManager.Instance.TotalBuffCount > 0 && buffsViewer == null)
        {
            buffsViewer = Instantiate(buffsViewerPrefab);
            buffsViewer.transform.SetParent(buffsViewerHolder, false);
            buffsViewer.ShowBalloons = true;
        }

        if (buffsViewer!=null)
        {
            buffsViewer.CheckBuffButtons(true);
        }

    }

    public override void Hide()
    {
        base.Hide();

        if (buffsViewer!=null)
        {
            buffsViewer.BalloonClose();
        }
    }

    public override void ShowCompleted()
    {
        base.ShowCompleted();

        // Opens the info once when Init asked for it; clearing the flag stops later shows of the
        // same instance from opening it again.
        if (RewardPanel != null && openInfoOnShowComplete)
        {
            openInfoOnShowComplete = false;
            RewardPanel.ToggleInfo.isOn = true;
        }
    }

    protected override void OnToggleInfoClicked(Toggle toggle)
    {
        MissionsStorage.PossibleMissionReward possibleReward = MissionsStorage.Instance.CalcPossibleMissionReward(mission);
        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so corners 1
        // and 2 average to the top-centre of the toggle. That point is converted into the popup's
        // local space and moved 4 units down.
        Vector3[] corners = new Vector3[4];
        ((RectTransform)toggle.transform).GetWorldCorners(corners);
        MenuManager.Instance.Present<PutItemMenu>(m =>
        {
            // OnItemListMenuClosed unsubscribes itself and turns the info toggle off when the
            // popup closes.
            m.MenuClosed += OnItemListMenuClosed;
            Vector3 pos = m.transform.InverseTransformPoint((corners[1] + corners[2]) / 2f) + new Vector3(0, -4, 0);
            string caption = LocalizationManager.Instance.Get("gui.menu.putitem.caption.possibleRewards");
            m.Init(possibleReward, mission.Badges, pos, Corners.CornerType.bottom, caption);
        });
    }

    protected override void OnButtonOKClicked()
    {
        // Confirmation does nothing while a rank reward is still waiting to be taken.
        if (RankStorage.Instance.NeedTakeReward)
        {
            return;
        }

        int stamina = mission.IsAdditional ? WebConfigParams.Instance.StaminaSpendSideBattle : WebConfigParams.Instance.StaminaSpendBattle;
        // With too little stamina the battle is not started and the stamina menu opens instead.
        if (StaminaManager.Instance.Stamina < stamina)
        {
            SoundManager.Instance.StartMissionWithoutFuel();
            MenuManager.Instance.Present<StaminaMenu>(null, MenuManager.PresentMenuOptions.None, this);
            return;
        }

        AudioPlayer.Instance.StopMusic();

        SoundManager.Instance.StartMission();

        MapController.Instance.PrepareForBattleLoad();
        // Stamina is deducted right away, before the fade, so the charge is made even while the
        // load is still pending.
        StaminaManager.Instance.Remove(stamina);

        if (buffsViewer!=null)
        {
            buffsViewer.BalloonClose();
            foreach (BuffButton but in buffsViewer.Buttons)
            {
                but.ParticlesObjectActive = false;
            }

            buffsViewer.BarCanvas.DOFade(0, 0.2f);
        }

        // Moving the fade overlay to the parent and making it the last sibling draws it above this
        // menu and its siblings.
        FadeFg.transform.SetParent(transform.parent, true);
        FadeFg.transform.SetAsLastSibling();
        FadeFg.gameObject.SetActive(true);
        // The battle loads only after the 0.5 s fade reaches full opacity.
        FadeFg.DOFade(1, 0.5f).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            MapController.Instance.LoadBattle(mission);
        });
    }

    public override void SaveState(out Action<CommonMenu> initializer, out Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
    {
        // Restoring passes false so that rebuilding the menu never opens the rewards info on its
        // own.
        initializer = m =>
        {
            ((EnterTheBattleMenu)m).Init(mission, false);
        };
        actionAfterPresent = null;
        stopSavingState = false;
    }

}
