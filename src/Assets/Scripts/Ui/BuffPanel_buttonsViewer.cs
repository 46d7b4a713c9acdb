/*
 * Keeps a row of buff buttons in step with the counts in BuffManager's buff storage and passes on
 * their clicks. CheckBuffButtons creates a button from the prefab for each buff type with a
 * positive count and updates the count on buttons that already exist. When removal is allowed, it
 * also unsubscribes and destroys buttons whose count has dropped to zero or below. A click raises
 * BuffCalled first; then, if ShowBalloons is set, it closes any open description balloon and opens
 * one for the clicked button. currentBalloon and lastClickedButtonForBalloon are set and cleared
 * together, so clicking the same button again leaves its balloon as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BuffPanel_buttonsViewer : MonoBehaviour
{
    private const float FadeTime = 0.2f;

    /// <summary>
    /// Starts with an empty handler so OnBuffCalled can raise it when nothing has subscribed.
    /// </summary>
    public event Action<BuffButton> BuffCalled = _ => { };

    [SerializeField] private HorizontalLayoutGroup buttonsHolder;
    [SerializeField] private BuffButton buffButtonPrefab;
    [SerializeField] private CanvasGroup barCanvas;

    /// <summary>
    /// Holds one button per buff type in practice, since CheckBuffButtons matches by Type and only
    /// creates a button when no match exists.
    /// </summary>
    private List<BuffButton> buffButtons = new List<BuffButton>();
    private BalloonMessage currentBalloon;
    /// <summary>
    /// Marks which button owns the open balloon; both close paths reset it to null.
    /// </summary>
    private BuffButton lastClickedButtonForBalloon;

    public bool ShowBalloons { get; set; }
    public List<BuffButton> Buttons {
        get { return buffButtons; }
    }
    public CanvasGroup BarCanvas {
        get { return barCanvas; }
    }
    public BuffButton BuffButtonPrefab {
        get { return buffButtonPrefab; }
    }

    /// <summary>
    /// With allowRemoveButtons false, buttons whose count reaches zero stay in place and only show
    /// the new count.
    /// </summary>
    public void CheckBuffButtons(bool allowRemoveButtons = true)
    {
        foreach (var buffStorageItem in BuffManager.Instance.BuffStorage)
        {
            BuffManager.Type buffType = buffStorageItem.Key;
            var buffCount = buffStorageItem.Value;

            var exButton = buffButtons.FirstOrDefault(b => b.Type == buffType);
            if (exButton == null)
            {
                // A type with no button gets one only for a positive count, e.g. a count of 0 is
                // skipped and a count of 2 creates a button showing 2.
                if (buffCount < 1)
                    continue;

                exButton = Instantiate(buffButtonPrefab);
                // worldPositionStays is false, so the button takes the layout group's local space
                // instead of keeping its prefab world position.
                exButton.transform.SetParent(buttonsHolder.transform, false);
                exButton.Init(buffType, buffCount);
                buffButtons.Add(exButton);
                exButton.gameObject.SetActive(true);
                exButton.BuffCalled += OnBuffCalled;
            }
            else
            {
                exButton.UpdateCount(buffCount);

                if (!allowRemoveButtons || buffCount > 0)
                    continue;

                // Unsubscribing before destroying stops the viewer from handling clicks raised by
                // a button that is being removed.
                exButton.BuffCalled -= OnBuffCalled;
                buffButtons.Remove(exButton);
                Destroy(exButton.gameObject);
            }
        }
    }
    private void BalloonSpawn(BuffButton button)
    {
        if (lastClickedButtonForBalloon == button)
            return;

        string text = LocalizationManager.Instance.Get("buff.description." + button.Type);

        // For ImprovedGenerator the localized text is filled by string.Format, with the rounded
        // rank value as {0} and the water drop amount as {1}.
        if (button.Type == BuffManager.Type.ImprovedGenerator)
        {
            float valueForText = BuffManager.Instance.GetBuffRankDependentValue(BuffManager.Type.ImprovedGenerator, BuffManager.RankDependentType.Value);
            var buffAmount = BattleParams.Instance.WaterBuffDropAmount;
            text = string.Format(text, Mathf.RoundToInt(valueForText), buffAmount);
        }

        currentBalloon = MapController.Instance.BalloonMsgManager.SpawnBalloon(text, button.transform, Corners.CornerType.top, true, button.BottomBalloonOffset);
        lastClickedButtonForBalloon = button;
        // BalloonClose unsubscribes before it closes, so this handler only runs for closes started
        // elsewhere, such as on the balloon itself.
        currentBalloon.Closed += OnCurrentBalloonClosedByClick;
    }
    private void OnCurrentBalloonClosedByClick()
    {
        if (currentBalloon == null)
            throw new Exception("Haven't ballon to close in enter the battle");

        currentBalloon.Closed -= OnCurrentBalloonClosedByClick;
        currentBalloon = null;
        lastClickedButtonForBalloon = null;
    }
    public void BalloonClose()
    {
        if (currentBalloon == null)
            return;

        // Removing the handler before Close keeps OnCurrentBalloonClosedByClick from running for
        // this close as well.
        currentBalloon.Closed -= OnCurrentBalloonClosedByClick;
        currentBalloon.Close();
        currentBalloon = null;
        lastClickedButtonForBalloon = null;
    }
    private void OnBuffCalled(BuffButton button)
    {
        // Listeners hear every click, even when balloons are off or the same button is clicked
        // twice.
        BuffCalled(button);

        if (!ShowBalloons)
            return;

        if (lastClickedButtonForBalloon == button)
            return;

        // The balloon of any other button is closed before the new one opens, so at most one
        // balloon is shown.
        BalloonClose();
        BalloonSpawn(button);
    }
}
