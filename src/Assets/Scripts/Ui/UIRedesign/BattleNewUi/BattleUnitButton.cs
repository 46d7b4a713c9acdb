/*
 * Battle button whose normal and pressed sprites are chosen by its Type, and which re-raises
 * button clicks as Clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleUnitButton : MonoBehaviour
{
    public event System.Action Clicked = () => { };

    [SerializeField]
    private SpriteHolder holder;

    [SerializeField]
    private Button button;

    public void Init(BattleUnitButton.Type buttonType)
    {
        var normalSprite = holder.GetSprite(buttonType.ToString());
        // Sprite names come from the enum name, e.g. Grenade and GrenadeTap.
        var pressedSprite = holder.GetSprite(buttonType.ToString() + "Tap");

        button.targetGraphic.gameObject.GetComponent<Image>().sprite = normalSprite;
        // SpriteState is a struct, so it is copied, changed and assigned back for the change to
        // take effect.
        var spriteState = button.spriteState;
        spriteState.pressedSprite = pressedSprite;
        button.spriteState = spriteState;

        button.onClick.AddListener(OnButtonClicked);
    }

    private void OnButtonClicked()
    {
        Clicked();
    }

    public void Toggle(bool active)
    {
        gameObject.SetActive(active);
    }

    public enum Type
    {
        None,
        Grenade
    }
}
