/*
 * Holds UI materials assigned in the inspector and exposes them through a static Instance that
 * Init sets.
 */
using UnityEngine;

/// <summary>
/// Common materials for UI.
/// </summary>
class Materials : ScriptableObject
{
    public static Materials Instance { get; private set; }

    [SerializeField] private Material uiGrayscaleGreenish;

    public Material UIGrayscaleGreenish
    {
        get
        {
            return uiGrayscaleGreenish;
        }
    }

    public void Init()
    {
        Instance = this;
    }
}
