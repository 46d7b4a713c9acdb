/*
 * Parents a RectTransform under a GridLayoutGroupReverse and moves it in sibling order to just
 * after the children that fill complete rows. Children that DestroyListener reports as
 * destroy-called are ignored at every step.
 */
using UnityEngine;

public static class GridLayoutGroupExtensions
{
    public static void AddChildRenderOrderRightToLeft(this GridLayoutGroupReverse group, RectTransform t)
    {
        Transform transform = group.transform;
        // Alive children are counted before t is parented, so t itself is not included in the
        // count.
        int aliveCount = 0;
        foreach (Transform child in transform)
        {
            if (!DestroyListener.IsDestroyCalled(child.gameObject))
            {
                aliveCount++;
            }
        }
        t.SetParent(transform, worldPositionStays: false);
        // For example, with constraintCount 3 and 7 alive children, fullRows is 2, so t goes right
        // after the 6th alive child.
        int fullRows = aliveCount / group.constraintCount;
        int realSibling = GetRealSibling(transform, fullRows * group.constraintCount);
        t.SetSiblingIndex(realSibling);
    }

    private static int GetRealSibling(Transform t, int indexExceptDeleted)
    {
        if (indexExceptDeleted == 0)
        {
            return 0;
        }
        int aliveCount = 0;
        for (int i = 0; i < t.childCount; i++)
        {
            if (!DestroyListener.IsDestroyCalled(t.GetChild(i).gameObject))
            {
                aliveCount++;
                if (aliveCount == indexExceptDeleted)
                {
                    // The position after the matching alive child, so destroyed children before it
                    // are skipped.
                    return i + 1;
                }
            }
        }
        return aliveCount;
    }
}
