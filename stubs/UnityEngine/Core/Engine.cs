// Stand-in for the Unity player loop (Unity engine): scenes, object life cycle, messages and the frame loop; the host drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        private static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static string activeSceneName = "";
        internal static int activeSceneHandle;
        private static int lastSceneHandle;
        private static string pendingScene;

        private static int batchDepth;
        private static int assetScope;
        private static List<Component> pending = new List<Component>();
        internal static readonly List<Component> live = new List<Component>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<Object, double>> delayedDestroy = new List<KeyValuePair<Object, double>>();
        private static readonly Dictionary<Component, HashSet<string>> leaveEmpty = new Dictionary<Component, HashSet<string>>();
        private static readonly Dictionary<Component, HashSet<string>> savedInactive = new Dictionary<Component, HashSet<string>>();

        /// <summary>True once Application.Quit was called; the host then ends with Quit().</summary>
        public static bool QuitRequested { get; private set; }

        /// <summary>A scene: a callback that creates its root objects and their controller components.</summary>
        public static void RegisterScene(string name, Action builder) { sceneBuilders[name] = builder; }

        /// <summary>Leaves serialized fields of a component of the scene being built empty (not filled by the engine).</summary>
        public static void LeaveEmpty(Component component, params string[] fields)
        {
            HashSet<string> set;
            if (!leaveEmpty.TryGetValue(component, out set)) leaveEmpty[component] = set = new HashSet<string>();
            foreach (string f in fields) set.Add(f);
        }

        internal static bool IsLeftEmpty(Component c, string field)
        {
            HashSet<string> set;
            return leaveEmpty.TryGetValue(c, out set) && set.Contains(field);
        }

        /// <summary>The objects (or prefabs) the engine makes for these serialized fields were saved inactive (hidden until the code shows them).</summary>
        public static void SavedInactive(Component component, params string[] fields)
        {
            HashSet<string> set;
            if (!savedInactive.TryGetValue(component, out set)) savedInactive[component] = set = new HashSet<string>();
            foreach (string f in fields) set.Add(f);
        }

        internal static bool IsSavedInactive(Component c, string field)
        {
            HashSet<string> set;
            return (savedInactive.TryGetValue(c, out set) && set.Contains(field)) || authoredInactive.Contains(c.GetType().FullName + "." + field);
        }

        private static readonly HashSet<string> authoredInactive = new HashSet<string>();
        private static readonly HashSet<string> authoredPrefabs = new HashSet<string>();

        /// <summary>Prefab data: the objects made for these fields of every component of a type were saved inactive.</summary>
        public static void SavedInactive(Type componentType, params string[] fields)
        {
            foreach (string f in fields) authoredInactive.Add(componentType.FullName + "." + f);
        }

        /// <summary>Scene or prefab data: these fields of every component of a type hold prefabs (assets that only Instantiate brings to life).</summary>
        public static void AuthorPrefabs(Type componentType, params string[] fields)
        {
            foreach (string f in fields) authoredPrefabs.Add(componentType.FullName + "." + f);
        }

        internal static bool IsAuthoredPrefab(Type componentType, string field) { return authoredPrefabs.Contains(componentType.FullName + "." + field); }

        private static readonly Dictionary<string, Type> authoredTypes = new Dictionary<string, Type>();

        /// <summary>Scene or prefab data: a field of every component of a type, declared with a base type, holds an object of this type.</summary>
        public static void AuthorType(Type componentType, string field, Type concrete) { authoredTypes[componentType.FullName + "." + field] = concrete; }

        internal static Type AuthoredType(Type componentType, string field, Type declared)
        {
            Type t;
            return authoredTypes.TryGetValue(componentType.FullName + "." + field, out t) ? t : declared;
        }


        private static readonly HashSet<string> authoredOwn = new HashSet<string>();

        /// <summary>Prefab data: these fields of every component of a type hold the component of their type on its own object.</summary>
        public static void AuthorOwn(Type componentType, params string[] fields)
        {
            foreach (string f in fields) authoredOwn.Add(componentType.FullName + "." + f);
        }

        internal static bool IsAuthoredOwn(Type componentType, string field) { return authoredOwn.Contains(componentType.FullName + "." + field); }

        private static readonly Dictionary<string, Vector3> authoredPositions = new Dictionary<string, Vector3>();

        /// <summary>Scene or prefab data: the object made for a serialized field of every component of a type stands at this local position.</summary>
        public static void AuthorPosition(Type componentType, string field, Vector3 position) { authoredPositions[componentType.FullName + "." + field] = position; }

        internal static bool AuthoredPosition(Type componentType, string field, out Vector3 position)
        {
            return authoredPositions.TryGetValue(componentType.FullName + "." + field, out position);
        }

        private static readonly Dictionary<string, Func<Object>> authored = new Dictionary<string, Func<Object>>();

        /// <summary>What the designers set in a serialized field of every component of a type or its subtypes (scene or prefab data):
        /// the engine fills the field with the made object instead of a blank.</summary>
        public static void Author(Type componentType, string field, Func<Object> make) { authored[componentType.FullName + "." + field] = make; }

        internal static Object Authored(Type componentType, string field)
        {
            Func<Object> make;
            for (Type t = componentType; t != null; t = t.BaseType)
                if (authored.TryGetValue(t.FullName + "." + field, out make)) return make();
            return null;
        }

        /// <summary>Designer data: a prefab asset (detached, brought to life only by Instantiate; a rect transform, as the engine's
        /// blanks) carrying these components.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            GameObject go;
            using (AssetScope()) go = new GameObject(name, typeof(RectTransform));
            foreach (Type t in components) go.AddComponent(t);
            // Its scripts' data come with the scene's bundle, as a prefab's the filling makes (lines for the script's type name).
            foreach (Type t in components)
                if (!SerializedData.IsEngineType(t)) AssetBundle.Inventory(go.GetComponent(t), "bundles/" + activeSceneName.ToLowerInvariant(), t.Name);
            return go;
        }

        private static readonly Dictionary<Type, List<Type>> companions = new Dictionary<Type, List<Type>>();

        /// <summary>Scene or prefab data: an object the engine makes for a component of a type also carries these components.</summary>
        public static void AuthorCompanions(Type componentType, params Type[] with)
        {
            List<Type> list;
            if (!companions.TryGetValue(componentType, out list)) companions[componentType] = list = new List<Type>();
            list.AddRange(with);
        }

        internal static IEnumerable<Type> Companions(Type componentType)
        {
            List<Type> list;
            return companions.TryGetValue(componentType, out list) ? list : (IEnumerable<Type>)Type.EmptyTypes;
        }

        private static readonly Dictionary<Component, Dictionary<string, Object>> placed = new Dictionary<Component, Dictionary<string, Object>>();
        private static readonly Dictionary<Component, Dictionary<string, Transform>> placedUnder = new Dictionary<Component, Dictionary<string, Transform>>();

        /// <summary>Scene data: a serialized field of a component of the scene being built holds this scene object
        /// (one that fields of other components may hold too).</summary>
        public static void Place(Component component, string field, Object value)
        {
            Dictionary<string, Object> map;
            if (!placed.TryGetValue(component, out map)) placed[component] = map = new Dictionary<string, Object>();
            map[field] = value;
        }

        internal static Object Placed(Component c, string field)
        {
            Dictionary<string, Object> map;
            Object value;
            return placed.TryGetValue(c, out map) && map.TryGetValue(field, out value) ? value : null;
        }

        /// <summary>Scene data: the objects made for these serialized fields of a component of the scene sit under that parent.</summary>
        public static void PlaceUnder(Component component, Transform parent, params string[] fields)
        {
            Dictionary<string, Transform> map;
            if (!placedUnder.TryGetValue(component, out map)) placedUnder[component] = map = new Dictionary<string, Transform>();
            foreach (string f in fields) map[f] = parent;
        }

        internal static Transform ParentFor(Component c, string field)
        {
            Dictionary<string, Transform> map;
            Transform parent;
            return placedUnder.TryGetValue(c, out map) && map.TryGetValue(field, out parent) ? parent : null;
        }

        /// <summary>An audio mixer asset as authored: its root group "Master" and the named groups.</summary>
        public static Audio.AudioMixer AudioMixer(string name, params string[] groups)
        {
            Audio.AudioMixer mixer = new Audio.AudioMixer();
            mixer.name = name;
            foreach (string g in groups) mixer.AddGroup(g);
            return mixer;
        }

        /// <summary>Loads the first scene, as the player does at start.</summary>
        public static void Start(string firstScene) { LoadSceneNow(firstScene); }

        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        public static void RunSeconds(float seconds) { RunFrames((int)Math.Round(seconds / FrameTime)); }

        /// <summary>The player leaves the app: on a phone it loses focus and pauses first (OnApplicationFocus(false),
        /// OnApplicationPause(true)), then OnApplicationQuit to every live script, the objects are destroyed and PlayerPrefs saved.</summary>
        public static void Quit()
        {
            if (Application.isMobilePlatform)
            {
                foreach (Component c in live.ToArray())
                    if (!c.isDestroyed) Messages.Send(c, "OnApplicationFocus", false);
                foreach (Component c in live.ToArray())
                    if (!c.isDestroyed) Messages.Send(c, "OnApplicationPause", true);
            }
            foreach (Component c in live.ToArray())
                if (!c.isDestroyed) Messages.Send(c, "OnApplicationQuit");
            foreach (GameObject go in roots.ToArray()) DestroyNow(go);
            PlayerPrefs.Save();
        }

        internal static void RequestQuit() { QuitRequested = true; }

        /// <summary>The root objects of the loaded scenes, in order.</summary>
        public static GameObject[] RootObjects() { return roots.ToArray(); }

        // Input as the player gives it; Input reports it from the next frame on.
        public static void SetMouse(float x, float y) { Input.SetMouse(x, y); }

        public static void SetMouseButton(bool pressed) { Input.SetMouseButton(pressed); }

        /// <summary>The key pressed for one frame.</summary>
        public static void PressKey(KeyCode key) { Input.PressKey(key); }

        /// <summary>The player types the text into the on-screen keyboard (a frame passes, as the code reads it while it is open),
        /// then presses its Done key; false when no keyboard is open.</summary>
        public static bool TypeOnKeyboard(string text)
        {
            TouchScreenKeyboard keyboard = TouchScreenKeyboard.visible;
            if (keyboard == null) return false;
            keyboard.text = text;
            RunFrames(1);
            keyboard.Submit();
            RunFrames(1);
            return true;
        }

        /// <summary>What a camera's last render left in the texture (a copy of the objects it saw, never woken), or null.</summary>
        public static GameObject PictureOf(Texture texture)
        {
            RenderTexture rt = texture as RenderTexture;
            return rt == null ? null : rt.picture;
        }

        // ---- frame loop ----

        private static void Frame()
        {
            double dt = FrameTime;
            Time.frame++;
            Time.unscaledDeltaValue = (float)dt;
            Time.unscaledTimeValue = (float)(Time.unscaledTimeExact += dt);
            Time.realtime += dt;
            double scaled = Math.Min(dt, Time.maximumDeltaValue) * Time.timeScaleValue;
            Time.deltaValue = (float)scaled;
            Time.timeValue = (float)(Time.timeExact += scaled);

            while (Time.fixedTimeExact + Time.fixedDeltaValue <= Time.timeExact + 1e-9)
            {
                Time.fixedTimeExact += Time.fixedDeltaValue;
                Time.fixedTimeValue = (float)Time.fixedTimeExact;
                Time.inFixedStep = true;
                try
                {
                    RunStarts();
                    Broadcast("FixedUpdate");
                    PhysicsTriggers.Step();
                    Coroutines.Resume(Coroutines.Phase.Fixed);
                }
                finally { Time.inFixedStep = false; }
            }

            RunStarts();
            Broadcast("Update");
            Coroutines.Resume(Coroutines.Phase.Update);
            Broadcast("LateUpdate");
            ProcessDestroys();
            Coroutines.Resume(Coroutines.Phase.EndOfFrame);
            ProcessDestroys();
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                LoadSceneNow(name);
            }
            Input.EndFrame();
            live.RemoveAll(c => c.isDestroyed);
            Coroutines.Compact();
        }

        private static void RunStarts()
        {
            for (int round = 0; round < 100; round++)
            {
                bool any = false;
                foreach (Component c in live.ToArray())
                {
                    if (c.started || !c.enableCalled || c.isDestroyed) continue;
                    c.started = true;
                    any = true;
                    Messages.Send(c, "Start");
                }
                if (!any) return;
            }
        }

        private static void Broadcast(string message)
        {
            foreach (Component c in live.ToArray())
                if (c.started && c.enableCalled && !c.isDestroyed) Messages.Send(c, message);
        }

        // ---- scenes ----

        internal static void LoadScene(string name) { pendingScene = name; }

        internal static bool HasScene(string name) { return sceneBuilders.ContainsKey(name); }

        private static void LoadSceneNow(string name)
        {
            Action builder;
            if (!sceneBuilders.TryGetValue(name, out builder))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (GameObject go in roots.ToArray())
                if (!go.dontDestroyOnLoad) DestroyNow(go);
            leaveEmpty.Clear();
            savedInactive.Clear();
            placed.Clear();
            placedUnder.Clear();
            activeSceneName = name;
            activeSceneHandle = ++lastSceneHandle;
            BeginBatch();
            try { builder(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { EndBatch(); }
        }

        // ---- creation and the life cycle ----

        internal static void BeginBatch() { batchDepth++; }

        // At the end of the outermost batch: fill the new components' empty serialized fields, then wake the live ones.
        internal static void EndBatch()
        {
            if (--batchDepth > 0) return;
            batchDepth++;
            try
            {
                for (int i = 0; i < pending.Count; i++)
                    if (pending[i].needsFill && !pending[i].isDestroyed) Filler.Fill(pending[i]);
            }
            finally { batchDepth--; }
            List<Component> list = WakeOrder(pending);
            pending = new List<Component>();
            foreach (Component c in list) c.pendingInit = false;
            foreach (Component c in list)
                if (!c.isDestroyed && c.owner.activeInHierarchy) Wake(c);
        }

        // The parts made to fill a component's fields wake before the component that refers to them.
        private static List<Component> WakeOrder(List<Component> batch)
        {
            HashSet<Component> inBatch = new HashSet<Component>(batch);
            Dictionary<Component, List<Component>> parts = new Dictionary<Component, List<Component>>();
            List<Component> tops = new List<Component>();
            foreach (Component c in batch)
            {
                if (c.filledBy == null || !inBatch.Contains(c.filledBy)) { tops.Add(c); continue; }
                List<Component> list;
                if (!parts.TryGetValue(c.filledBy, out list)) parts[c.filledBy] = list = new List<Component>();
                list.Add(c);
            }
            List<Component> order = new List<Component>(batch.Count);
            foreach (Component c in tops) AddPartsFirst(c, parts, order);
            if (executionOrder.Count == 0) return order;
            // The project's script execution order: scripts with an earlier order wake first, the rest keep their order.
            List<Component> sorted = new List<Component>(order.Count);
            foreach (int o in new SortedSet<int>(order.ConvertAll(OrderOf)))
                foreach (Component c in order)
                    if (OrderOf(c) == o) sorted.Add(c);
            return sorted;
        }

        private static readonly Dictionary<Type, int> executionOrder = new Dictionary<Type, int>();

        /// <summary>Project settings (Script Execution Order): when a scene or prefab wakes, scripts of a lower order wake first (default 0).</summary>
        public static void ExecutionOrder(Type componentType, int order) { executionOrder[componentType] = order; }

        private static int OrderOf(Component c)
        {
            int o;
            return executionOrder.TryGetValue(c.GetType(), out o) ? o : 0;
        }

        private static void AddPartsFirst(Component c, Dictionary<Component, List<Component>> parts, List<Component> order)
        {
            List<Component> list;
            if (parts.TryGetValue(c, out list))
                foreach (Component part in list) AddPartsFirst(part, parts, order);
            order.Add(c);
        }

        internal static IDisposable AssetScope() { assetScope++; return new ScopeEnd(); }

        private sealed class ScopeEnd : IDisposable
        {
            public void Dispose() { assetScope--; }
        }

        internal static void RegisterNewObject(GameObject go)
        {
            if (assetScope > 0) { go.isAsset = true; return; }
            go.sceneHandle = activeSceneHandle;
            roots.Add(go);
        }

        internal static void AttachComponent(GameObject go, Component c, bool fill)
        {
            c.owner = go;
            go.components.Add(c);
            c.pendingInit = true;
            c.needsFill = fill;
            pending.Add(c);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + type + "' is not a component type that can be added");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.transformComponent is RectTransform)) ReplaceTransform(go);
                return go.transformComponent;
            }
            BeginBatch();
            try
            {
                foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                {
                    Type t = r.m_Type0;
                    if (t != null && !t.IsAbstract && go.GetComponent(t) == null) AddComponent(go, t);
                }
                Component c;
                try { c = (Component)Activator.CreateInstance(type, true); }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                    return null;
                }
                AttachComponent(go, c, true);
                return c;
            }
            finally { EndBatch(); }
        }

        internal static void ReplaceTransform(GameObject go)
        {
            Transform old = go.transformComponent;
            RectTransform rt = new RectTransform();
            rt.owner = go;
            rt.awoken = true;
            rt.localPos = old.localPos;
            rt.localRot = old.localRot;
            rt.localScl = old.localScl;
            rt.parentTransform = old.parentTransform;
            if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rt;
            foreach (Transform child in old.children) { child.parentTransform = rt; rt.children.Add(child); }
            go.components[go.components.IndexOf(old)] = rt;
            go.transformComponent = rt;
            old.isDestroyed = true;
        }

        // Awake (once) and OnEnable, when the object is live.
        internal static void Wake(Component c)
        {
            if (c.isDestroyed || c.pendingInit) return;
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is Behaviour) live.Add(c);
                Messages.Send(c, "Awake");
            }
            Behaviour b = c as Behaviour;
            if (b != null && b.enabledFlag && !c.enableCalled && !c.isDestroyed && c.owner.activeInHierarchy)
            {
                c.enableCalled = true;
                Messages.Send(c, "OnEnable");
            }
        }

        private static void Sleep(Component c)
        {
            if (!c.enableCalled) return;
            c.enableCalled = false;
            Messages.Send(c, "OnDisable");
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.enabledFlag == value) return;
            b.enabledFlag = value;
            if (!b.awoken || b.pendingInit || b.owner == null || !b.owner.activeInHierarchy) return;
            if (value) Wake(b);
            else Sleep(b);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.activeSelfFlag == value) return;
            bool was = go.activeInHierarchy;
            go.activeSelfFlag = value;
            bool now = go.activeInHierarchy;
            if (was && !now) Deactivated(go);
            else if (!was && now) Activated(go);
        }

        private static void Activated(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                Wake(c);
            }
            foreach (Transform child in go.transformComponent.children.ToArray())
                if (child.gameObject.activeSelfFlag && go.activeInHierarchy) Activated(child.gameObject);
        }

        private static void Deactivated(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Sleep(c);
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) Coroutines.StopAll(mb);
            }
            foreach (Transform child in go.transformComponent.children.ToArray())
                if (child.gameObject.activeSelfFlag) Deactivated(child.gameObject);
        }

        internal static void Reparent(Transform t, Transform parent)
        {
            GameObject go = t.gameObject;
            bool was = go.activeInHierarchy;
            bool asset = RootOf(t).gameObject.isAsset;
            if (t.parentTransform != null) t.parentTransform.children.Remove(t);
            else roots.Remove(go);
            t.parentTransform = parent;
            if (parent != null) parent.children.Add(t);
            else
            {
                go.isAsset = asset;
                go.dontDestroyOnLoad = false;
                if (!asset) { go.sceneHandle = activeSceneHandle; roots.Add(go); }
            }
            bool now = go.activeInHierarchy;
            if (was && !now) Deactivated(go);
            else if (!was && now) Activated(go);
        }

        // An object made detached (an asset) is brought into the active scene, or under a parent.
        internal static void Place(GameObject go, Transform parent, bool worldPositionStays)
        {
            if (parent != null) { go.transformComponent.SetParent(parent, worldPositionStays); return; }
            go.isAsset = false;
            go.sceneHandle = activeSceneHandle;
            roots.Add(go);
            if (go.activeInHierarchy) Activated(go);
        }

        internal static Transform RootOf(Transform t)
        {
            while (t.parentTransform != null) t = t.parentTransform;
            return t;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (go == null) return;
            if (go.transformComponent.parentTransform != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.dontDestroyOnLoad = true;
        }

        // ---- destruction ----

        internal static void Destroy(Object obj, float delay)
        {
            if (Object.IsNull(obj)) return;
            if (delay > 0f) delayedDestroy.Add(new KeyValuePair<Object, double>(obj, Time.timeExact + delay));
            else if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        private static void ProcessDestroys()
        {
            for (int i = delayedDestroy.Count - 1; i >= 0; i--)
                if (delayedDestroy[i].Value <= Time.timeExact)
                {
                    destroyQueue.Add(delayedDestroy[i].Key);
                    delayedDestroy.RemoveAt(i);
                }
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            GameObject go = obj as GameObject;
            if (go != null) { DestroyGameObject(go); return; }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                if (c.owner != null && c.owner.activeInHierarchy) Sleep(c);
                if (c.awoken) Messages.Send(c, "OnDestroy");
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) Coroutines.StopAll(mb);
                if (c.owner != null) c.owner.components.Remove(c);
                c.isDestroyed = true;
                return;
            }
            if (obj is ScriptableObject) Messages.Send(obj, "OnDestroy");
            obj.isDestroyed = true;
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.activeInHierarchy) Deactivated(go);
            SendDestroy(go);
            Transform t = go.transformComponent;
            if (t.parentTransform != null) t.parentTransform.children.Remove(t);
            else roots.Remove(go);
            MarkDestroyed(go);
        }

        private static void SendDestroy(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c.awoken && !c.isDestroyed && c is Behaviour) Messages.Send(c, "OnDestroy");
            foreach (Transform child in go.transformComponent.children.ToArray()) SendDestroy(child.gameObject);
        }

        private static void MarkDestroyed(GameObject go)
        {
            foreach (Component c in go.components)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) Coroutines.StopAll(mb);
                c.isDestroyed = true;
            }
            foreach (Transform child in go.transformComponent.children) MarkDestroyed(child.gameObject);
            go.isDestroyed = true;
        }

        // The live objects of the loaded scenes (roots first, then down the tree).
        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (GameObject root in roots.ToArray())
                foreach (GameObject go in Tree(root)) yield return go;
        }

        internal static IEnumerable<GameObject> Tree(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transformComponent.children.ToArray())
                foreach (GameObject go in Tree(child.gameObject)) yield return go;
        }
    }
}
