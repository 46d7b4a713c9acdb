/*
 * Keeps this object's Camera enabled until the content graphic gets a canvas depth other than -1,
 * then switches off both the camera and this script.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class CameraScroller : MonoBehaviour
{
	[SerializeField] [FormerlySerializedAs("_content")] private Graphic content;

    private void Update()
    {
        if (content.depth != -1)
        {
            GetComponent<Camera>().enabled = false;
            this.enabled = false;
        }
    }
}
