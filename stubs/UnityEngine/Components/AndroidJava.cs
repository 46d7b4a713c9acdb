// Stand-in for UnityEngine.AndroidJavaObject, AndroidJavaClass and AndroidJavaProxy (Unity engine): the Java bridge,
// whose Java side isn't here: calls do nothing and return the type's default, and a
// Java object asked for is a blank one whose calls do nothing.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public void Call(string methodName, params object[] args) { }

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { }

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(ReturnType))) return (ReturnType)(object)new AndroidJavaObject();
			return default(ReturnType);
		}
	}

	public class AndroidJavaProxy
	{
		public AndroidJavaProxy(string javaInterface) { }
	}
}
