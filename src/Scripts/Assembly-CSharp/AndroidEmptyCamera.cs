/*
 * Holds an empty Awake, so adding this component does nothing at startup.
 */
using UnityEngine;

public class AndroidEmptyCamera : MonoBehaviour
{
    private void Awake()
    {
    }
}
