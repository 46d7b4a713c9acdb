// Stand-in for Unity's scene and prefab data (Unity engine): scenes and prefabs are not written, so a null serialized
// engine-object field gets a blank object of its type when the component is added (see GUIDE.md "Scene data").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Filler
    {
        private const int MaxDepth = 6;
        private const int MaxNesting = 4;
        private static readonly Dictionary<Type, List<Type>> concrete = new Dictionary<Type, List<Type>>();

        // A blank asset of the asked type, as a bundle would hand it out.
        internal static Object MakeAsset(Type type, string name)
        {
            Engine.BeginBatch();
            try { return Make(type, null, name, true, 0); }
            finally { Engine.EndBatch(); }
        }

        internal static void Fill(Component c) { FillObject(c, c.GetType(), c, c.fillDepth, 0); }

        private static void FillObject(object target, Type type, Component owner, int depth, int nesting)
        {
            foreach (FieldInfo f in SerializedData.Authored(type))
            {
                if (owner != null && target == owner && Engine.IsLeftEmpty(owner, f.Name)) continue;
                Type ft = f.FieldType;
                object value = f.GetValue(target);
                if (typeof(Object).IsAssignableFrom(ft))
                {
                    // Unity leaves an unassigned engine-object field null; this stub puts a
                    // placed, authored or newly made object in it instead.
                    if (Object.IsNull((Object)value))
                    {
                        Object placed = owner != null && target == owner ? Engine.Placed(owner, f.Name) : null;
                        Object authored = placed == null && owner != null && target == owner ? Engine.Authored(type, f.Name) : null;
                        Object made = placed ?? authored
                            ?? Make(Engine.AuthoredType(type, f.Name, ft), owner, f.Name, IsPrefabName(f.Name) || Engine.IsAuthoredPrefab(type, f.Name), depth);
                        if (made != null) f.SetValue(target, made);
                        // The scene data may put the made object under another object of the scene.
                        Transform under = owner != null && target == owner ? Engine.ParentFor(owner, f.Name) : null;
                        GameObject madeObject = made is Component ? ((Component)made).gameObject : made as GameObject;
                        Vector3 at;
                        if (madeObject != null && owner != null && target == owner && Engine.AuthoredPosition(type, f.Name, out at)) madeObject.transformComponent.localPosition = at;
                        // A live object the designers made for the field sits in the component's tree, as one the filling makes
                        // (with the holder it sits in, if they made one).
                        Transform top = madeObject != null ? Engine.RootOf(madeObject.transformComponent) : null;
                        if (authored != null && madeObject != null && !madeObject.isAsset && top != Engine.RootOf(owner.transform))
                        {
                            madeObject.filledFor = f.Name;
                            top.SetParent(owner.transform, false);
                        }
                        if (under != null && madeObject != null && madeObject.filledFor == f.Name) madeObject.transformComponent.SetParent(under, false);
                        // An asset or prefab a scene component holds comes with the scene's bundle: its inventory names what it lists.
                        if ((made is ScriptableObject || made is Component) && owner != null && target == owner)
                            AssetBundle.Inventory(made, "bundles/" + Engine.activeSceneName.ToLowerInvariant(), type.Name + "." + f.Name);
                    }
                }
                else if (ft == typeof(string))
                {
                    if (value == null) f.SetValue(target, "");
                }
                else if (ft.IsArray)
                {
                    Type e = ft.GetElementType();
                    Array array = (Array)value;
                    // Unity gives an unassigned serialized array or list an empty one; this stub
                    // fills a null one with blanks of the element type.
                    if (array == null)
                    {
                        List<object> items = Blanks(e, owner, f.Name, depth);
                        array = Array.CreateInstance(e, items.Count);
                        for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                        f.SetValue(target, array);
                    }
                    else FillItems(array, e, owner, f.Name, depth, nesting);
                }
                else if (SerializedData.IsList(ft))
                {
                    Type e = ft.GetGenericArguments()[0];
                    IList list = (IList)value;
                    if (list == null)
                    {
                        list = (IList)Activator.CreateInstance(ft);
                        foreach (object item in Blanks(e, owner, f.Name, depth)) list.Add(item);
                        f.SetValue(target, list);
                    }
                    else FillItems(list, e, owner, f.Name, depth, nesting);
                }
                else if (!ft.IsPrimitive && !ft.IsEnum && nesting < MaxNesting && !(ft.IsValueType && SerializedData.IsEngineType(ft)))
                {
                    if (value == null) value = Cloner.New(ft);
                    if (value == null) continue;
                    FillObject(value, ft, owner, depth, nesting + 1);
                    f.SetValue(target, value);
                }
                if (owner != null && target == owner && Engine.IsSavedInactive(owner, f.Name)) SaveInactive(f.GetValue(target));
            }
        }

        // Objects the scene's data says were saved inactive (a prefab's instances too) stay hidden until the code shows them.
        private static void SaveInactive(object value)
        {
            IList items = value as IList;
            if (items == null) items = new[] { value };
            foreach (object item in items)
            {
                GameObject go = item as GameObject;
                if (go == null && item is Component) go = ((Component)item).gameObject;
                if (go != null) go.activeSelfFlag = false;
            }
        }

        private static void FillItems(IList items, Type e, Component owner, string name, int depth, int nesting)
        {
            bool engineObjects = typeof(Object).IsAssignableFrom(e);
            for (int i = 0; i < items.Count; i++)
            {
                object item = items[i];
                if (engineObjects)
                {
                    // Unity keeps a null element of a serialized list or array; this stub puts a
                    // made object in its place.
                    if (Object.IsNull((Object)item)) items[i] = Make(e, owner, name, IsPrefabName(name), depth);
                }
                else if (item != null && !e.IsValueType && !(item is string) && nesting < MaxNesting)
                    FillObject(item, item.GetType(), owner, depth, nesting + 1);
            }
        }

        // A list or array of engine objects gets one blank of each concrete type deriving from its element type.
        private static List<object> Blanks(Type e, Component owner, string name, int depth)
        {
            List<object> items = new List<object>();
            if (!typeof(Object).IsAssignableFrom(e) || e == typeof(Object) || e == typeof(Component) || e == typeof(Behaviour)
                || e == typeof(MonoBehaviour) || e == typeof(ScriptableObject))
                return items;
            List<Type> types = ConcreteTypes(e);
            foreach (Type t in types)
            {
                Object made = Make(t, owner, types.Count == 1 ? name : t.Name, IsPrefabName(name), depth);
                if (made != null) items.Add(made);
            }
            return items;
        }

        private static bool IsPrefabName(string name)
        {
            string n = name.ToLowerInvariant();
            return n.Contains("prefab") || n.Contains("template") || n.EndsWith("pref", StringComparison.Ordinal);
        }

        private static Object Make(Type type, Component owner, string name, bool prefab, int depth)
        {
            if (depth >= MaxDepth) return null;
            Type t = type.IsAbstract ? First(ConcreteTypes(type)) : type;
            if (t == null || t == typeof(Object)) return null;
            if (t == typeof(GameObject)) return NewObject(name, owner, prefab);
            if (typeof(Transform).IsAssignableFrom(t)) return NewObject(name, owner, prefab).transformComponent;
            if (typeof(Component).IsAssignableFrom(t))
            {
                if (!prefab)
                {
                    Component existing = FindExisting(type, owner, name);
                    if (existing != null) return existing;
                }
                GameObject go = NewObject(name, owner, prefab);
                Component c = go.AddComponent(t);
                foreach (Type with in Engine.Companions(t)) go.AddComponent(with).companion = true;
                foreach (Component added in go.components)
                {
                    added.fillDepth = depth + 1;
                    added.filledBy = owner;
                }
                // A prefab made blank comes with the scene's bundle: the inventory's lines for its script's type name are its data.
                if (prefab && !SerializedData.IsEngineType(t)) AssetBundle.Inventory(c, "bundles/" + Engine.activeSceneName.ToLowerInvariant(), t.Name);
                return c;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(t))
            {
                ScriptableObject so = ScriptableObject.CreateInstance(t);
                so.name = name;
                FillObject(so, t, null, depth + 1, 0);
                return so;
            }
            Object blank = Cloner.New(t) as Object;
            if (blank != null) blank.name = name;
            return blank;
        }

        // A prefab or template field gets a detached object (an asset); any other a child of the component's object.
        private static GameObject NewObject(string name, Component owner, bool detached)
        {
            GameObject go;
            using (Engine.AssetScope()) go = new GameObject(name, typeof(RectTransform));
            go.filledFor = name;
            if (!detached && owner != null) go.transformComponent.SetParent(owner.transform, false);
            return go;
        }

        // A component already there: one made for a field of the same name in the same tree, or, for the game's own
        // scripts, one on the tree's root or an object the scene or the code made (not the filling), in the same tree, then in the scene.
        // A field that the prefab data ties to the component on its own object (Engine.AuthorOwn) holds that one.
        private static Component FindExisting(Type type, Component owner, string name)
        {
            if (owner == null) return null;
            if (Engine.IsAuthoredOwn(owner.GetType(), name)) return owner.GetComponent(type);
            bool script = !SerializedData.IsEngineType(type);
            GameObject root = Engine.RootOf(owner.transform).gameObject;
            // The root of a prefab made for a field is the prefab itself: its scripts are the prefab's own.
            if (script && root.filledFor != null)
                foreach (Component c in root.components)
                    if (c != owner && !c.isDestroyed && type.IsInstanceOfType(c)) return c;
            Component found = FindInTree(root, type, owner, name, script);
            if (found != null || !script) return found;
            foreach (GameObject r in Engine.roots.ToArray())
            {
                found = FindInMade(r, type);
                if (found != null) return found;
            }
            return null;
        }

        private static Component FindInTree(GameObject go, Type type, Component owner, string name, bool script)
        {
            foreach (Component c in go.components)
                if ((go.filledFor == name || (script && (go.filledFor == null || c.companion))) && c != owner && !c.isDestroyed && type.IsInstanceOfType(c))
                    return c;
            foreach (Transform child in go.transformComponent.children)
            {
                Component c = FindInTree(child.gameObject, type, owner, name, script);
                if (c != null) return c;
            }
            return null;
        }

        private static Component FindInMade(GameObject go, Type type)
        {
            if (go.filledFor != null) return null;
            Component c = go.GetComponent(type);
            if (c != null) return c;
            foreach (Transform child in go.transformComponent.children)
            {
                c = FindInMade(child.gameObject, type);
                if (c != null) return c;
            }
            return null;
        }

        private static Type First(List<Type> types) { return types.Count > 0 ? types[0] : null; }

        internal static List<Type> ConcreteTypes(Type baseType)
        {
            List<Type> list;
            if (concrete.TryGetValue(baseType, out list)) return list;
            list = new List<Type>();
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic) continue;
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                    if (t != null && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters && baseType.IsAssignableFrom(t))
                        list.Add(t);
            }
            list.Sort((x, y) => string.CompareOrdinal(x.FullName, y.FullName));
            return concrete[baseType] = list;
        }
    }
}
