/*
 * Flags its GameObject as destroyed once Unity destroys the component, and lets callers ask
 * whether a GameObject is gone or flagged.
 */
using UnityEngine;

public class DestroyListener : MonoBehaviour
{
    public bool Destroyed { get; private set; }

    public static bool IsDestroyCalled(GameObject o)
    {
        // Unity's overloaded null check also holds for objects already destroyed.
        if (o == null)
        {
            return true;
        }
        DestroyListener component = o.GetComponent<DestroyListener>();
        if (component == null)
        {
            // Without a listener the object counts as not destroyed.
            return false;
        }
        return component.Destroyed;
    }

    public void MarkAsDestroyed()
    {
        Destroyed = true;
    }

    private void OnDestroy()
    {
        MarkAsDestroyed();
    }
}
