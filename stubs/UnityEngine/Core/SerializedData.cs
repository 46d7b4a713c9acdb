// Stand-in for Unity's serializer rules (Unity engine): which fields of a script or [Serializable] class are serialized data.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializedData
    {
        private static readonly Dictionary<Type, FieldInfo[]> authored = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, FieldInfo[]> state = new Dictionary<Type, FieldInfo[]>();

        // Engine stand-ins (the UnityEngine* assemblies) keep all their state in fields; the game's scripts follow Unity's rules.
        internal static bool IsEngineType(Type t)
        {
            string n = t.Assembly.GetName().Name;
            return n == "UnityEngine" || n.StartsWith("UnityEngine.", StringComparison.Ordinal);
        }

        // Fields as the editor shows them: public or [SerializeField], of a type Unity serializes.
        internal static FieldInfo[] Authored(Type type)
        {
            FieldInfo[] fields;
            if (authored.TryGetValue(type, out fields)) return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            foreach (FieldInfo f in AllFields(type))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsNotSerialized
                    && IsSerializable(f.FieldType, 0))
                    list.Add(f);
            return authored[type] = list.ToArray();
        }

        // Fields Instantiate copies: Unity's serialized ones; for engine stand-ins all but delegates.
        internal static FieldInfo[] Copied(Type type)
        {
            FieldInfo[] fields;
            if (state.TryGetValue(type, out fields)) return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            foreach (FieldInfo f in AllFields(type))
            {
                if (IsEngineType(f.DeclaringType))
                {
                    if (!typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsInitOnly) list.Add(f);
                }
                else if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsNotSerialized
                    && IsSerializable(f.FieldType, 0))
                    list.Add(f);
            }
            return state[type] = list.ToArray();
        }

        private static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral) yield return f;
        }

        internal static bool IsSerializable(Type t, int depth)
        {
            if (depth > 2) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested collections pass here while the depth stays within 2, so an int[][] or
            // List<int[]> field counts as serializable. Unity's serializer skips arrays or lists
            // whose elements are themselves arrays or lists.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), depth + 1);
            if (IsList(t)) return IsSerializable(t.GetGenericArguments()[0], depth + 1);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
            if (IsEngineType(t)) return true;
            return t.IsSerializable && !t.IsGenericTypeDefinition && (t.Namespace == null || !(t.Namespace == "System" || t.Namespace.StartsWith("System.", StringComparison.Ordinal)));
        }

        internal static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
    }
}
