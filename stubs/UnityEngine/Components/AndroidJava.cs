// Stand-in for UnityEngine.AndroidJavaObject, AndroidJavaClass and AndroidJavaProxy (Unity engine): the Java bridge,
// whose Java side isn't here: calls do nothing but log (the Java class, the method and its arguments, as the plug-in
// would receive them) and return the type's default, and a Java object asked for is a blank instance of the asked class.
using System;
using System.Linq;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		// The Java class this object stands for.
		internal string javaClass = "java.lang.Object";

		public void Call(string methodName, params object[] args)
		{
			Debug.Log("[java] " + javaClass + "." + methodName + "(" + string.Join(", ", args.Select(a => a is AndroidJavaProxy ? a.GetType().Name : Convert.ToString(a))) + ")");
		}

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { javaClass = className; }

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(ReturnType))) return (ReturnType)(object)new AndroidJavaObject { javaClass = javaClass };
			return default(ReturnType);
		}
	}

	public class AndroidJavaProxy
	{
		public AndroidJavaProxy(string javaInterface) { }
	}
}
