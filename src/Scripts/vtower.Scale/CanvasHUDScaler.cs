/*
 * Sets the canvas scale factor to ScreenUtils' HUD zoom once, on Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasHUDScaler : MonoBehaviour
{
    private void Awake()
    {
        CanvasScaler scaler = GetComponent<CanvasScaler>();
        var zoom = ScreenUtils.GetZoomForHUD();
        scaler.scaleFactor = zoom;
    }
}
