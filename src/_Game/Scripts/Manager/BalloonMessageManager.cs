/*
 * Creates balloon message instances from one serialized prefab. They are placed either under a UI
 * parent at a small offset from a chosen side, or at a world position on the map GUI. CheckBalloon
 * takes a caller-held reference and a spawner delegate and keeps that reference in step with
 * whether a balloon is needed.
 */
using System;
using UnityEngine;

public class BalloonMessageManager : MonoBehaviour
{
    [SerializeField]
    private BalloonMessage prefabMessage;

    /// <summary>
    /// The default float.MinValue means "use the built-in offset", which is 3 units for left, right
    /// and top, and 4 for bottom. For example, left with the default gives (-3, 0) and right with
    /// overlap 10 gives (10, 0). With a null parent the balloon keeps its instantiated transform
    /// and no offset is applied.
    /// </summary>
    public BalloonMessage SpawnBalloon(string message, Transform parent, Corners.CornerType cornerType, bool closeOnClick, float overlap = float.MinValue)
    {
        BalloonMessage instance = Instantiate(prefabMessage);
        instance.Init(cornerType, message, closeOnClick, true);

        if (parent != null)
        {
            // move balloon to tutorial layer, so it will be seen
            RectTransform rt = (RectTransform)instance.transform;
            // Passing false keeps the local values, so the anchoredPosition set below is measured
            // in the parent's space.
            rt.SetParent(parent, false);

            Vector2 pos;
            switch (cornerType)
            {
                case Corners.CornerType.left:
                    pos = new Vector2(-(overlap == float.MinValue ? 3f : overlap), 0f);
                    break;
                case Corners.CornerType.right:
                    pos = new Vector2(overlap == float.MinValue ? 3f : overlap, 0f);
                    break;
                case Corners.CornerType.bottom:
                    pos = new Vector2(0f, -(overlap == float.MinValue ? 4f : overlap));
                    break;
                default:
                    pos = new Vector2(0f, (overlap == float.MinValue ? 3f : overlap));
                    break;
            }

            rt.anchoredPosition = pos;
        }

        return instance;
    }

    public BalloonMessage SpawnBalloonAtMap(string message, Vector3 position, Corners.CornerType cornerType)
    {
        BalloonMessage instance = Instantiate(prefabMessage);
        
        instance.Init(cornerType, message, false, true);

        RectTransform rt = (RectTransform)instance.transform;
        // The world position is set before reparenting with worldPositionStays true, so the
        // balloon stays where it was placed. The scale makes up for map zoom; for example, a HUD
        // zoom of 2 and a ScaleFactor of 4 give a local scale of 0.5.
        rt.position = position;
        var scale = ScreenUtils.GetZoomForHUD() / MapController.Instance.ScaleFactor;
        rt.localScale = new Vector3(scale, scale, 1);
        rt.SetParent(MapController.Instance.MapGUI, true);
        MapController.Instance.UpdateSiblingByZ(MapController.Instance.MapGUI);

        return instance;
    }

    /// <summary>
    /// Closes and clears the balloon when it is no longer needed, and spawns one only when it is
    /// needed and none exists. Calling this every frame therefore never stacks duplicates.
    /// </summary>
    public void CheckBalloon(bool needBalloon, ref BalloonMessage currentMessage, Func<BalloonMessage> balloonSpawner)
    {
        if (!needBalloon && currentMessage != null)
        {
            currentMessage.Close();
            currentMessage = null;
        }

        if (needBalloon && currentMessage == null)
        {
            currentMessage = balloonSpawner();
        }
    }
}
