// Stand-in for UnityEngine.Transform (Unity engine): the parent-child tree and positions of a GameObject.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform() { }

        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        internal Quaternion localRot = new Quaternion(0f, 0f, 0f, 1f);
        internal Vector3 localScl = new Vector3(1f, 1f, 1f);

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentTransform) return;
            for (Transform p = parent; p != null; p = p.parentTransform)
                if (p == this) { Debug.LogError("SetParent: a transform can't be its own ancestor"); return; }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            Engine.Reparent(this, parent);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = parentTransform == null ? new Vector3(1f, 1f, 1f) : parentTransform.lossyScale;
                localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform found = null;
                foreach (Transform c in current.children)
                    if (c.gameObject.name == part) { found = c; break; }
                if (found == null) return null;
                current = found;
            }
            return current;
        }

        public int GetSiblingIndex()
        {
            return parentTransform != null ? parentTransform.children.IndexOf(this) : Engine.roots.IndexOf(gameObject);
        }

        public void SetSiblingIndex(int index)
        {
            if (parentTransform != null) MoveTo(parentTransform.children, this, index);
            else if (Engine.roots.Contains(gameObject)) MoveTo(Engine.roots, gameObject, index);
        }

        private static void MoveTo<T>(List<T> list, T item, int index)
        {
            list.Remove(item);
            if (index < 0) index = 0;
            if (index > list.Count) index = list.Count;
            list.Insert(index, item);
        }

        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }

        // Local position as stored; RectTransform derives it from its anchors.
        internal virtual Vector3 GetLocalPosition() { return localPos; }
        internal virtual void SetLocalPosition(Vector3 value) { localPos = value; }

        public Vector3 localPosition
        {
            get { return GetLocalPosition(); }
            set { SetLocalPosition(value); }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRot : Mul(parentTransform.rotation, localRot); }
            set { localRot = parentTransform == null ? value : Mul(Inverse(parentTransform.rotation), value); }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; }
        }

        /// <summary>
        /// Multiplies the local scales of the chain component by component and ignores rotation,
        /// unlike Unity, whose value also accounts for rotated parents with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                if (parentTransform == null) return localScl;
                Vector3 p = parentTransform.lossyScale;
                return new Vector3(p.x * localScl.x, p.y * localScl.y, p.z * localScl.z);
            }
        }

        // For the engine's own parts (colliders).
        internal Vector3 up { get { return Rotate(rotation, new Vector3(0f, 1f, 0f)); } }

        public void Rotate(Vector3 eulers) { localRot = Mul(localRot, Euler(eulers.x, eulers.y, eulers.z)); }

        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRot = Mul(localRot, q);
            else rotation = Mul(q, rotation);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 s = new Vector3(p.x * localScl.x, p.y * localScl.y, p.z * localScl.z);
            Vector3 r = Rotate(localRot, s);
            Vector3 lp = localPosition;
            Vector3 v = new Vector3(lp.x + r.x, lp.y + r.y, lp.z + r.z);
            return parentTransform == null ? v : parentTransform.TransformPoint(v);
        }

        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            Vector3 lp = localPosition;
            Vector3 r = Rotate(Inverse(localRot), new Vector3(v.x - lp.x, v.y - lp.y, v.z - lp.z));
            return new Vector3(Div(r.x, localScl.x), Div(r.y, localScl.y), Div(r.z, localScl.z));
        }

        private static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        // Quaternion arithmetic kept here so the tree does not depend on the math types' operators.
        internal static Quaternion Mul(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        internal static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n == 0f) return new Quaternion(0f, 0f, 0f, 1f);
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        internal static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            if (q.x == 0f && q.y == 0f && q.z == 0f) return v;
            float tx = 2f * (q.y * v.z - q.z * v.y);
            float ty = 2f * (q.z * v.x - q.x * v.z);
            float tz = 2f * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + (q.y * tz - q.z * ty),
                v.y + q.w * ty + (q.z * tx - q.x * tz),
                v.z + q.w * tz + (q.x * ty - q.y * tx));
        }

        internal static Quaternion AngleAxis(float degrees, Vector3 axis)
        {
            float len = (float)System.Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            if (len == 0f) return new Quaternion(0f, 0f, 0f, 1f);
            double half = degrees * System.Math.PI / 360.0;
            float s = (float)System.Math.Sin(half) / len;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)System.Math.Cos(half));
        }

        // Unity's order: around z, then x, then y.
        internal static Quaternion Euler(float x, float y, float z)
        {
            Quaternion qx = AngleAxis(x, new Vector3(1f, 0f, 0f));
            Quaternion qy = AngleAxis(y, new Vector3(0f, 1f, 0f));
            Quaternion qz = AngleAxis(z, new Vector3(0f, 0f, 1f));
            return Mul(qy, Mul(qx, qz));
        }
    }

    public enum Space
    {
        World = 0,
        Self = 1
    }
}
