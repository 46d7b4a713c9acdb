// Stand-in for Unity's physics step (Unity engine): after each FixedUpdate the engine calls Step, which finds the
// colliders of live, active objects that began to overlap and sends OnTriggerEnter(Collider other) to the scripts of
// both objects, as Unity does for trigger colliders (the only physics message the game's scripts handle); and Physics,
// the project's layer collision matrix: layers set to ignore each other never touch.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Physics
	{
		private static readonly HashSet<int> ignored = new HashSet<int>();

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			if (ignore) { ignored.Add(layer1 * 32 + layer2); ignored.Add(layer2 * 32 + layer1); }
			else { ignored.Remove(layer1 * 32 + layer2); ignored.Remove(layer2 * 32 + layer1); }
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return ignored.Contains(layer1 * 32 + layer2); }
	}

	internal static class PhysicsTriggers
	{
		private static HashSet<long> touching = new HashSet<long>();
		private static readonly Dictionary<Type, MethodInfo> handlers = new Dictionary<Type, MethodInfo>();

		internal static void Step()
		{
			List<Collider> colliders = new List<Collider>();
			foreach (GameObject go in Engine.LiveObjects())
				if (go.activeInHierarchy)
					foreach (Collider c in go.GetComponents<Collider>())
						if (c.enabled) colliders.Add(c);

			HashSet<long> now = new HashSet<long>();
			List<KeyValuePair<Collider, Collider>> entered = new List<KeyValuePair<Collider, Collider>>();
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					// Any two overlapping enabled colliders count here, with no isTrigger or
					// Rigidbody check, unlike Unity, which sends OnTriggerEnter only when one
					// collider is a trigger and one of them has a Rigidbody.
					if (a.gameObject == b.gameObject || Physics.GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || !Overlap(a, b)) continue;
					long key = Key(a, b);
					now.Add(key);
					if (!touching.Contains(key)) entered.Add(new KeyValuePair<Collider, Collider>(a, b));
				}
			touching = now;

			foreach (KeyValuePair<Collider, Collider> pair in entered)
			{
				Send(pair.Key, pair.Value);
				Send(pair.Value, pair.Key);
			}
		}

		private static long Key(Collider a, Collider b)
		{
			long x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? (x << 32) | (uint)y : (y << 32) | (uint)x;
		}

		// OnTriggerEnter goes to every script of the collider's object, enabled or not, as in Unity.
		private static void Send(Collider self, Collider other)
		{
			if (self == null || other == null || self.gameObject == null) return;
			// Only the scripts on the collider's own object get the message, unlike Unity, which
			// also sends it to the object of the Rigidbody the collider belongs to.
			foreach (MonoBehaviour script in self.gameObject.GetComponents<MonoBehaviour>())
			{
				MethodInfo m = Handler(script.GetType());
				if (m == null) continue;
				try { m.Invoke(script, new object[] { other }); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			}
		}

		private static MethodInfo Handler(Type type)
		{
			MethodInfo m;
			if (handlers.TryGetValue(type, out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
					null, new[] { typeof(Collider) }, null);
			handlers[type] = m;
			return m;
		}

		private static bool Overlap(Collider a, Collider b)
		{
			Vector3 aMin, aMax, bMin, bMax;
			a.WorldBox(out aMin, out aMax);
			b.WorldBox(out bMin, out bMax);
			if (aMin.x > bMax.x || bMin.x > aMax.x || aMin.y > bMax.y || bMin.y > aMax.y || aMin.z > bMax.z || bMin.z > aMax.z)
				return false;

			Vector3 a0, a1, b0, b1;
			float ar, br;
			bool aRound = a.WorldSegment(out a0, out a1, out ar);
			bool bRound = b.WorldSegment(out b0, out b1, out br);
			if (!aRound && !bRound) return true;
			if (aRound && bRound) return SegmentSegment(a0, a1, b0, b1) <= ar + br;
			if (aRound) return SegmentBox(a0, a1, bMin, bMax) <= ar;
			return SegmentBox(b0, b1, aMin, aMax) <= br;
		}

		private static Vector3 Lerp(Vector3 p0, Vector3 p1, float t) { return p0 + (p1 - p0) * t; }

		private static float PointBox(Vector3 p, Vector3 min, Vector3 max)
		{
			Vector3 q = new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
			return (p - q).magnitude;
		}

		// The distance is convex along the segment: a ternary search finds its least value.
		private static float SegmentBox(Vector3 p0, Vector3 p1, Vector3 min, Vector3 max)
		{
			float lo = 0f, hi = 1f;
			for (int i = 0; i < 40; i++)
			{
				float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
				if (PointBox(Lerp(p0, p1, m1), min, max) <= PointBox(Lerp(p0, p1, m2), min, max)) hi = m2; else lo = m1;
			}
			return PointBox(Lerp(p0, p1, (lo + hi) / 2f), min, max);
		}

		private static float PointSegment(Vector3 p, Vector3 s0, Vector3 s1)
		{
			Vector3 d = s1 - s0;
			float len2 = Vector3.Dot(d, d);
			float t = len2 == 0f ? 0f : Mathf.Clamp01(Vector3.Dot(p - s0, d) / len2);
			return (p - Lerp(s0, s1, t)).magnitude;
		}

		private static float SegmentSegment(Vector3 a0, Vector3 a1, Vector3 b0, Vector3 b1)
		{
			float lo = 0f, hi = 1f;
			for (int i = 0; i < 40; i++)
			{
				float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
				if (PointSegment(Lerp(a0, a1, m1), b0, b1) <= PointSegment(Lerp(a0, a1, m2), b0, b1)) hi = m2; else lo = m1;
			}
			return PointSegment(Lerp(a0, a1, (lo + hi) / 2f), b0, b1);
		}
	}
}
