/*
 * Extension methods change only the alpha of a UI Graphic's or a SpriteRenderer's colour.
 */
using UnityEngine;
using UnityEngine.UI;

public static class GraphicExtensions
{
    public static void SetAlpha(this Graphic graphic, float alpha)
    {
        // Color is a struct, so the edited copy must be assigned back to take effect.
        Color color = graphic.color;
        color.a = alpha;
        graphic.color = color;
    }

    public static void SetAlpha(this SpriteRenderer renderer, float alpha)
    {
        Color color = renderer.color;
        color.a = alpha;
        renderer.color = color;
    }
}
