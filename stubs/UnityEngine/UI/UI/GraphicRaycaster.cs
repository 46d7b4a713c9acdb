// Stand-in for UnityEngine.UI.GraphicRaycaster (Unity UI): the component that lets a canvas's graphics take pointer events.
// The stand-in's event system raycasts every canvas's graphics itself (Graphic.RaycastAll), so it holds nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
