// Stand-in for UnityEngine.Collider, BoxCollider, SphereCollider and CapsuleCollider (Unity engine): shapes in the world
// whose overlaps the physics step turns into OnTriggerEnter messages (see PhysicsTriggers).
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		// The world box around the shape.
		public Bounds bounds
		{
			// Computed even when the collider is disabled; Unity gives an empty box then.
			get
			{
				Vector3 min, max;
				WorldBox(out min, out max);
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		internal virtual void WorldBox(out Vector3 min, out Vector3 max)
		{
			min = max = transform.position;
		}

		// The shape as a segment swept by a radius (spheres and capsules); false for boxes.
		internal virtual bool WorldSegment(out Vector3 p0, out Vector3 p1, out float radius)
		{
			p0 = p1 = transform.position;
			radius = 0f;
			return true;
		}

		internal static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		// Axis-aligned: the box's rotation is not taken into account.
		internal override void WorldBox(out Vector3 min, out Vector3 max)
		{
			Vector3 c = transform.TransformPoint(center);
			Vector3 half = Abs(Vector3.Scale(size, transform.lossyScale)) * 0.5f;
			min = c - half;
			max = c + half;
		}

		internal override bool WorldSegment(out Vector3 p0, out Vector3 p1, out float radius)
		{
			base.WorldSegment(out p0, out p1, out radius);
			return false;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override bool WorldSegment(out Vector3 p0, out Vector3 p1, out float r)
		{
			Vector3 s = Abs(transform.lossyScale);
			p0 = p1 = transform.TransformPoint(center);
			r = radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z));
			return true;
		}

		internal override void WorldBox(out Vector3 min, out Vector3 max)
		{
			Vector3 p0, p1;
			float r;
			WorldSegment(out p0, out p1, out r);
			min = p0 - Vector3.one * r;
			max = p0 + Vector3.one * r;
		}
	}

	// Along the object's up axis. Its size is prefab data (a bundle's inventory sets m_Radius and m_Height).
	public class CapsuleCollider : Collider
	{
		[SerializeField] private float m_Radius = 0.5f;
		[SerializeField] private float m_Height = 2f;

		public Vector3 center { get; set; }
		public float radius { get { return m_Radius; } set { m_Radius = value; } }
		public float height { get { return m_Height; } set { m_Height = value; } }

		internal override bool WorldSegment(out Vector3 p0, out Vector3 p1, out float r)
		{
			Vector3 s = Abs(transform.lossyScale);
			Vector3 c = transform.TransformPoint(center);
			r = radius * Mathf.Max(s.x, s.z);
			float half = Mathf.Max(height * s.y * 0.5f - r, 0f);
			Vector3 up = transform.up;
			p0 = c - up * half;
			p1 = c + up * half;
			return true;
		}

		internal override void WorldBox(out Vector3 min, out Vector3 max)
		{
			Vector3 p0, p1;
			float r;
			WorldSegment(out p0, out p1, out r);
			min = new Vector3(Mathf.Min(p0.x, p1.x), Mathf.Min(p0.y, p1.y), Mathf.Min(p0.z, p1.z)) - Vector3.one * r;
			max = new Vector3(Mathf.Max(p0.x, p1.x), Mathf.Max(p0.y, p1.y), Mathf.Max(p0.z, p1.z)) + Vector3.one * r;
		}
	}
}
