/*
 * Returns the signed overlap length of two segments; for example [0,5] and [3,8] give 2, and [0,2]
 * and [4,6] give −2.
 */
using UnityEngine;

public static class UnitMath
{
	public static float GetIntersectionSizeOf2Segments(float seg1left, float seg1right, float seg2left, float seg2right)
	{
		var seg3left = Mathf.Max(seg1left, seg2left);
		var seg3right = Mathf.Min(seg1right, seg2right);
		var overlaps = seg3right - seg3left;
		return overlaps;
	}
}
