/*
 * Every frame, and in edit mode too, sets the local position to (0, (worldZ - fixedZ) * 0.5, 0).
 * Depth thus becomes a vertical sprite shift measured from a set baseline. With world z 30 and
 * fixedZ 10, the local y is 10.
 */
using UnityEngine;
using UnityEngine.Serialization;

[ExecuteInEditMode]
public class ApplyFixedSpriteOffsetY : MonoBehaviour {
    public const float Coef = 0.5f;

    [SerializeField]
    [FormerlySerializedAs("FixedZ")]
    private float fixedZ = 0.0f;

    private void Start() {
        ApplyOffsetY();
    }

    private void LateUpdate() {
        ApplyOffsetY();
    }

    private void ApplyOffsetY() {
        float z = this.transform.position.z;
        Vector3 offset = new Vector3(0, Get(z - this.fixedZ), 0);
        this.transform.localPosition = offset;
    }

    public static float Get(float z) {
        return z * Coef;
    }
}
