using UnityEngine;
using UnityEngine.UI;

// The frame of a speech balloon and its arrow. The balloon's content group is placed at the point the arrow
// points at; the corner type says on which side of the frame the arrow is, so the frame hangs off that point
// on the other side (bottom: the balloon stands above the point).
public class Corners : MonoBehaviour
{
    public enum CornerType
    {
        left,
        right,
        top,
        bottom,
    }

    [SerializeField]
    private RectTransform arrow;

    private CornerType cornerType;

    // flipX / flipY mirror the arrow's sprite.
    public void Init(CornerType cornerType, HorizontalLayoutGroup content, bool flipX, bool flipY)
    {
        this.cornerType = cornerType;

        Vector2 side = GetSidePoint(cornerType);
        ((RectTransform)content.transform).pivot = side;
        content.childAlignment = GetAlignment(cornerType);

        arrow.anchorMin = side;
        arrow.anchorMax = side;
        // the arrow sticks out of the frame's side
        arrow.pivot = Vector2.one - side;
        arrow.localScale = new Vector3(flipX ? -1f : 1f, flipY ? -1f : 1f, 1f);

        SetAnchoredOffset(Vector2.zero);
    }

    // Moves the arrow along its side (when the balloon was moved to stay on screen, the arrow keeps
    // pointing at the same place).
    public void SetAnchoredOffset(Vector2 offset)
    {
        bool isHorizontalSide = cornerType == CornerType.top || cornerType == CornerType.bottom;
        arrow.anchoredPosition = isHorizontalSide ? new Vector2(offset.x, 0f) : new Vector2(0f, offset.y);
    }

    // The middle of the side the arrow is on, in the frame's normalized coordinates.
    private static Vector2 GetSidePoint(CornerType cornerType)
    {
        switch (cornerType)
        {
            case CornerType.left:
                return new Vector2(0f, 0.5f);
            case CornerType.right:
                return new Vector2(1f, 0.5f);
            case CornerType.top:
                return new Vector2(0.5f, 1f);
            default:
                return new Vector2(0.5f, 0f);
        }
    }

    private static TextAnchor GetAlignment(CornerType cornerType)
    {
        switch (cornerType)
        {
            case CornerType.left:
                return TextAnchor.MiddleLeft;
            case CornerType.right:
                return TextAnchor.MiddleRight;
            case CornerType.top:
                return TextAnchor.UpperCenter;
            default:
                return TextAnchor.LowerCenter;
        }
    }
}
