/*
 * Quest icon for the time boxes feature, whose red mark and completion state follow TimeBoxes
 * events; a click is passed on through ButtonClicked. Init subscribes to two TimeBoxes events, and
 * Unsubscribe, called from the base OnDestroy, removes them.
 */
using UnityEngine;

public class TimeBoxesQuestButton : BaseQuestButton
{
    private QuestsPanel panel;
    private BalloonMessage balloon;


    public void Init(QuestsPanel panel)
    {
        Type = QuestButton.QuestType.TimeBoxes;
        this.panel = panel;

        // TimeBoxes has no balloon key of its own, so the generic completion text is used.
        // SetCompleted is not overridden here and changes nothing.
        SetBalloonText();
        if (TimeBoxes.Instance.CanClaim)
            PrepareToAnimateAsCompleted();
        else
        {
            SetRedMark(SpecialQuestManager.Instance.TimeBoxesQuest.IsNew);
            SetCompleted(false);
        }

        Button.onClick.AddListener(OnButtonClicked);
        if (!TimeBoxes.Instance.IsTutorialDone)
        {
            string text = LocalizationManager.Instance.Get("gui.balloon.openBox");
            // The tutorial hint is kept in a field so OnTimeBoxesViewed can close it.
            balloon = MapController.Instance.BalloonMsgManager.SpawnBalloon(text, Button.transform, Corners.CornerType.right, false, float.MinValue);
        }

        TimeBoxes.Instance.CanClaimStateChanged += OnTimeBoxClaimStateChanged;
        TimeBoxes.Instance.TimeBoxesViewed += OnTimeBoxesViewed;
    }

    private void OnButtonClicked()
    {
        RaiseButtonClicked();
    }

    public override void Unsubscribe()
    {
        TimeBoxes.Instance.CanClaimStateChanged -= OnTimeBoxClaimStateChanged;
        TimeBoxes.Instance.TimeBoxesViewed -= OnTimeBoxesViewed;

        base.Unsubscribe();
    }

    
    private void OnTimeBoxClaimStateChanged(bool canClaim)
    {
        // When boxes become claimable, the panel decides when to play the completion animation.
        if (canClaim)
        {
            panel.AnimateCompletedQuest(this);
        }
        else
        {
            SetRedMark(SpecialQuestManager.Instance.TimeBoxesQuest.IsNew);
            SetCompleted(false);
        }
    }

    private void OnTimeBoxesViewed()
    {
        SpecialQuestManager.Instance.TimeBoxesQuest.RemoveNewState();
        // The red mark stays on while a box can still be claimed.
        SetRedMark(TimeBoxes.Instance.CanClaim);

        if (balloon != null)
        {
            balloon.Close();
            balloon = null;
        }
    }
}
