/*
 * Chainable Transform and RectTransform extensions that change one axis of local position,
 * anchored position or size delta and keep the other axes. Each copies the struct, edits one field
 * and assigns it back, because the property returns a copy. Each returns the same transform so
 * calls can be chained.
 */
using UnityEngine;

public static class TransformExtensions {
    public static Transform SetLocalX(this Transform t, float x) {
        Vector3 position = t.localPosition;
        position.x = x;
        t.localPosition = position;
        return t;
    }

    public static Transform SetLocalY(this Transform t, float y) {
        Vector3 position = t.localPosition;
        position.y = y;
        t.localPosition = position;
        return t;
    }

    public static Transform SetLocalZ(this Transform t, float z) {
        Vector3 position = t.localPosition;
        position.z = z;
        t.localPosition = position;
        return t;
    }

    public static RectTransform SetAnchoredPosX(this RectTransform t, float x) {
        Vector2 pos = t.anchoredPosition;
        pos.x = x;
        t.anchoredPosition = pos;
        return t;
    }

    public static RectTransform SetAnchoredPosY(this RectTransform t, float y) {
        Vector2 pos = t.anchoredPosition;
        pos.y = y;
        t.anchoredPosition = pos;
        return t;
    }

    public static RectTransform SetSizeDeltaX(this RectTransform t, float x) {
        Vector2 size = t.sizeDelta;
        size.x = x;
        t.sizeDelta = size;
        return t;
    }

    public static RectTransform SetSizeDeltaY(this RectTransform t, float y) {
        Vector2 size = t.sizeDelta;
        size.y = y;
        t.sizeDelta = size;
        return t;
    }

    /// <summary>
    /// Puts both anchors and the pivot at the parent's bottom-left corner with zero size, so
    /// anchoredPosition and sizeDelta then act as a plain offset and size from that corner.
    /// </summary>
    public static RectTransform Init(this RectTransform t) {
        t.anchorMin = Vector2.zero;
        t.anchorMax = Vector2.zero;
        t.pivot = Vector2.zero;
        t.sizeDelta = Vector2.zero;
        return t;
    }
}
