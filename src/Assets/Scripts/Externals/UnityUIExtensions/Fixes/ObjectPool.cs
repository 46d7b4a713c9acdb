// The pool behind ListPool<T>: objects handed back are kept and handed out again.

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PRILEVIO.UnityEngine.UI
{
	internal class ObjectPool<T> where T : new()
	{
		private readonly Stack<T> released = new Stack<T>();
		private readonly UnityAction<T> onGet;
		private readonly UnityAction<T> onRelease;

		// onGet / onRelease (may be null) prepare an object when it is handed out / when it comes back.
		public ObjectPool(UnityAction<T> onGet, UnityAction<T> onRelease)
		{
			this.onGet = onGet;
			this.onRelease = onRelease;
		}

		public T Get()
		{
			T item = released.Count > 0 ? released.Pop() : new T();
			if (onGet != null)
				onGet(item);
			return item;
		}

		public void Release(T item)
		{
			if (released.Contains(item))
			{
				Debug.LogWarning("ObjectPool: the object is back already");
				return;
			}
			if (onRelease != null)
				onRelease(item);
			released.Push(item);
		}
	}
}
