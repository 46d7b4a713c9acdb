using UnityEngine;

/// <summary>
/// Color overlay of the main camera's picture: the set's tint, turned to the final wave's color.
/// </summary>
public class ScreenColorOverlay : MonoBehaviour
{
    public Color overlayColor = Color.white;

    [Range(0f, 1f)]
    public float intensity;
}
