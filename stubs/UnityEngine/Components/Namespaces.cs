// Stand-in for UnityEngine.Serialization.FormerlySerializedAsAttribute and the UnityEngine.AI, .Rendering and .Assertions
// namespaces (Unity engine): src names these namespaces in using lines only; each holds the one type below.
using System;

namespace UnityEngine.Serialization
{
	// Tells Unity's serializer the field's old name; the stand-in keeps no serialized data, so it only marks the field.
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
	public class FormerlySerializedAsAttribute : Attribute
	{
		public FormerlySerializedAsAttribute(string oldName) { }
	}
}

namespace UnityEngine.AI
{
	// Unity's navigation-mesh agent; nothing in src uses it beyond the namespace.
	public class NavMeshAgent : Behaviour { }
}

namespace UnityEngine.Rendering
{
	// Unity's sorting group; nothing in src uses it beyond the namespace.
	public class SortingGroup : Behaviour { }
}

namespace UnityEngine.Assertions
{
	// Unity's assertions; nothing in src calls them beyond the namespace.
	public static class Assert { }
}
