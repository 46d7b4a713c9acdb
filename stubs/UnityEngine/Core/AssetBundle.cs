// Stand-in for UnityEngine.AssetBundle and AssetBundleCreateRequest (Unity engine): there are no bundle files here;
// a bundle hands out blank assets of the asked type (see GUIDE.md "Scene data"), and the named assets its holders
// list come from the artists' inventory, shipped data: Resources/AssetBundles/<bundle>.txt (see Inventory).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private const string BundlesFolder = "AssetBundles/";
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        private string bundlePath = "";

        public static AssetBundle LoadFromFile(string path)
        {
            int at = path.Replace('\\', '/').LastIndexOf(BundlesFolder, StringComparison.Ordinal);
            return new AssetBundle { name = Path.GetFileName(path), bundlePath = at < 0 ? Path.GetFileName(path) : path.Substring(at + BundlesFolder.Length) };
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest(LoadFromFile(path)); }

        public T LoadAsset<T>(string name) where T : Object
        {
            Object asset;
            string key = typeof(T).FullName + ":" + name;
            if (!assets.TryGetValue(key, out asset) || asset == null)
            {
                assets[key] = asset = Filler.MakeAsset(typeof(T), name);
                if (asset != null) Inventory(asset, bundlePath, name);
            }
            return asset as T;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in assets.Values) Engine.DestroyNow(o);
            assets.Clear();
        }

        // The inventory of a bundle: Resources/AssetBundles/<bundle>.txt, a line "OWNER.field[.field...]: name name ...":
        // the list (or array) at that field path of the owner gets a blank asset of its element type for each name, in order.
        // OWNER is a bundle asset's name, or, in a scene's bundle ("bundles/map"), the type of a scene component whose field
        // holds the asset. '#' starts a comment line. A line "OWNER: Type Type ..." (no field) names the components that the
        // GameObject asset OWNER (a prefab) carries, by full type name, as the prefab's data would; "OWNER/child/child: Type ..."
        // names a child object of the prefab (made if missing) and its components. A listed asset is an OWNER of its own lines
        // in the same file; a field path that ends in a number, enum or text field takes the one value given, one that ends in
        // an engine-object field the named blank asset (a prefab, say: an OWNER of its own lines); a list of plain
        // serializable items gets a blank item for each name (the name only labels it, as OWNER of its own lines); a list of
        // numbers, enums or texts takes the values given.
        internal static void Inventory(object owned, string bundle, string owner)
        {
            TextAsset text = Resources.Load<TextAsset>(BundlesFolder + bundle);
            if (text == null) return;
            GameObject prefab = owned is Component ? ((Component)owned).gameObject : owned as GameObject;
            foreach (string raw in text.text.Split('\n'))
            {
                string line = raw.Trim();
                int colon = line.IndexOf(':');
                string head = colon > 0 ? line.Substring(0, colon).Trim() : null;
                if (prefab != null && (head == owner || (head != null && head.StartsWith(owner + "/", StringComparison.Ordinal))))
                {
                    GameObject go = prefab;
                    if (head != owner)
                        foreach (string child in head.Substring(owner.Length + 1).Split('/'))
                            go = Child(go, child);
                    foreach (string typeName in line.Substring(colon + 1).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                        if (go != prefab || owned.GetType() != ComponentType(typeName)) go.AddComponent(ComponentType(typeName));
                    continue;
                }
                if (line.Length == 0 || line[0] == '#' || colon < 0 || !line.StartsWith(owner + ".", StringComparison.Ordinal)) continue;
                string[] path = line.Substring(owner.Length + 1, colon - owner.Length - 1).Trim().Split('.');
                string[] names = line.Substring(colon + 1).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (!FillList(owned, path, names, bundle)) Debug.LogWarning("[AssetBundle] " + bundle + ": no list at " + line.Substring(0, colon));
            }
        }

        private static GameObject Child(GameObject parent, string name)
        {
            Transform found = parent.transform.Find(name);
            if (found != null) return found.gameObject;
            GameObject go;
            using (Engine.AssetScope()) go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // The type of the field's among the components that the line "NAME: Type ..." of the bundle gives the asset NAME, if any.
        private static Type DeclaredType(string bundle, string name, Type fieldType)
        {
            TextAsset text = Resources.Load<TextAsset>(BundlesFolder + bundle);
            foreach (string raw in text == null ? new string[0] : text.text.Split('\n'))
                if (raw.StartsWith(name + ":", StringComparison.Ordinal))
                    foreach (string typeName in raw.Substring(name.Length + 1).Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                        if (fieldType.IsAssignableFrom(ComponentType(typeName))) return ComponentType(typeName);
            return null;
        }

        private static Type ComponentType(string fullName)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(fullName);
                if (t != null && typeof(Component).IsAssignableFrom(t)) return t;
            }
            throw new ArgumentException("[AssetBundle] no component type " + fullName);
        }

        private static bool FillList(object target, string[] path, string[] names, string bundle)
        {
            for (int i = 0; target != null && i < path.Length; i++)
            {
                // A blank made in this batch gets its own fields filled before the inventory goes into them.
                Component made = target as Component;
                if (made != null && made.needsFill) { made.needsFill = false; Filler.Fill(made); }
                // A component whose object carries the field on another of its components: the field is that one's.
                if (target is Component && !Array.Exists(SerializedData.Authored(target.GetType()), f => f.Name == path[i]))
                    target = ((Component)target).gameObject;
                // A prefab (GameObject) owner: the field is its component's that has one of that name.
                if (target is GameObject)
                    target = Array.Find(((GameObject)target).GetComponents<Component>(),
                        c => Array.Exists(SerializedData.Authored(c.GetType()), f => f.Name == path[i]));
                if (target == null) return false;
                made = target as Component;
                if (made != null && made.needsFill) { made.needsFill = false; Filler.Fill(made); }
                FieldInfo field = Array.Find(SerializedData.Authored(target.GetType()), f => f.Name == path[i]);
                if (field == null) return false;
                if (i < path.Length - 1)
                {
                    target = field.GetValue(target);
                    continue;
                }
                // A field declared with a base type holds the type the designers put there (Engine.AuthorType).
                Type type = Engine.AuthoredType(target.GetType(), field.Name, field.FieldType);
                if (names.Length == 1 && (type.IsEnum || type.IsPrimitive || type == typeof(string)))
                {
                    field.SetValue(target, type.IsEnum ? Enum.Parse(type, names[0]) : Convert.ChangeType(names[0], type, System.Globalization.CultureInfo.InvariantCulture));
                    return true;
                }
                if (names.Length == 1 && typeof(Object).IsAssignableFrom(type))
                {
                    // The named asset's own line may name the script it is (one of the field's type): a prefab of that script.
                    Object asset = Filler.MakeAsset(DeclaredType(bundle, names[0], type) ?? type, names[0]);
                    Inventory(asset, bundle, names[0]);
                    field.SetValue(target, asset);
                    return true;
                }
                Type e = type.IsArray ? type.GetElementType() : SerializedData.IsList(type) ? type.GetGenericArguments()[0] : null;
                if (e != null && (e.IsEnum || e.IsPrimitive || e == typeof(string)))
                {
                    // A list of values (frame numbers, say): the names are the values, in order.
                    IList values = type.IsArray ? (IList)Array.CreateInstance(e, names.Length) : (IList)Activator.CreateInstance(type);
                    for (int n = 0; n < names.Length; n++)
                    {
                        object v = e.IsEnum ? Enum.Parse(e, names[n]) : Convert.ChangeType(names[n], e, System.Globalization.CultureInfo.InvariantCulture);
                        if (type.IsArray) values[n] = v;
                        else values.Add(v);
                    }
                    field.SetValue(target, values);
                    return true;
                }
                if (e == null || !(typeof(Object).IsAssignableFrom(e) || SerializedData.IsSerializable(e, 1))) return false;
                IList items = type.IsArray ? (IList)Array.CreateInstance(e, names.Length) : (IList)Activator.CreateInstance(type);
                for (int n = 0; n < names.Length; n++)
                {
                    object blank = typeof(Object).IsAssignableFrom(e) ? Filler.MakeAsset(e, names[n]) : Cloner.New(e);
                    // An asset with no data of its own (a sprite, a sound) owns no lines: its name may be another asset's.
                    if (blank is GameObject || blank is Component || SerializedData.Authored(e).Length > 0) Inventory(blank, bundle, names[n]);
                    if (type.IsArray) items[n] = blank;
                    else items.Add(blank);
                }
                field.SetValue(target, items);
                return true;
            }
            return false;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        private readonly AssetBundle bundle;

        internal AssetBundleCreateRequest(AssetBundle bundle) { this.bundle = bundle; }

        public AssetBundle assetBundle { get { return bundle; } }
    }
}
