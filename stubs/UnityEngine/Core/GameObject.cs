// Stand-in for UnityEngine.GameObject (Unity engine): an object of the scene tree holding components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal bool activeSelfFlag = true;
        // Where the object lives: an asset (prefab, detached) is in no scene and never live.
        internal bool isAsset;
        internal bool dontDestroyOnLoad;
        internal int sceneHandle;
        // Set on objects the engine made to fill a serialized field: the field's name.
        internal string filledFor;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = false;
            if (components != null)
                foreach (Type t in components) if (t == typeof(RectTransform)) rect = true;
            Engine.BeginBatch();
            try
            {
                Engine.RegisterNewObject(this);
                transformComponent = rect ? new RectTransform() : new Transform();
                Engine.AttachComponent(this, transformComponent, false);
                if (components != null)
                    foreach (Type t in components)
                        if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
            finally { Engine.EndBatch(); }
        }

        public Transform transform { get { return transformComponent; } }

        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and reports an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }

        // For the engine's own parts (Camera.main looks for the "MainCamera" tag).
        internal string tag = "Untagged";

        /// <summary>
        /// The strings are compared directly, so a tag that is not defined just gives false here,
        /// unlike Unity, which reports that the tag is not defined.
        /// </summary>
        internal bool CompareTag(string tag) { return this.tag == tag; }

        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                if (isDestroyed || !activeSelfFlag) return false;
                Transform p = transformComponent.parentTransform;
                return p == null ? !isAsset : p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value) { Engine.SetActive(this, value); }

        public Component AddComponent(Type componentType) { return Engine.AddComponent(this, componentType); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.isDestroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in components)
                if (!c.isDestroyed && c is T) results.Add((T)(object)c);
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

        private Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !isAsset) return null;
            if (includeInactive || activeSelfFlag)
            {
                Component own = GetComponent(type);
                if (own != null) return own;
            }
            foreach (Transform child in transformComponent.children)
            {
                if (!includeInactive && !child.gameObject.activeSelfFlag) continue;
                Component c = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectInChildren(typeof(T), includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(typeof(T), includeInactive, results);
        }

        private void CollectInChildren<T>(Type type, bool includeInactive, List<T> results)
        {
            if (!includeInactive && !activeSelfFlag) return;
            foreach (Component c in components)
                if (!c.isDestroyed && type.IsInstanceOfType(c)) results.Add((T)(object)c);
            foreach (Transform child in transformComponent.children)
                child.gameObject.CollectInChildren(type, includeInactive, results);
        }

        /// <summary>
        /// This climbs from this object through every parent without checking activity, so
        /// components on inactive objects are returned too. Unity's GetComponentInParent without
        /// includeInactive returns only components on active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

        private Component GetComponentInParent(Type type)
        {
            for (Transform t = transformComponent; t != null; t = t.parentTransform)
            {
                Component c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            GetComponentsInParent(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            for (Transform t = transformComponent; t != null; t = t.parentTransform)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (Component c in t.gameObject.components)
                    if (!c.isDestroyed && c is T) results.Add((T)(object)c);
            }
        }
    }
}
