/*
 * Quarter-turn rotations: (1, 0) becomes (0, -1) clockwise and (0, 1) counterclockwise.
 */
using UnityEngine;

public static class VectorExtensions {
    public static Vector2 Rotate90DegreesClockwise(this Vector2 vector) {
        return new Vector2(vector.y, -vector.x);
    }

    public static Vector2 Rotate90DegreesCounterclockwise(this Vector2 vector) {
        return new Vector2(-vector.y, vector.x);
    }
}
