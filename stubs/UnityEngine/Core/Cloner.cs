// Stand-in for Unity's Object.Instantiate (Unity engine): deep copy of an object tree, fields copied as the serializer
// would, references inside the copied tree pointing at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        /// <summary>
        /// Plain objects nested more than ten levels deep are left uncopied here, much as Unity's
        /// serializer stops at a depth limit of 10.
        /// </summary>
        private const int MaxDepth = 10;

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject;
            if (source == null && original is Component) source = ((Component)original).gameObject;
            if (source == null) return CloneAsset(original);

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Engine.BeginBatch();
            try
            {
                // A prefab made in this batch is copied with its data complete, as Unity's asset is: its filling comes first.
                FillPending(source);
                GameObject copy;
                using (Engine.AssetScope()) copy = CloneTree(source, map);
                copy.name = source.name + "(Clone)";
                copy.filledFor = null;
                foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
                    if (pair.Key is Component && !(pair.Key is Transform))
                        CopyFields(pair.Key, pair.Value, ((Component)pair.Key).GetType(), map, 0);
                Transform t = copy.transformComponent;
                if (position.HasValue)
                {
                    Engine.Place(copy, parent, true);
                    t.position = position.Value;
                    t.rotation = rotation.Value;
                }
                else Engine.Place(copy, parent, worldSpace);
                return (Object)map[original];
            }
            finally { Engine.EndBatch(); }
        }

        // A picture of the active objects under a parent (but one): copies made as assets, never woken, a copy's references
        // inside the copied trees pointing at the copies.
        internal static GameObject Picture(string name, Transform parent, Transform except)
        {
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Engine.BeginBatch();
            try
            {
                GameObject picture;
                using (Engine.AssetScope())
                {
                    picture = new GameObject(name, typeof(RectTransform));
                    foreach (Transform child in parent.children)
                    {
                        if (child == except || !child.gameObject.activeInHierarchy) continue;
                        GameObject copy = CloneTree(child.gameObject, map);
                        copy.transformComponent.parentTransform = picture.transformComponent;
                        picture.transformComponent.children.Add(copy.transformComponent);
                        copy.isAsset = false;
                    }
                }
                foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
                    if (pair.Key is Component && !(pair.Key is Transform))
                        CopyFields(pair.Key, pair.Value, ((Component)pair.Key).GetType(), map, 0);
                return picture;
            }
            finally { Engine.EndBatch(); }
        }

        private static void FillPending(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c.needsFill && !c.isDestroyed) { c.needsFill = false; Filler.Fill(c); }
            foreach (Transform child in go.transformComponent.children.ToArray()) FillPending(child.gameObject);
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            bool rect = source.transformComponent is RectTransform;
            GameObject copy = rect ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            map[source] = copy;
            copy.activeSelfFlag = source.activeSelfFlag;
            copy.layer = source.layer;
            copy.filledFor = source.filledFor;
            Transform st = source.transformComponent, ct = copy.transformComponent;
            map[st] = ct;
            CopyFields(st, ct, st.GetType(), map, 0);
            foreach (Component c in source.components)
            {
                if (c is Transform || c.isDestroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                Behaviour b = c as Behaviour;
                if (b != null) ((Behaviour)cc).enabledFlag = b.enabledFlag;
                Engine.AttachComponent(copy, cc, false);
                map[c] = cc;
            }
            foreach (Transform child in st.children)
            {
                GameObject cchild = CloneTree(child.gameObject, map);
                cchild.transformComponent.parentTransform = ct;
                ct.children.Add(cchild.transformComponent);
                cchild.isAsset = false;
            }
            return copy;
        }

        private static Object CloneAsset(Object original)
        {
            Object copy;
            if (original is ScriptableObject)
            {
                copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, original.GetType(), new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
                Messages.Send(copy, "Awake");
                Messages.Send(copy, "OnEnable");
            }
            else copy = original.ShallowCopy();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        internal static void CopyFields(object source, object target, Type type, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedData.Copied(type))
            {
                if (f.DeclaringType == typeof(Transform) && (f.Name == "parentTransform" || f.Name == "children")) continue;
                object value = f.GetValue(source);
                object copied;
                if (TryCopy(value, map, depth, out copied)) f.SetValue(target, copied);
            }
        }

        private static bool TryCopy(object value, Dictionary<object, object> map, int depth, out object copy)
        {
            copy = value;
            if (value == null) return true;
            Type t = value.GetType();
            Object obj = value as Object;
            if (obj != null)
            {
                object mapped;
                if (map.TryGetValue(obj, out mapped)) copy = mapped;
                return true;
            }
            if (t.IsPrimitive || t.IsEnum || value is string) return true;
            if (value is Delegate) return false;
            if (depth >= MaxDepth) return false;
            Array array = value as Array;
            if (array != null)
            {
                if (array.Rank != 1) return false;
                Array a = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object e;
                    if (TryCopy(array.GetValue(i), map, depth + 1, out e)) a.SetValue(e, i);
                }
                copy = a;
                return true;
            }
            if (SerializedData.IsList(t))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    object e;
                    if (TryCopy(item, map, depth + 1, out e)) list.Add(e);
                }
                copy = list;
                return true;
            }
            if (!SerializedData.IsEngineType(t) && !(t.IsSerializable && SerializedData.IsSerializable(t, 0)))
                return t.IsValueType;
            if (t.IsValueType && SerializedData.IsEngineType(t)) return true;
            object c = New(t);
            if (c == null) return false;
            CopyFields(value, c, t, map, depth + 1);
            copy = c;
            return true;
        }

        internal static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }
    }
}
