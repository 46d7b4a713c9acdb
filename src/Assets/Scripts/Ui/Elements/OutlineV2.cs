using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The outline drawn around a text (TextV2) in its effect color; a change of color redraws the text.
public class OutlineV2 : UIBehaviour
{
    [SerializeField]
    private Color effectColor = new Color(0f, 0f, 0f, 0.5f);

    public Color EffectColor
    {
        get { return effectColor; }
        set
        {
            if (effectColor == value)
            {
                return;
            }
            effectColor = value;
            RedrawGraphic();
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        RedrawGraphic();
    }

    protected override void OnDisable()
    {
        RedrawGraphic();
        base.OnDisable();
    }

    private void RedrawGraphic()
    {
        var graphic = GetComponent<Graphic>();
        if (graphic != null)
        {
            graphic.SetVerticesDirty();
        }
    }
}
