/*
 * Every frame, and in edit mode too, sets the local position to (0, worldZ * 0.5, 0), so depth
 * becomes a vertical sprite offset. The static Vector3 overload projects a point in the same way.
 * (3, 7, 10) becomes (3, 5, 0), and the original y is dropped.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ApplySpriteOffsetY : MonoBehaviour {
    public const float Coef = 0.5f;

    private void Start() {
        this.ApplyOffsetY();
    }

    private void LateUpdate() {
        this.ApplyOffsetY();
    }

    public void ApplyOffsetY() {
        float z = this.transform.position.z;
        Vector3 offset = new Vector3(0, Get(z), 0);
        this.transform.localPosition = offset;
    }

    public static float Get(float z) {
        return z * Coef;
    }

    public static Vector3 Get(Vector3 original) {
        original.y = Get(original.z);
        original.z = 0;
        return original;
    }
}
