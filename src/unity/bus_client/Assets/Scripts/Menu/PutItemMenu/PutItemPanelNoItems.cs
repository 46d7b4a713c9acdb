/*
 * Shows a "no items" message plus a row of alternative action buttons when a put-item menu has
 * nothing to offer. Awake binds each button to its slot index. Init builds four initializers once
 * and decides for each slot whether its panel is shown, and a click calls the initializer at the
 * same index. Slot order is shared by initializers, panels, buttons and textsInButtons: seller,
 * battle, shop, time boxes. The battle initializer keeps the mission id found during Init and
 * reads it when pressed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PutItemPanelNoItems : MonoBehaviour
{
    public enum Mode
    {
        UnitUpgrade = 0,
        Seller = 1,
    }

    [SerializeField]
    private TextV2 text;
    [SerializeField]
    private Transform[] panels;
    [SerializeField]
    private Button[] buttons;
    [SerializeField]
    private TextV2[] textsInButtons;

    private NoItemInitializer[] initializers;

    public CommonMenu ParentMenu { get; private set; }    

    private void Awake()
    {
        for (var i = 0; i < buttons.Length; ++i)
        {
            // A for-loop variable is shared by all iterations, so lambdas capturing i would all
            // see buttons.Length. The per-iteration copy gives each button its own index.
            var indexCopy = i;
            buttons[i].onClick.AddListener(() => OnSmallButtonClicked(indexCopy));
        }
    }

    /// <summary>
    /// Can be called again on the same instance. A null predicate means no specific item is wanted,
    /// which hides the battle slot and skips the seller's item check.
    /// </summary>
    public void Init(CommonMenu parentMenu, bool allowSellerButton, Predicate<CollectableItem> isItemFromBattleNeeded = null)
    {
        ParentMenu = parentMenu;
        text.text = LocalizationManager.Instance.Get("gui.menu.putitem.noItems");

        if (initializers == null)
        {
            // Built only once per instance. Because the loop below reads initializers[i] for every
            // button, buttons must not have more than these four entries.
            initializers = new NoItemInitializer[]
            {
                new NoItem_seller(),
                new NoItem_battle(),
                new NoItem_openShop(),
                new NoItem_timeBoxes()
            };
        }

        for (int i = 0; i < buttons.Length; ++i)
        {
            var initializer = initializers[i];
            // The seller slot needs both allowSellerButton and an unlocked seller. When a
            // predicate is given, the seller must also hold a matching item to sell.
            bool isSuitable = initializer.IsSuitable;
            if (initializer is NoItem_seller)
            {
                if (!allowSellerButton)
                {
                    isSuitable = false;
                }
                else if (isSuitable && isItemFromBattleNeeded != null)
                {
                    isSuitable = SellerManager.Instance.HasItemToSell(isItemFromBattleNeeded);
                }
            }
            else if (initializer is NoItem_battle)
            {
                // The battle initializer's own IsSuitable (always true) is overridden here. The
                // slot is shown only if a mission to search for the wanted item exists, and that
                // mission's id is stored for the click.
                isSuitable = false;
                if (isItemFromBattleNeeded != null)
                {
                    var mission = MissionsStorage.Instance.FindMissionForItemSearch(isItemFromBattleNeeded);
                    if (mission != null)
                    {
                        ((NoItem_battle)initializer).MissionIdForItemSearch = mission.Id;
                        isSuitable = true;
                    }
                }
            }

            // Captions are set only for visible slots, so a hidden slot keeps whatever text it had
            // before.
            panels[i].gameObject.SetActive(isSuitable);
            if (isSuitable)
            {
                textsInButtons[i].text = LocalizationManager.Instance.Get(initializers[i].ButtonLocalization);
            }
        }
    }

    private void OnSmallButtonClicked(int buttonIndex)
    {
        initializers[buttonIndex].ButtonPressed();
    }

    /// <summary>
    /// Each slot supplies a caption key, a visibility rule and a click action.
    /// </summary>
    private abstract class NoItemInitializer
    {
        public abstract string ButtonLocalization { get; }
        public abstract bool IsSuitable { get; }
        public abstract void ButtonPressed();
    }

    private class NoItem_openShop : NoItemInitializer
    {
        public override string ButtonLocalization
        {
            get
            {
                return "gui.menu.putitem.openShop";
            }
        }

        public override bool IsSuitable
        {
            get
            {
                // The shop slot is always offered.
                return true;
            }
        }

        public override void ButtonPressed()
        {
            MenuManager.Instance.Present<AssistantPackShopMenu>((m) => m.Init(AssistantPackShopMenu.OpenState.Items),
                MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
        }
    }

    private class NoItem_seller : NoItemInitializer
    {
        public override string ButtonLocalization
        {
            get
            {
                return "menu.trader.caption";
            }
        }

        public override bool IsSuitable
        {
            get
            {
                return SellerManager.Instance.IsSellerUnlocked;
            }
        }

        public override void ButtonPressed()
        {
            MenuManager.Instance.Present<TraderMenu>((m) => m.Init(),
                MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
        }
    }

    private class NoItem_battle : NoItemInitializer
    {
        public override string ButtonLocalization
        {
            get
            {
                return "gui.btn.tobattle";
            }
        }

        /// <summary>
        /// Set by the parent's Init before the slot is shown, and read when the button is pressed.
        /// </summary>
        public int MissionIdForItemSearch { get; set; }

        public override bool IsSuitable
        {
            get
            {
                return true;
            }
        }

        public override void ButtonPressed()
        {
            var mission = MissionsStorage.Instance.GetMission(MissionIdForItemSearch);
            // Changes the set to the mission's set and presents the battle menu from the callback,
            // passing true as the second Init argument.
            SetManager.Instance.ChangeSet(mission.SetId,
                () => MenuManager.Instance.Present<EnterTheBattleMenu>(m => m.Init(mission, true),
                MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed));
        }
    }

    private class NoItem_timeBoxes : NoItemInitializer
    {
        public override string ButtonLocalization
        {
            get
            {
                return "gui.menu.putitem.findItem";
            }
        }

        public override bool IsSuitable
        {
            get
            {
                var isFeatureAvailable = TimeBoxes.Instance.IsFeatureAvailable;
                // The slot appears only when the time-box feature is available and a box can be
                // either claimed or started.
                var isAvailable = TimeBoxes.Instance.CanClaim || TimeBoxes.Instance.CanStart;
                return isFeatureAvailable && isAvailable;
            }
        }

        public override void ButtonPressed()
        {
            MenuManager.Instance.Present<TimeBoxesMenu>((m) => m.Init(),
                MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
        }
    }
}
