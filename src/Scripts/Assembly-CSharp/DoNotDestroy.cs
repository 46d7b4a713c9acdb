/*
 * Keeps the first DoNotDestroy object alive across scene loads and destroys any later copies
 * during Awake.
 */
using UnityEngine;

public class DoNotDestroy : MonoBehaviour
{
    private static DoNotDestroy instance;

    private void Awake()
    {
        if (instance != null)
        {
            Object.Destroy(base.gameObject);
            return;
        }
        instance = this;
        Object.DontDestroyOnLoad(base.gameObject);
    }
}
