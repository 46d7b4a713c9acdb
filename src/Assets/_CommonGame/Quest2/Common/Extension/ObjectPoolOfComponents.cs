using System.Collections.Generic;
using UnityEngine;

// Keeps the instances of a prefab for reuse: Get hands out a kept one (or a new instance), ReturnObject puts
// one back, inactive, under the pool.
public class ObjectPool<T> : MonoBehaviour where T : Component
{
    [SerializeField]
    private T prefab;

    private readonly Stack<T> pooled = new Stack<T>();

    public T Get()
    {
        while (pooled.Count > 0)
        {
            T kept = pooled.Pop();
            if (kept != null)
            {
                kept.gameObject.SetActive(true);
                return kept;
            }
        }

        T created = Instantiate(prefab);
        created.gameObject.SetActive(true);
        return created;
    }

    public virtual void ReturnObject(T t)
    {
        t.gameObject.SetActive(false);
        t.transform.SetParent(transform, false);
        pooled.Push(t);
    }
}
