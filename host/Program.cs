// The start: does Unity's part for the game's scripts. Registers the scenes, loads "Starter", runs frames at 60 a
// second, and passes the player's input on; commands come as lines on standard input or from a file (the argument).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class HostProgram
{
    private const int DragFrames = 6;
    private static Assembly game;

    // A scene: its root objects, one a controller (type name) each, and the EventSystem of a scene with UI;
    // the engine fills their serialized fields.
    private static readonly string[][] Scenes =
    {
        new[] { "Starter", "StarterSceneController" },
        new[] { "Splash", "SplashSceneController" },
        new[] { "Empty" },
        new[] { "Map", "EventSystem", "Game", "MenuManager", "MapController", "MapLoader", "WarningMessageManager", "HelpShiftHandler", "DpiManager" },
        new[] { "Battle", "EventSystem", "Game", "MenuManager", "GameController", "ExtraCarsManager", "WarningMessageManager", "DpiManager" },
        new[] { "AdBreak", "EventSystem", "AdBreakSceneController" },
    };

    public static int Main(string[] args)
    {
        game = Assembly.Load("Assembly-CSharp");
        foreach (string[] scene in Scenes) Register(scene);
        // Designer data the code can't do without: the sound manager prefab's mixer asset has the group "Battle" under "Master".
        Engine.Author(game.GetType("SoundManager"), "mainAudioMixer", () => Engine.AudioMixer("MainMixer", "Battle"));
        // A sound list's object carries the audio sources it plays through.
        Engine.AuthorCompanions(game.GetType("SoundList"), typeof(AudioSource));
        // The map's loading effect is an image (its mask) that it scales and fades.
        Engine.AuthorCompanions(game.GetType("LoadingMapEffect"), typeof(Image));
        // The battle's explosions are prefabs that the units instantiate; the heal explosion's prefab carries its trigger capsule.
        Engine.AuthorPrefabs(game.GetType("Explosions"), "barrelExplosion", "damageExplosion", "healExplosion");
        Engine.AuthorCompanions(game.GetType("HealExplosion"), typeof(CapsuleCollider));
        // The units' damage explosion (boomer, demon, megavolt's lightning, the fat zombie's bursts) carries its trigger sphere.
        Engine.AuthorCompanions(game.GetType("DamageExplosion"), typeof(SphereCollider));
        // A shot (a bullet the shooters instantiate) flies as a trigger sphere.
        Engine.AuthorCompanions(game.GetType("Bullet"), typeof(SphereCollider));
        // A battle unit's body, the capsule that bullets and blasts hit, is on the unit's own object (on its team's layer).
        Engine.AuthorCompanions(game.GetType("BattleUnit"), typeof(CapsuleCollider));
        Engine.AuthorOwn(game.GetType("BattleUnit"), "capsuleCollider");
        // The battle's fade is a raw image over the screen; a canvas made in the editor comes with its scaler.
        Engine.AuthorCompanions(game.GetType("BattleFadeController"), typeof(RawImage));
        Engine.AuthorCompanions(typeof(Canvas), typeof(CanvasScaler));
        // The bus prefab: its body's collider, behaviour and the spawner of its fighters; the driver stays in the bus until a tutorial step shows him.
        Engine.AuthorCompanions(game.GetType("BattleBus"), typeof(BoxCollider), game.GetType("BusBehaviour"), game.GetType("HumanSpawner"));
        Engine.SavedInactive(game.GetType("BattleBus"), "driverMoveFromBus");
        // The project's physics layers: a team's attackers (its bullets, layers 11 left, 12 right) touch only the other team's
        // and the neutral victims (units: 8 left, 9 right, 10 neutral); friendly fire's attackers (13) every victim.
        for (int layer = 0; layer < 32; layer++)
        {
            Physics.IgnoreLayerCollision(11, layer, layer != 9 && layer != 10);
            Physics.IgnoreLayerCollision(12, layer, layer != 8 && layer != 10);
            Physics.IgnoreLayerCollision(13, layer, layer < 8 || layer > 10);
        }
        // The battle's bases stand at the ends of the road: the bus's front at the spawners' left limit (x -189), the barricade
        // as PvP's second bus (x 349), mirrored.
        Engine.AuthorPosition(game.GetType("GameController"), "busPrefab", new Vector3(-349, 0, 0));
        Engine.AuthorPosition(game.GetType("GameController"), "barricadeBehaviourPrefab", new Vector3(349, 0, 0));
        // The bandits' truck prefab (bundle battleunits/bandittruck): its body carries the truck's behaviour (the base of the
        // bandits' team); its door is an animated sprite whose clip's event the door's handler passes on.
        Engine.AuthorCompanions(game.GetType("BanditTruckController"), game.GetType("BanditTruckBehaviour"));
        Component truckDoor = null;
        Engine.Author(game.GetType("BanditTruckController"), "doorAnimator", () =>
        {
            GameObject door = new GameObject("door", typeof(Animator), typeof(SpriteRenderer), game.GetType("AnimationEventHandler"));
            truckDoor = door.GetComponent(game.GetType("AnimationEventHandler"));
            return door.GetComponent<Animator>();
        });
        Engine.Author(game.GetType("BanditTruckController"), "doorAnimationHandler", () => truckDoor);
        // Its front bumper: the trigger box (switched on while the truck rams) that hurts whom it touches.
        Engine.Author(game.GetType("BanditTruckController"), "attackCollider", () =>
        {
            BoxCollider bumper = new GameObject("bumper", typeof(BoxCollider), game.GetType("BanditTruckBumper")).GetComponent<BoxCollider>();
            bumper.center = new Vector3(-123, 0, 0);
            bumper.size = new Vector3(30, 400, 200);
            return bumper;
        });
        // Its spawner carries the skeleton spawner that raises a mission's dead from under the road (spawnUnderTheRoad).
        Engine.AuthorCompanions(game.GetType("BanditSpawner"), game.GetType("SkeletonSpawner"));
        // The bus's explosion on death: four animated explosions, hidden until the bus dies.
        Engine.Author(game.GetType("BusBehaviour"), "explosionOnDeath", () =>
        {
            GameObject explosion = new GameObject("explosionOnDeath");
            explosion.SetActive(false);
            for (int i = 1; i <= 4; i++) new GameObject("explosion" + i, game.GetType("AnimationEventHandler")).transform.SetParent(explosion.transform, false);
            return explosion;
        });
        // A unit's health bar is a prefab instance of the battle's health bar prefab.
        Engine.Author(game.GetType("CommonBaseBehaviour"), "healthBar", () =>
        {
            Component bar = new GameObject("healthBar", typeof(RectTransform)).AddComponent(game.GetType("PrefabInstance"));
            Engine.Place(bar, "prefab", Engine.Prefab("FxHealthBar", game.GetType("FxHealthBar")));
            return bar;
        });
        // The menus' flying rewards are a prefab instance of the flying money prefab.
        Engine.Author(game.GetType("MenuManager"), "prefabInstanceFlyingMoney", () =>
        {
            Component flying = new GameObject("prefabInstanceFlyingMoney", typeof(RectTransform)).AddComponent(game.GetType("PrefabInstance"));
            Engine.Place(flying, "prefab", Engine.Prefab("FlyingMoney", game.GetType("FlyingMoney")));
            return flying;
        });
        // The update menu's and the victory menus' reward panels are prefab instances of the reward panel prefab, a laid-out
        // row whose counters each sit in a laid-out group that it shows and fades.
        Engine.Author(game.GetType("NewUpdateMenu"), "rewardPanelInstance", () => PrefabInstance("rewardPanelInstance", RewardPanelPrefab()));
        Engine.Author(game.GetType("VictoryMenu"), "rewardPanelInstance", () => PrefabInstance("rewardPanelInstance", RewardPanelPrefab()));
        Engine.Author(game.GetType("EnterTheTileMenu"), "rewardPanelInstance", () => PrefabInstance("rewardPanelInstance", RewardPanelPrefab()));
        Engine.Author(game.GetType("RankGainedMenu"), "rewardPanelInstance", () => PrefabInstance("rewardPanelInstance", RewardPanelPrefab()));
        Engine.Author(game.GetType("VictoryVideoRewardPanel"), "rewardPanelInstanceFirstThreeStars",
            () => PrefabInstance("rewardPanelInstanceFirstThreeStars", RewardPanelPrefab()));
        Engine.Author(game.GetType("VictoryVideoRewardPanel"), "rewardPanelInstanceFirstVictory",
            () => PrefabInstance("rewardPanelInstanceFirstVictory", RewardPanelPrefab()));
        // The weekly event's menus hold their reward panel itself, one made from the reward panel prefab in the editor.
        Engine.Author(game.GetType("LeaderBoardMenu"), "rewardPanel", () => RewardPanel());
        Engine.Author(game.GetType("WeeklyEventRewardMenu"), "rewardPanel", () => RewardPanel());
        // Its paid start's cost nameplate is a text that shows the cost.
        Engine.Author(game.GetType("LeaderBoardMenu"), "badgesCost",
            () => new GameObject("badgesCost", typeof(RectTransform), game.GetType("TextV2"), game.GetType("CostNameplate")).GetComponent(game.GetType("CostNameplate")));
        // The rage bar's count (its bar's resourceCount) is its own text beside the rage button's cost (rageNeedCountText).
        Engine.Author(game.GetType("RageBar"), "resourceCount", () => new GameObject("resourceCount", typeof(RectTransform), game.GetType("TextV2")).GetComponent(game.GetType("TextV2")));
        // A unit button is a button (the battle deck's units turn it off: they only show the unit).
        Engine.AuthorCompanions(game.GetType("UnitButton"), typeof(Button));
        // The rank gained menu's OK button moves between two places (a position changer on it; its places are the map bundle's data).
        Engine.Author(game.GetType("RankGainedMenu"), "buttonOk",
            () => new GameObject("buttonOk", typeof(RectTransform), typeof(Button), game.GetType("PositionChanger")).GetComponent<Button>());
        // A location card of the set select menu: its claim button (a green button) and its reward panel are prefab instances.
        Engine.Author(game.GetType("SetSelectCard"), "claimButton", () => PrefabInstance("claimButton", Engine.Prefab("GreenButton", game.GetType("GreenButton"))));
        Engine.Author(game.GetType("SetSelectCard"), "rewardPanel", () => PrefabInstance("rewardPanel", RewardPanelPrefab()));
        // The links menus (fuel, currencies) show their content, a prefab with the caption, the guy and the panels, through a prefab instance.
        Engine.Author(game.GetType("LinksMenu"), "linksMenuContentInstance",
            () => PrefabInstance("linksMenuContentInstance", Engine.Prefab("LinksMenuContent", game.GetType("LinksMenuContent"))));
        // The mission menus' mission complexity text and the victory's video bonus button are prefab instances too.
        foreach (string menu in new[] { "EnterTheBattleMenu", "VictoryMenu", "DefeatMenu", "PauseMenu" })
            Engine.Author(game.GetType(menu), "missionComplexityText",
                () => PrefabInstance("missionComplexityText", Engine.Prefab("MissionComplexityText", game.GetType("TextV2"), game.GetType("OutlineV2"), game.GetType("MissionComplexityText"))));
        // The defeat and pause menus' retry buttons (for fuel, for a video) are prefab instances.
        foreach (string menu in new[] { "DefeatMenu", "PauseMenu" })
        {
            Engine.Author(game.GetType(menu), "retryStaminaButtonHolder",
                () => PrefabInstance("retryStaminaButtonHolder", Engine.Prefab("RetryStaminaButton", game.GetType("RetryStaminaButton"))));
            Engine.Author(game.GetType(menu), "retryVideoButtonHolder",
                () => PrefabInstance("retryVideoButtonHolder", Engine.Prefab("RetryVideoButton", game.GetType("RetryVideoButton"))));
        }
        Engine.Author(game.GetType("VictoryVideoRewardPanel"), "buttonWatchVideoInstance",
            () => PrefabInstance("buttonWatchVideoInstance", Engine.Prefab("WatchVideoButton", typeof(Button), game.GetType("WatchVideoButton"))));
        // The quest menu's giver takes one of its designed places (PositionChanger: radio or cinema, improved cinema, fuel, alternative fuel).
        // The map's quest panels: a prefab instance of the panels prefab, a left panel (video quests, rate game, ...) and a right
        // one (time boxes, offers), each scrolling its quest buttons in a laid-out column.
        Engine.Author(game.GetType("MapLoader"), "questPanelsInstance", () => PrefabInstance("questPanelsInstance", QuestPanelsPrefab()));
        // A quest button's and the quest menu's heads (the giver) take one of their designed places (PositionChanger).
        Engine.Author(game.GetType("QuestButton"), "imageHead", () => PositionedImage("imageHead", 3));
        Engine.Author(game.GetType("QuestUnitMenu"), "giver", () => PositionedImage("giver", 4));
        // A quest button's balloon is a group (hidden until a quest is done) holding its text.
        Engine.Author(game.GetType("BaseQuestButton"), "groupBalloon", () =>
        {
            GameObject group = new GameObject("groupBalloon", typeof(RectTransform), typeof(CanvasGroup));
            new GameObject("textBalloon", typeof(RectTransform), game.GetType("TextV2")).transform.SetParent(group.transform, false);
            return group.GetComponent<CanvasGroup>();
        });
        // The quest menu's reward panel and its watch video button are prefab instances.
        Engine.Author(game.GetType("QuestUnitMenu"), "rewardPanelInstance", () => PrefabInstance("rewardPanelInstance", RewardPanelPrefab()));
        // Its selector shows one section of buttons at a time: OK (claim, with its caption), watch video, support (with its caption).
        Transform[] questSections = null;
        Engine.Author(game.GetType("QuestUnitMenu"), "sectionSelectorButtons", () =>
        {
            GameObject selector = new GameObject("sectionSelectorButtons", typeof(RectTransform), game.GetType("SectionSelector"));
            questSections = new[] { "sectionOk", "sectionWatchVideo", "sectionSupport" }
                .Select(n => new GameObject(n, typeof(RectTransform)).transform).ToArray();
            foreach (Transform section in questSections) section.SetParent(selector.transform, false);
            return selector.GetComponent(game.GetType("SectionSelector"));
        });
        foreach (string[] button in new[] { new[] { "buttonOk", "textOk" }, new[] { "buttonSupport", "textSupport" } })
        {
            Button made = null;
            Engine.Author(game.GetType("QuestUnitMenu"), button[0], () =>
            {
                made = new GameObject(button[0], typeof(RectTransform), typeof(Button)).GetComponent<Button>();
                made.transform.SetParent(questSections[button[0] == "buttonOk" ? 0 : 2], false);
                return made;
            });
            Engine.Author(game.GetType("QuestUnitMenu"), button[1], () =>
            {
                Component text = new GameObject(button[1], typeof(RectTransform)).AddComponent(game.GetType("TextV2"));
                text.transform.SetParent(made.transform, false);
                return text;
            });
        }
        Engine.Author(game.GetType("QuestUnitMenu"), "buttonWatchVideoInstance", () =>
        {
            Component instance = PrefabInstance("buttonWatchVideoInstance", Engine.Prefab("WatchVideoButton", typeof(Button), game.GetType("WatchVideoButton")));
            instance.transform.SetParent(questSections[1], false);
            return instance;
        });
        // The battle's animators play sprite animations: an animator's object carries the sprite renderer it animates and
        // the handler that its clips' events call.
        Engine.AuthorCompanions(typeof(Animator), typeof(SpriteRenderer), game.GetType("AnimationEventHandler"));
        // A battle balloon fades in and out as a whole: its object carries a canvas group.
        Engine.AuthorCompanions(game.GetType("FxBalloon"), typeof(CanvasGroup));
        // So does a damage number, which rises and fades out, then is gone.
        Engine.AuthorCompanions(game.GetType("FxDamageText"), typeof(CanvasGroup));
        // A map tile's cost icon fades out as a whole when the tile is opened: its prefab carries a canvas group.
        Engine.AuthorCompanions(game.GetType("CellCostIcon"), typeof(CanvasGroup));
        // The HUD's rank bar carries the experience bar: the rank with the experience gained towards the next one.
        Engine.AuthorCompanions(game.GetType("PlayerRank"), game.GetType("ExperienceBar"));
        // The units panel: its hire button prefabs are a unit's and an action's; the drop area shows while an item is dragged.
        Engine.AuthorType(game.GetType("UnitsPanel"), "unitHireBtnPref", game.GetType("UnitHireButton"));
        Engine.AuthorType(game.GetType("UnitsPanel"), "actionHireBtnPref", game.GetType("ActionHireButton"));
        Engine.SavedInactive(game.GetType("UnitsPanel"), "dropAreaViewer");
        // The barrel drop leaves a barrel.
        Engine.AuthorType(game.GetType("BarrelDrop"), "barrelInstance", game.GetType("BarrelBehaviour"));
        Engine.AuthorPrefabs(game.GetType("BarrelDrop"), "barrelInstance");
        Engine.AuthorCompanions(game.GetType("UnitsPanel"), typeof(HorizontalLayoutGroup));
        // The generator drop leaves a generator; the medkit's heal explosion waits hidden until the medkit lands.
        Engine.AuthorPrefabs(game.GetType("GeneratorSpawner"), "generatorInstance");
        // The battle loot's earned item (its icon and "+ N" that rise when it is picked up) is a prefab that the pickup instantiates.
        Engine.AuthorPrefabs(game.GetType("FxLootItem"), "earnedItemIcon");
        Engine.SavedInactive(game.GetType("MedkitBehaviour"), "explosion");
        // A barrel's drop blast: a trigger box over the drop area (the artists' size is not known here: 30 wide, 30 deep) that
        // lasts a tenth of a second.
        Engine.Author(game.GetType("Explosions"), "barrelExplosion", () =>
        {
            GameObject blast = Engine.Prefab("barrelExplosion", game.GetType("BarrelExplosion"), typeof(BoxCollider));
            blast.GetComponent<BoxCollider>().size = new Vector3(30, 60, 30);
            Designed(blast.GetComponent(game.GetType("BarrelExplosion")), "explosionTime", 0.1f);
            return blast.GetComponent(game.GetType("BarrelExplosion"));
        });
        // A loot dropped in battle (the generator's courage): its button's click picks it up (the prefab's click event calls Collect).
        ClickCall.Calls[game.GetType("FxLoot")] = new[] { "button", "Collect" };
        Engine.AuthorCompanions(game.GetType("FxLoot"), typeof(ClickCall));
        // The driver menu: the driver and his balloon wait hidden until a tutorial step shows them.
        // The driver is a character that a tap anywhere sends away.
        Engine.AuthorType(game.GetType("DriverMenu"), "driver", game.GetType("CharacterAppear"));
        Engine.SavedInactive(game.GetType("DriverMenu"), "driver", "balloon");
        // The unit card: its content (the one shown, and the copies its swipe brings in) is a unit's upgrade content.
        Engine.AuthorType(game.GetType("CardMenu"), "currentContent", game.GetType("UnitUpgradeContent"));
        // The unit card's hire cost in battle is a prefab instance of the cost prefab.
        Engine.Author(game.GetType("UnitUpgradeContent"), "prefabInstanceCostMana",
            () => PrefabInstance("prefabInstanceCostMana", Engine.Prefab("CostMana", game.GetType("CostMana"))));
        // A cost nameplate is the text that shows the cost (its own, not a text another field names).
        foreach (string[] nameplate in new[] { new[] { "UnitUpgradeContent", "upgradeCost" }, new[] { "UnitUpgradeContent", "hireButton" },
            new[] { "BusUpgradeMenu", "buttonUpgradeCost" } })
            Engine.Author(game.GetType(nameplate[0]), nameplate[1],
                () => new GameObject(nameplate[1], typeof(RectTransform), game.GetType("TextV2"), game.GetType("CostNameplate")).GetComponent(game.GetType("CostNameplate")));
        // The upgrade button of an upgradeable card greys out through its material replacer when the upgrade can't be done.
        Engine.Author(game.GetType("UnitUpgradeContent"), "buttonUpgrade", () =>
            new GameObject("buttonUpgrade", typeof(RectTransform), typeof(Button), game.GetType("MaterialGroupReplacer")).GetComponent<Button>());
        // The put item menu's list scrolls in a viewport whose layout element it sizes to the items.
        Engine.Author(game.GetType("PutItemMenu"), "scroller", () =>
        {
            ScrollRect scroller = new GameObject("scroller", typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
            GameObject viewport = new GameObject("viewport", typeof(RectTransform), typeof(LayoutElement));
            viewport.transform.SetParent(scroller.transform, false);
            scroller.viewport = (RectTransform)viewport.transform;
            return scroller;
        });
        // A put item panel's object is its background image, greyed out through its material replacer when the item doesn't fit.
        Engine.AuthorCompanions(game.GetType("PutItemPanel"), typeof(Image), game.GetType("MaterialGroupReplacer"));
        // An upgrade or bus slot's buttons are the sections of its selector: empty, with an item, and none (hidden while its item flies).
        foreach (string slot in new[] { "CollectableItemSlot", "BusSlotButton" })
        {
            Button[] sections = null;
            Engine.Author(game.GetType(slot), "buttonEmpty", () =>
            {
                GameObject selector = new GameObject("sectionSelectorButtons", typeof(RectTransform), game.GetType("SectionSelector"));
                sections = new Button[2];
                string[] names = { "buttonEmpty", "buttonWithItem" };
                for (int i = 0; i < 2; i++)
                {
                    sections[i] = new GameObject(names[i], typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
                    sections[i].transform.SetParent(selector.transform, false);
                }
                new GameObject("none", typeof(RectTransform)).transform.SetParent(selector.transform, false);
                return sections[0];
            });
            Engine.Author(game.GetType(slot), "buttonWithItem", () => sections[1]);
            Engine.Author(game.GetType(slot), "sectionSelectorButtons", () => sections[0].transform.parent.GetComponent(game.GetType("SectionSelector")));
        }
        // The game's texts are drawn with their outline effect (the unit card's params recolour it).
        Engine.AuthorCompanions(game.GetType("TextV2"), game.GetType("OutlineV2"));
        // Project settings: the battle's controller wakes before the scene's other scripts, which use what its Awake sets up.
        Engine.ExecutionOrder(game.GetType("GameController"), -100);
        // GameController.Awake shows the fade and the tutorial manager; the tutorial manager shows one step at a time.
        // The battle's debug panel (win, lose, kill all) is a developers' tool: the shipped scene has it switched off.
        Engine.SavedInactive(game.GetType("GameController"), "tutorialManager", "fadeController", "debugManager");
        // The battle HUD's stripes (a tutorial step's frame) wait hidden until a step shows them.
        Engine.SavedInactive(game.GetType("CanvasHudBattle"), "stripes");
        Engine.SavedInactive(game.GetType("TutorialManager"), "tutorialHireNaked", "tutorialBarrel", "tutorialMedkit", "tutorialMorale",
            "noiseStep", "finalBarStep", "minigunStep", "tutorialEliteUnit");
        // The battle's HUD canvas also holds the noise bar and the final wave bar (its timer), each fading its own canvas group;
        // the main camera carries the screen's colour overlay that the final wave tints.
        Engine.Author(game.GetType("GameController"), "canvasHudBattle", () =>
        {
            GameObject hud = new GameObject("canvasHudBattle", typeof(RectTransform), game.GetType("CanvasHudBattle"));
            Component noise = new GameObject("noiseUI", typeof(RectTransform), typeof(CanvasGroup), game.GetType("NoiseUI")).GetComponent(game.GetType("NoiseUI"));
            noise.transform.SetParent(hud.transform, false);
            // The noise bar: the red glow, and the front image (its designed size) inside the mask whose width shows the noise.
            Image glow = new GameObject("imageRedGlow", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            glow.transform.SetParent(noise.transform, false);
            RectTransform mask = new GameObject("imageFrontMask", typeof(RectTransform), typeof(Mask)).GetComponent<RectTransform>();
            mask.SetParent(noise.transform, false);
            Image front = new GameObject("imageFront", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            front.transform.SetParent(mask, false);
            front.rectTransform.sizeDelta = new Vector2(200, 24);
            Designed(noise, "imageRedGlow", glow);
            Designed(noise, "imageFrontMask", mask);
            Designed(noise, "imageFront", front);
            new GameObject("finalWaveUI", typeof(RectTransform), typeof(CanvasGroup), game.GetType("FinalWaveUI")).transform.SetParent(hud.transform, false);
            return hud.GetComponent(game.GetType("CanvasHudBattle"));
        });
        // The final wave bar's timer is its own text (not the buff panel's timer).
        Engine.Author(game.GetType("FinalWaveUI"), "timer", () => new GameObject("timer", typeof(RectTransform), game.GetType("TextV2")).GetComponent(game.GetType("TextV2")));
        Engine.Author(game.GetType("GameController"), "mainCamera",
            () => new GameObject("mainCamera", typeof(Camera), game.GetType("ScreenColorOverlay")).GetComponent<Camera>());
        // The shop's open button greys out through its material group replacer while there is no pack to open.
        Engine.Author(game.GetType("AssistantPackShopMenu"), "buttonOpen",
            () => new GameObject("buttonOpen", typeof(RectTransform), typeof(Button), game.GetType("MaterialGroupReplacer")).GetComponent<Button>());
        // The right quests panel's offers button carries its offer timer, with its own texts (time left, discount).
        Engine.AuthorCompanions(game.GetType("BaseQuestButton"), game.GetType("OfferTimer"));
        foreach (string text in new[] { "timer", "discount" })
            Engine.Author(game.GetType("OfferTimer"), text, () => new GameObject(text, typeof(RectTransform), game.GetType("TextV2")).GetComponent(game.GetType("TextV2")));
        // The time boxes menu: its speed-up video button, and each box panel's progress bar and reward panel, are prefab
        // instances; a panel's stickers are hue-shifted.
        Engine.Author(game.GetType("TimeBoxesMenu"), "buttonWatchVideoInstance",
            () => PrefabInstance("buttonWatchVideoInstance", Engine.Prefab("WatchVideoButton", typeof(Button), game.GetType("WatchVideoButton"))));
        // A box panel's bottom shows one section at a time: the progress bar while the box opens, the claim button when it is ready.
        Transform[] boxSections = null;
        Engine.Author(game.GetType("BaseTimeBoxesMenuPanel"), "bottomSectionSelector", () =>
        {
            GameObject selector = new GameObject("bottomSectionSelector", typeof(RectTransform), game.GetType("SectionSelector"));
            boxSections = new[] { new GameObject("opening", typeof(RectTransform)).transform, new GameObject("ready", typeof(RectTransform)).transform };
            foreach (Transform section in boxSections) section.SetParent(selector.transform, false);
            return selector.GetComponent(game.GetType("SectionSelector"));
        });
        Engine.Author(game.GetType("BaseTimeBoxesMenuPanel"), "progressBarInstance", () =>
        {
            Component bar = PrefabInstance("progressBarInstance", Engine.Prefab("ProgressBar", game.GetType("ProgressBar")));
            bar.transform.SetParent(boxSections[0], false);
            return bar;
        });
        Engine.Author(game.GetType("BaseTimeBoxesMenuPanel"), "buttonClaim", () =>
        {
            Button claim = new GameObject("buttonClaim", typeof(RectTransform), typeof(Button)).GetComponent<Button>();
            claim.transform.SetParent(boxSections[1], false);
            return claim;
        });
        Engine.Author(game.GetType("TimeBoxesMenuPanel"), "rewardPanelInstance", () => PrefabInstance("rewardPanelInstance", RewardPanelPrefab()));
        foreach (string sticker in new[] { "imageStickerTop", "imageStickerBottom" })
            Engine.Author(game.GetType("TimeBoxesMenuPanel"), sticker,
                () => new GameObject(sticker, typeof(RectTransform), typeof(Image), game.GetType("HueShader")).GetComponent<Image>());
        // The trader menu's sell button carries its caption; a trader panel's light is animated; its cost nameplate is its own text.
        Engine.Author(game.GetType("TraderMenu"), "buttonSell", () =>
        {
            Button sell = new GameObject("buttonSell", typeof(RectTransform), typeof(Button)).GetComponent<Button>();
            new GameObject("text", typeof(RectTransform), game.GetType("TextV2")).transform.SetParent(sell.transform, false);
            return sell;
        });
        Engine.Author(game.GetType("SellerMenuPanel"), "imageLight",
            () => new GameObject("imageLight", typeof(RectTransform), typeof(Image), typeof(Animator)).GetComponent<Image>());
        Engine.Author(game.GetType("SellerMenuPanel"), "costText",
            () => new GameObject("costText", typeof(RectTransform), game.GetType("TextV2"), game.GetType("CostNameplate")).GetComponent(game.GetType("CostNameplate")));
        // The sell menu's item panels sit in the content of its scroll view, whose viewport lays them out.
        ScrollRect sellScroller = null;
        Engine.Author(game.GetType("SellMenu"), "itemPanelsParent", () =>
        {
            sellScroller = new GameObject("scroller", typeof(RectTransform)).AddComponent<ScrollRect>();
            sellScroller.viewport = new GameObject("viewport", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(LayoutElement)).GetComponent<RectTransform>();
            sellScroller.viewport.SetParent(sellScroller.transform, false);
            VerticalLayoutGroup content = new GameObject("itemPanelsParent", typeof(RectTransform)).AddComponent<VerticalLayoutGroup>();
            content.transform.SetParent(sellScroller.viewport, false);
            sellScroller.content = (RectTransform)content.transform;
            return content;
        });
        Engine.Author(game.GetType("SellMenu"), "scroller", () => sellScroller);
        // A put item panel's sell button sits in its holder, which the panel hides when it only offers the item; the button
        // shows the price: a coin icon and its text.
        Engine.Author(game.GetType("PutItemPanel"), "buttonSell", () =>
        {
            GameObject holder = new GameObject("sellHolder", typeof(RectTransform));
            Button sell = new GameObject("buttonSell", typeof(RectTransform), typeof(Button)).GetComponent<Button>();
            sell.transform.SetParent(holder.transform, false);
            GameObject price = new GameObject("price", typeof(RectTransform));
            price.transform.SetParent(sell.transform, false);
            new GameObject("coin", typeof(RectTransform), typeof(Image)).transform.SetParent(price.transform, false);
            new GameObject("text", typeof(RectTransform), game.GetType("TextV2")).transform.SetParent(price.transform, false);
            return sell;
        });
        // The sell menu's panel for no items left: its four ways to get one, each a panel with its button.
        Engine.Author(game.GetType("SellMenu"), "prefabPutItemPanelNoItems", NoItemsPanelPrefab);
        // The pack opening menu fades as a whole; its opened case is an animated image whose clip's end event it listens to.
        Engine.AuthorCompanions(game.GetType("AssistantPackOpenMenu"), typeof(CanvasGroup));
        Engine.Author(game.GetType("AssistantPackOpenMenu"), "animatorOpenedCase",
            () => new GameObject("animatorOpenedCase", typeof(RectTransform), typeof(Image), typeof(Animator), game.GetType("AnimationEventHandler")).GetComponent<Animator>());
        // The Zombiepedia's page flip animations are animated meshes: their prefabs carry the animator they step.
        Engine.AuthorCompanions(game.GetType("ZombiepediaAnimation"), typeof(Animator));
        // The profile menu's settings toggles are prefab instances of the settings toggle prefab: a toggle with its caption.
        foreach (string toggle in new[] { "soundToggle", "musicToggle", "tipsToggle", "notificationsToggle" })
            Engine.Author(game.GetType("ProfileMenu"), toggle, () => PrefabInstance(toggle, TogglePrefab()));
        // The rename bar and the screen lock behind the keyboard wait hidden until the player edits the name.
        Engine.SavedInactive(game.GetType("ProfileMenu"), "renameBar", "buttonScreenLock");
        // The language menu: its scroll view's viewport has a layout element (the menu sets its height); a language's panel
        // prefab is an image with its button; the fade over the menu waits hidden until a language is chosen.
        Engine.Author(game.GetType("LanguageSelectMenu"), "scroller", () =>
        {
            ScrollRect scroller = new GameObject("scroller", typeof(RectTransform)).AddComponent<ScrollRect>();
            GameObject viewport = new GameObject("viewport", typeof(RectTransform), typeof(LayoutElement));
            viewport.transform.SetParent(scroller.transform, false);
            scroller.viewport = (RectTransform)viewport.transform;
            return scroller;
        });
        Engine.AuthorCompanions(game.GetType("LanguageSelectPanel"), typeof(Image));
        Engine.SavedInactive(game.GetType("LanguageSelectMenu"), "fadeFg");
        // The Zombiepedia's page prefabs: a page of each kind is a layout of slots, each giving its element (statistics, page number,
        // name, description, kills, the unit's parameters, the last page's text) when the page is made.
        Type zombiepediaPage = game.GetType("ZombiepediaPage");
        Engine.Author(zombiepediaPage, "firstPagePrefab", () => ZombiepediaPagePrefab("firstPage", "ZP_statistics"));
        Engine.Author(zombiepediaPage, "unitPagePrefab", () => ZombiepediaPagePrefab("unitPage", "ZP_pageNumber", "ZP_name", "ZP_description", "ZP_kills", "ZP_unitParams"));
        Engine.Author(zombiepediaPage, "bossPagePrefab", () => ZombiepediaPagePrefab("bossPage", "ZP_pageNumber", "ZP_name", "ZP_description", "ZP_kills", "ZP_unitParams"));
        Engine.Author(zombiepediaPage, "unknownPagePrefab", () => ZombiepediaPagePrefab("unknownPage", "ZP_pageNumber", "ZP_name"));
        Engine.Author(zombiepediaPage, "lastPagePrefab", () => ZombiepediaPagePrefab("lastPage", "ZP_lastPageText"));
        // The unit parameter panel's texts are outlined (the panel colours the outline with the text).
        foreach (string text in new[] { "caption", "currentValue", "nextValue" })
            Engine.Author(game.GetType("UnitParamPanel"), text, () => new GameObject(text, typeof(RectTransform), game.GetType("TextV2"), game.GetType("OutlineV2")).GetComponent(game.GetType("TextV2")));
        // The debug menu's (non-App-Store builds) switch buttons show their state on their label.
        foreach (string button in new[] { "buttonGameCenterLogin", "buttonFreePurchases", "buttonMissionPasser", "buttonTimeFromDevice" })
            Engine.Author(game.GetType("DebugMenu"), button, () =>
            {
                Button labelled = new GameObject(button, typeof(RectTransform), typeof(Image)).AddComponent<Button>();
                new GameObject("label", typeof(RectTransform), game.GetType("TextV2")).transform.SetParent(labelled.transform, false);
                return labelled;
            });
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        Engine.Start("Starter");
        string line;
        while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            if (words[0] == "quit") break;
            try { Run(words); }
            catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            Console.Out.Flush();
        }
        Engine.Quit();
        Console.WriteLine("quit");
        return 0;
    }

    private static Component PrefabInstance(string name, GameObject prefab)
    {
        Component instance = new GameObject(name, typeof(RectTransform)).AddComponent(game.GetType("PrefabInstance"));
        Engine.Place(instance, "prefab", prefab);
        return instance;
    }

    // A reward panel made in a menu: an instance of the reward panel prefab.
    private static Component RewardPanel()
    {
        GameObject panel = (GameObject)UnityEngine.Object.Instantiate(RewardPanelPrefab());
        panel.name = "rewardPanel";
        return panel.GetComponent(game.GetType("RewardPanel"));
    }

    private static Component ZombiepediaPagePrefab(string name, params string[] elements)
    {
        GameObject page = Engine.Prefab(name, game.GetType("ZombiepediaPageContent"));
        foreach (string element in elements)
        {
            GameObject slot = Engine.Prefab(element.Substring(3), game.GetType("ZombiepediaSlot"));
            slot.transform.SetParent(page.transform, false);
            Engine.Place(slot.GetComponent(game.GetType("ZombiepediaSlot")), "elementPrefab", Engine.Prefab(element, game.GetType(element)).GetComponent(game.GetType(element)));
        }
        return page.GetComponent(game.GetType("ZombiepediaPageContent"));
    }

    private static GameObject TogglePrefab()
    {
        GameObject prefab = Engine.Prefab("SettingsToggle", typeof(Toggle));
        Engine.Prefab("caption", game.GetType("TextV2")).transform.SetParent(prefab.transform, false);
        return prefab;
    }

    private static GameObject RewardPanelPrefab()
    {
        GameObject prefab = Engine.Prefab("RewardPanel", typeof(HorizontalLayoutGroup), typeof(ContentSizeFitter), game.GetType("RewardPanel"));
        Component rewardPanel = prefab.GetComponent(game.GetType("RewardPanel"));
        foreach (string text in new[] { "textCoins", "textExp", "textStamina", "textBuffs", "textBuffET", "textBuffIG", "textPacks", "textItems", "textBadges" })
        {
            GameObject group = Engine.Prefab(text.Substring(4).ToLowerInvariant(), typeof(CanvasGroup), typeof(HorizontalLayoutGroup));
            group.transform.SetParent(prefab.transform, false);
            Engine.PlaceUnder(rewardPanel, group.transform, text);
        }
        return prefab;
    }

    // The "no items" panel: its four ways to get an item (the trader, a battle, the shop, the time boxes), each a panel
    // holding a button with its caption.
    private static UnityEngine.Object NoItemsPanelPrefab()
    {
        Type type = game.GetType("PutItemPanelNoItems");
        GameObject prefab = Engine.Prefab("prefabPutItemPanelNoItems", type);
        Component noItems = prefab.GetComponent(type);
        Transform[] panels = new Transform[4];
        Button[] buttons = new Button[4];
        Array texts = Array.CreateInstance(game.GetType("TextV2"), 4);
        string[] names = { "seller", "battle", "openShop", "timeBoxes" };
        for (int i = 0; i < 4; i++)
        {
            panels[i] = new GameObject(names[i], typeof(RectTransform)).transform;
            panels[i].SetParent(prefab.transform, false);
            buttons[i] = new GameObject("button", typeof(RectTransform), typeof(Button)).GetComponent<Button>();
            buttons[i].transform.SetParent(panels[i], false);
            GameObject text = new GameObject("text", typeof(RectTransform), game.GetType("TextV2"));
            text.transform.SetParent(buttons[i].transform, false);
            texts.SetValue(text.GetComponent(game.GetType("TextV2")), i);
        }
        type.GetField("panels", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(noItems, panels);
        type.GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(noItems, buttons);
        type.GetField("textsInButtons", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(noItems, texts);
        return noItems;
    }

    private static GameObject QuestPanelsPrefab()
    {
        GameObject prefab = Engine.Prefab("QuestPanels");
        foreach (string side in new[] { "Left", "Right" })
        {
            GameObject panel = Engine.Prefab("questsPanel" + side, game.GetType("QuestsPanel"));
            panel.transform.SetParent(prefab.transform, false);
            Component questsPanel = panel.GetComponent(game.GetType("QuestsPanel"));
            Designed(questsPanel, "panelType", Enum.Parse(game.GetType("QuestsPanel+PanelType"), side));
            GameObject scroll = Engine.Prefab("scrollRect", typeof(ScrollRect));
            scroll.transform.SetParent(panel.transform, false);
            GameObject content = Engine.Prefab("content", typeof(VerticalLayoutGroup));
            content.transform.SetParent(scroll.transform, false);
            scroll.GetComponent<ScrollRect>().content = (RectTransform)content.transform;
            Engine.Place(questsPanel, "scrollRect", scroll.GetComponent<ScrollRect>());
        }
        return prefab;
    }

    // An image whose PositionChanger has that many designed places.
    private static Image PositionedImage(string name, int places)
    {
        GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image));
        Designed(go.AddComponent(game.GetType("PositionChanger")), "positions", new List<Vector3>(new Vector3[places]));
        return go.GetComponent<Image>();
    }

    // A value the designers set in a serialized field.
    private static void Designed(Component component, string field, object value)
    {
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(component, value);
    }

    private static void Register(string[] scene)
    {
        string name = scene[0];
        Engine.RegisterScene(name, () =>
        {
            Canvas hud = null;
            for (int i = 1; i < scene.Length; i++)
            {
                Type type = scene[i] == "EventSystem" ? typeof(EventSystem) : game.GetType(scene[i]);
                if (type == null)
                {
                    Debug.LogWarning("[host] scene " + name + ": " + scene[i] + " is not compiled in yet, left out");
                    continue;
                }
                GameObject go = new GameObject(scene[i]);
                // The warning messages sit on their own canvas, which they bring to the front to show a message.
                if (scene[i] == "WarningMessageManager") go.transform.SetParent(new GameObject("CanvasWarnings", typeof(RectTransform), typeof(Canvas)).transform, false);
                // The map waits hidden under its load screen: MapController.ActivateMap shows the loader when loading is done.
                if (scene[i] == "MapLoader") go.SetActive(false);
                // So does MenuManager: MapController.ActivateMap and GameController.Awake activate it when the scene is ready.
                if (scene[i] == "MenuManager") go.SetActive(false);
                Component c = go.AddComponent(type);
                // MenuManager.IsMap is "rankBar != null": the battle scene has no rank bar.
                // Nor the map's bottom buttons and set button (they work with MapController, which the battle has not).
                if (name == "Battle" && scene[i] == "MenuManager") Engine.LeaveEmpty(c, "rankBar", "bottomButtonsPanel", "setChangeButton");
                // The ad break scene is its text alone: no menus.
                if (name == "AdBreak" && scene[i] == "AdBreakSceneController") Engine.LeaveEmpty(c, "menuManager");
                // The menu prefabs were saved hidden: MenuManager shows a menu by activating its instance; the event zombie
                // counter too: GameController shows it in an event battle.
                if (scene[i] == "MenuManager") Engine.SavedInactive(c, "menuPrefabs", "zombiesCounter");
                // The map's HUD canvas, under MenuManager, holds its bars and bottom panel; MenuManager and MapController share it
                // (MapController.Awake hides it, MapLoader.Start shows it, so the bars wake when the map is loaded).
                if (name == "Map" && scene[i] == "MenuManager")
                {
                    GameObject canvas = new GameObject("CanvasHUD", typeof(RectTransform));
                    canvas.transform.SetParent(go.transform, false);
                    hud = canvas.AddComponent<Canvas>();
                    Engine.Place(c, "canvasHUD", hud);
                    Engine.PlaceUnder(c, canvas.transform, "bottomButtonsPanel", "setChangeButton", "coinsBar", "staminaBar", "buffBar",
                        "rankBar", "waterBar", "rageBar", "starBar", "zombiesCounter", "badgesBar");
                }
                if (name == "Map" && scene[i] == "MapController" && hud != null)
                {
                    Engine.Place(c, "canvasHUD", hud);
                    // The map's camera, which the HUD canvas names as its camera (the map's flying rewards go from a tile to the HUD through it).
                    Camera camera = new GameObject("MainCamera").AddComponent<Camera>();
                    Engine.Place(c, "mainCamera", camera);
                    hud.worldCamera = camera;
                    // The map's scroll view, which MapController and MapViewer name (mapScroller, scrollMap): it moves that camera,
                    // and MapViewer reads the tapped tile through it.
                    GameObject scroller = new GameObject("mapScroller", typeof(RectTransform));
                    scroller.transform.SetParent(go.transform, false);
                    Component scroll = scroller.AddComponent(game.GetType("ScrollMap"));
                    Engine.Place(scroll, "mainCamera", camera);
                    Engine.Place(c, "mapScroller", scroll);
                }
            }
        });
    }

    private static void Run(string[] w)
    {
        switch (w[0])
        {
            case "wait":
                Engine.RunSeconds(Number(w[1]));
                Console.WriteLine("time " + Time.unscaledTime.ToString("0.00", CultureInfo.InvariantCulture) + " scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                break;
            case "click":
                {
                    GameObject go = Find(w[1]);
                    Vector2 p = w.Length >= 4 ? new Vector2(Number(w[2]), Number(w[3])) : Center(go);
                    Engine.SetMouse(p.x, p.y);
                    Engine.SetMouseButton(true);
                    PointerEventData data = PointerInput.Press(go, p);
                    if (data == null) throw new Exception("can't be reached: " + w[1]);
                    Engine.RunFrames(1);
                    Engine.SetMouseButton(false);
                    PointerInput.Release(data);
                    Engine.RunFrames(1);
                    Console.WriteLine("clicked " + PathOf(go));
                    break;
                }
            case "drag":
                {
                    GameObject go = Find(w[1]);
                    Vector2 from = new Vector2(Number(w[2]), Number(w[3])), to = new Vector2(Number(w[4]), Number(w[5]));
                    Engine.SetMouse(from.x, from.y);
                    Engine.SetMouseButton(true);
                    PointerEventData data = PointerInput.Press(go, from);
                    if (data == null) throw new Exception("can't be reached: " + w[1]);
                    Engine.RunFrames(1);
                    for (int i = 1; i <= DragFrames; i++)
                    {
                        Vector2 p = from + (to - from) * ((float)i / DragFrames);
                        Engine.SetMouse(p.x, p.y);
                        PointerInput.Move(data, p);
                        Engine.RunFrames(1);
                    }
                    Engine.SetMouseButton(false);
                    PointerInput.Release(data);
                    Engine.RunFrames(1);
                    Console.WriteLine("dragged " + PathOf(go));
                    break;
                }
            case "tap":
                Engine.SetMouse(Number(w[1]), Number(w[2]));
                Engine.SetMouseButton(true);
                Engine.RunFrames(1);
                Engine.SetMouseButton(false);
                Engine.RunFrames(1);
                Console.WriteLine("tapped");
                break;
            case "key":
                Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
                Engine.RunFrames(1);
                Console.WriteLine("key " + w[1]);
                break;
            case "type":
                {
                    string text = string.Join(" ", w, 1, w.Length - 1);
                    if (!Engine.TypeOnKeyboard(text)) throw new Exception("no keyboard on the screen");
                    Console.WriteLine("typed " + text);
                    break;
                }
            case "show":
                foreach (GameObject root in Engine.RootObjects()) Show(root, root.name);
                Console.WriteLine("end");
                break;
            default:
                throw new Exception("unknown command: " + w[0]);
        }
    }

    private static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    // The screen stand-in: every active object with a text, a button, a toggle or a sound playing, one a line, with its path.
    private static void Show(GameObject go, string path)
    {
        if (!go.activeInHierarchy) return;
        StringBuilder sb = new StringBuilder();
        foreach (Text t in go.GetComponents<Text>())
            if (t.enabled && t.text.Length > 0) sb.Append(" text=\"").Append(t.text.Replace("\n", "\\n")).Append('"');
        Button b = go.GetComponent<Button>();
        if (b != null && b.enabled) sb.Append(b.interactable ? " [button]" : " [button, disabled]");
        Toggle tg = go.GetComponent<Toggle>();
        if (tg != null && tg.enabled) sb.Append(tg.isOn ? " [toggle on]" : " [toggle off]");
        // The speakers: what the player hears.
        foreach (AudioSource a in go.GetComponents<AudioSource>())
            if (a.enabled && a.isPlaying) sb.Append(" [playing ").Append(a.clip.name).Append(']');
        // A bar (a raw image pivoted at its left end, as wide as what it measures: a health bar's part): its width, while no group hides it.
        RawImage bar = go.GetComponent<RawImage>();
        if (bar != null && bar.enabled && bar.rectTransform.pivot.x == 0 && go.GetComponentsInParent<CanvasGroup>().All(g => g.alpha > 0))
            sb.Append(" [width ").Append(bar.rectTransform.sizeDelta.x.ToString("0.##", CultureInfo.InvariantCulture)).Append(']');
        // A mask over a bar's image: the part of the image's width it lets through (the noise bar).
        if (go.GetComponent<Mask>() != null && go.transform.childCount > 0 && go.transform.GetChild(0) is RectTransform inner && inner.sizeDelta.x > 0)
            sb.Append(" [bar ").Append(Mathf.RoundToInt(100f * ((RectTransform)go.transform).sizeDelta.x / inner.sizeDelta.x)).Append("%]");
        // A unit's health bar while it shows: how full its drawn parts are.
        Component healthBar = go.GetComponent(game.GetType("FxHealthBar"));
        if (healthBar != null) HealthBarFill(healthBar, sb);
        if (sb.Length > 0) Console.WriteLine(path + sb);
        // A graphic drawing a camera's picture: the texts in the picture.
        foreach (Graphic g in go.GetComponents<Graphic>())
        {
            GameObject picture = g.enabled ? Engine.PictureOf(g.mainTexture) : null;
            if (picture != null) ShowPicture(picture, path + "/[" + picture.name + "]");
        }
        foreach (Transform child in go.transform) Show(child.gameObject, path + "/" + child.name);
    }

    // The bar's HP parts (HP_Part_N under its health group, shown when the group is) share the bar's width less a pixel
    // at each end and between parts; each is drawn as wide as its part is full.
    private static void HealthBarFill(Component bar, StringBuilder sb)
    {
        Transform health = bar.transform.Find("health");
        if (health == null || health.GetComponent<CanvasGroup>().alpha <= 0f) return;
        List<RectTransform> parts = health.Cast<Transform>().Where(t => t.name.StartsWith("HP_Part_", StringComparison.Ordinal)).Cast<RectTransform>().ToList();
        float width = ((RectTransform)bar.transform).sizeDelta.x - 2 - (parts.Count - 1);
        if (parts.Count > 0 && width > 0)
            sb.Append(" [health ").Append(Mathf.RoundToInt(100f * parts.Sum(p => p.sizeDelta.x) / width)).Append("%]");
    }

    private static void ShowPicture(GameObject go, string path)
    {
        if (!go.activeSelf) return;
        foreach (Text t in go.GetComponents<Text>())
            if (t.enabled && t.text.Length > 0) Console.WriteLine(path + " text=\"" + t.text.Replace("\n", "\\n") + "\"");
        foreach (Transform child in go.transform) ShowPicture(child.gameObject, path + "/" + child.name);
    }

    // PATH: names from the root with '/' between, or the end of a path (a name alone) if only one object has it;
    // PATH#N: the Nth (from 1, in the order show prints them) of the objects it names (a row of copies of one prefab).
    private static GameObject Find(string path)
    {
        int hash = path.LastIndexOf('#');
        if (hash > 0 && int.TryParse(path.Substring(hash + 1), out int nth))
        {
            List<GameObject> all = new List<GameObject>();
            foreach (GameObject root in Engine.RootObjects()) Collect(root, root.name, path.Substring(0, hash), all);
            if (nth < 1 || nth > all.Count) throw new Exception(all.Count + " active objects match " + path.Substring(0, hash));
            return all[nth - 1];
        }
        List<GameObject> found = new List<GameObject>();
        foreach (GameObject root in Engine.RootObjects()) Collect(root, root.name, path, found);
        if (found.Count == 1) return found[0];
        foreach (GameObject go in found)
            if (PathOf(go) == path) return go;
        throw new Exception(found.Count == 0 ? "no active object " + path : found.Count + " active objects match " + path);
    }

    private static void Collect(GameObject go, string current, string path, List<GameObject> found)
    {
        if (!go.activeInHierarchy) return;
        if (current == path || current.EndsWith("/" + path, StringComparison.Ordinal)) found.Add(go);
        foreach (Transform child in go.transform) Collect(child.gameObject, current + "/" + child.name, path, found);
    }

    private static string PathOf(GameObject go)
    {
        string path = go.name;
        for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
        return path;
    }

    // The middle of the object on the screen (an overlay canvas has world units in pixels).
    private static Vector2 Center(GameObject go)
    {
        RectTransform rt = go.transform as RectTransform;
        if (rt == null) return new Vector2(go.transform.position.x, go.transform.position.y);
        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        return new Vector2((corners[0].x + corners[2].x) / 2f, (corners[0].y + corners[2].y) / 2f);
    }
}
