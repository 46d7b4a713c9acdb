/*
 * Shows the active set in a stage title, opens the set selection menu on click, and keeps a
 * tutorial balloon over the button in step with the set tutorial. Handlers are attached only while
 * the object is enabled: OnEnable subscribes and refreshes, and OnDisable unsubscribes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SetChangeButton : MonoBehaviour
{
    [SerializeField] private Button smallButton;
    [SerializeField] private TextV2 stageContent;
    [SerializeField] RectTransform setSelectMenuNotification;

    private BalloonMessage newSetBalloon;

    public RectTransform Notification { get { return this.setSelectMenuNotification; } }

    private void Awake()
    {
        smallButton.onClick.AddListener(this.ButtonClicked);
    }

    private void OnEnable()
    {
        SetManager.Instance.SetChanged += UpdateButton;
        MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
        UpdateButton();
    }

    private void OnDisable()
    {
        SetManager.Instance.SetChanged -= UpdateButton;
        MissionsStorage.Instance.TotalEarnedStarsChanged -= this.OnTotalEarnedStarsChanged;
    }

    private void UpdateButton()
    {
        // The active set fills the format placeholder in the localized title.
        stageContent.text = string.Format(LocalizationManager.Instance.Get("menu.StageSelect.Title"), SetManager.Instance.ActiveSet);
        
        this.CheckNewSetBalloon();
    }

    private void OnTotalEarnedStarsChanged(int previous, int current)
    {
        this.CheckNewSetBalloon();
    }

    private void CheckNewSetBalloon()
    {
        // Runs again on set changes and on star-total changes. The spawn function is only built
        // here, and the field is passed by ref so the balloon manager can store or clear the
        // balloon it keeps.
        bool active = SetManager.Instance.IsTutorialActive();

        var btnTransform = this.smallButton.transform;
        Func<BalloonMessage> spawnFunc = () => MenuManager.Instance.BottomButtonsPanel.CommonBalloonSpawn("gui.balloon.upgradetutorial.btn.newSet", btnTransform, Corners.CornerType.top);

        MapController.Instance.BalloonMsgManager.CheckBalloon(active, ref this.newSetBalloon, spawnFunc);
    }

    private void ButtonClicked()
    {
        MenuManager.Instance.Present<SetSelectMenu_v2>(null, MenuManager.PresentMenuOptions.None, null);
    }
}
