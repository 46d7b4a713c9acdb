// Stand-in for DOTween's value plugins: unclamped interpolation of the value types the game tweens.
using System;
using UnityEngine;

namespace DG.Tweening
{
    internal static class Lerps
    {
        public static float Float(float a, float b, float t) { return a + (b - a) * t; }

        public static int Int(int a, int b, float t) { return (int)Math.Round(a + (double)(b - a) * t); }

        public static Vector2 Vector2(Vector2 a, Vector2 b, float t)
        {
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        public static Vector3 Vector3(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public static Color Color(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public static float Snap(float v, bool snapping) { return snapping ? (float)Math.Round(v) : v; }
    }
}
