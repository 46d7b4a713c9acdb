/*
 * Shows one unit ability as a toggle button with idle and pressed icons, and opens a description
 * balloon when the toggle turns on. Init loads the description and both sprites and subscribes to
 * the toggle. RequestCloseBalloons lets the owner close the balloons of sibling buttons before a
 * new one opens.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UnitAbilityButton : MonoBehaviour
{
    [SerializeField]
    private SpriteHolder icons;

    [SerializeField]
    private Toggle button;

    [SerializeField]
    private Image buttonImage;

    [SerializeField]
    private Image buttonImageTap;

    private string description;
    private BalloonMessage balloonInfoMessage;
    private Sprite sprite;
    private Sprite spriteTap;
    public event Action RequestCloseBalloons = () => { };

    public void Init(UnitAbilitiesManager.AbilityId ability)
    {
        description = UnitAbilitiesManager.Instance.GetDescription(ability);
        sprite = icons.GetSprite(UnitAbilitiesManager.Instance.GetSpriteHolderKey(ability, isButtonPressed: false));
        spriteTap = icons.GetSprite(UnitAbilitiesManager.Instance.GetSpriteHolderKey(ability, isButtonPressed: true));

        buttonImage.sprite = sprite;
        buttonImage.SetNativeSize();
        buttonImageTap.sprite = spriteTap;
        buttonImageTap.SetNativeSize();

        button.onValueChanged.AddListener(OnButtonInfoValueChanged);
    }

    private void OnButtonInfoValueChanged(bool isOn)
    {
        // A new balloon opens only when none is held and the toggle has just turned on; turning
        // the toggle off only asks the owner to close balloons.
        if (balloonInfoMessage == null && isOn)
        {
            RequestCloseBalloons();
            balloonInfoMessage = MapController.Instance.BalloonMsgManager.SpawnBalloon(description, button.transform, Corners.CornerType.bottom, true, 3f);
            balloonInfoMessage.SetTextAlignment(TextAnchor.MiddleCenter);
            // Unchecking the toggle when the balloon closes keeps the toggle and the balloon in
            // step.
            balloonInfoMessage.Closed += () => button.isOn = false;
        }
        else if (!isOn)
        {
            RequestCloseBalloons();
        }
    }

    public void CloseBalloonInfoMessage()
    {
        if (balloonInfoMessage != null)
        {
            balloonInfoMessage.Close();
            balloonInfoMessage = null;
        }
    }
}
