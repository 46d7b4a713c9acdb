using UnityEngine;

public static class GridLayoutGroupExtensions
{
    public static void AddChildRenderOrderRightToLeft(this GridLayoutGroupReverse group, RectTransform t)
    {
        Transform transform = group.transform;
        int num = 0;
        foreach (Transform item in transform)
        {
            if (!DestroyListener.IsDestroyCalled(item.gameObject))
            {
                num++;
            }
        }
        t.SetParent(transform, worldPositionStays: false);
        int num2 = num / group.constraintCount;
        int realSibling = GetRealSibling(transform, num2 * group.constraintCount);
        t.SetSiblingIndex(realSibling);
    }

    private static int GetRealSibling(Transform t, int indexExceptDeleted)
    {
        if (indexExceptDeleted == 0)
        {
            return 0;
        }
        int num = 0;
        for (int i = 0; i < t.childCount; i++)
        {
            if (!DestroyListener.IsDestroyCalled(t.GetChild(i).gameObject))
            {
                num++;
                if (num == indexExceptDeleted)
                {
                    return i + 1;
                }
            }
        }
        return num;
    }
}
