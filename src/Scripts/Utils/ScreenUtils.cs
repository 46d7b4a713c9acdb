/*
 * Computes integer zoom factors from the screen size for the battle camera, the HUD and the
 * splash, and maps touch points to battle coordinates. GetHUDHeight divides the screen height by
 * the HUD zoom.
 */
using Plugins;
using System;
using UnityEngine;

public static class ScreenUtils {
    public const int MinHUDHeight = 320;

    public static int GetZoomForBattleCamera() {
        int screenWidth = Screen.width;
        int screenHeight = Screen.height;
        int virtualWidth = 766;
        int virtualHeight = 410;
        // Rounded-up ratios where the larger one wins, so the zoomed virtual area covers both
        // axes. For 1920x1080, 1919 / 766 + 1 = 3 and 1079 / 410 + 1 = 3, giving zoom 3.
        int zoomWidth = (screenWidth - 1) / virtualWidth + 1;
        int zoomHeight = (screenHeight - 1) / virtualHeight + 1;
        int zoom = Math.Max(zoomWidth, zoomHeight);
        return zoom;
    }

    public static int GetZoomForHUD() {
        int screenHeight = Screen.height;
        int hudMinHeight = MinHUDHeight;
        if (600 <= screenHeight && screenHeight < 640) {
            hudMinHeight = 300;
        }
        // Division rounds down. Height 1080 gives 1080 / 320 = 3, height 620 uses 300 and gives 2,
        // and heights below the minimum get 1.
        int zoom = screenHeight >= hudMinHeight ? screenHeight / hudMinHeight : 1;
        return zoom;
    }

    public static int GetZoomForSplash() {
        int width = IOSUIScreen.GetWidth();
        int height = IOSUIScreen.GetHeight();
        int minSide = Math.Max(width, height);
        int maxSide = Math.Max(Screen.width, Screen.height);
        int value = maxSide / minSide;
        bool isRetina7 = minSide < 736;
        int zoom = isRetina7 ? 2 * value : 4 * value;
        IOSLogger.Log("GetZoomForSplash returns " + zoom);
        return zoom;
    }

    public static int GetHUDHeight() {
        return Screen.height / GetZoomForHUD();
    }

    public static void ScreenToBattlePoint(Camera camera,
                                           Vector3 touchPoint,
                                           float distanceToFinger,
                                           out Vector3 battlePoint,
                                           out Vector3 cursorPoint,
                                           float itemMinDistX,
                                           float itemMaxDistX) {
        Vector3 point = camera.ScreenToWorldPoint(touchPoint);
        // World y divided by 0.5, plus distanceToFinger, becomes the depth, and y is then
        // flattened to 0. cursorPoint keeps the unclamped values, while battlePoint is clamped to
        // the item x range and the road z range.
        float z = point.y / 0.5f + distanceToFinger;
        point.y = 0;
        battlePoint = cursorPoint = point;
        cursorPoint.z = z;
        battlePoint.x = Mathf.Clamp(battlePoint.x,
                                    itemMinDistX,
                                    itemMaxDistX);
        z = Mathf.Clamp(z,
                        GameController.RoadMinZ,
                        GameController.RoadMaxZ);
        battlePoint.z = z;
    }
}
