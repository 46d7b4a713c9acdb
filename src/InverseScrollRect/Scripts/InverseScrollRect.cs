using UnityEngine;
using UnityEngine.UI;

// The scroll rect behind the map and battle cameras (the camera moves the other way than the content):
// its content can be pulled past its edges only as far as the elastic clamped zone on each axis
// (0 on an axis: the scroll rect's own elastic pull).
public class InverseScrollRect : ScrollRect
{
    public Vector2 elasticClampedZoneSize;

    private readonly Vector3[] corners = new Vector3[4];

    protected override void SetContentAnchoredPosition(Vector2 position)
    {
        if (content != null && viewRect != null)
        {
            position += GetOffsetIntoZone(position);
        }
        base.SetContentAnchoredPosition(position);
    }

    // How far the content at the position has to move to stay within the zone past the view's edges.
    private Vector2 GetOffsetIntoZone(Vector2 position)
    {
        Rect view = viewRect.rect;
        Vector2 viewMin = view.min;
        Vector2 viewMax = view.max;

        content.GetWorldCorners(corners);
        Vector2 contentMin = viewRect.InverseTransformPoint(corners[0]);
        Vector2 contentMax = viewRect.InverseTransformPoint(corners[2]);
        Vector2 move = position - content.anchoredPosition;
        contentMin += move;
        contentMax += move;

        Vector2 offset = Vector2.zero;
        for (int axis = 0; axis < 2; axis++)
        {
            float zone = elasticClampedZoneSize[axis];
            if (zone <= 0f)
            {
                continue;
            }

            if (contentMin[axis] > viewMin[axis] + zone)
            {
                offset[axis] = viewMin[axis] + zone - contentMin[axis];
            }
            else if (contentMax[axis] < viewMax[axis] - zone)
            {
                offset[axis] = viewMax[axis] - zone - contentMax[axis];
            }
        }
        return offset;
    }
}
