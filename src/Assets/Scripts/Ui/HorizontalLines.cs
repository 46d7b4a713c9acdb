/*
 * Gives its ImageWithoutTexture a private copy of a line-pattern material, in edit and play mode,
 * with spacing, two colors and a vertical origin set on it. UpdateMaterial creates the copy once
 * when copyMaterial is on, a base material is set and a usable canvas is found, and removes it
 * when copyMaterial is off. DestroyMaterial frees the copy and restores the base material. Origins
 * from the image's own position or from SetOriginY are measured from the outermost parent canvas
 * and divided by its vertical world scale.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode, RequireComponent(typeof(ImageWithoutTexture))]
public class HorizontalLines:MonoBehaviour
{
    [SerializeField] private Material baseMaterial;
    [SerializeField] private int spacing;
    [SerializeField] private Color lineColor1;
    [SerializeField] private Color lineColor2;

    /// <summary>
    /// When false, UpdateMaterial removes any copy and the image uses the shared base material.
    /// </summary>
    [SerializeField] private bool copyMaterial = true;
    private ImageWithoutTexture image;
    private Material copiedMaterial;

    private void OnEnable()
    {
        UpdateMaterial();
    }

    private void OnDisable()
    {
        // The copy is freed on disable only in edit mode. In play mode it lasts until OnDestroy.
        if(!Application.isPlaying)
            DestroyMaterial();
    }

    private void Start()
    {
        // Retries creation if OnEnable found no usable canvas. Once a copy exists, the call does
        // nothing.
        UpdateMaterial();
    }

    private void OnDestroy()
    {
        DestroyMaterial();
    }

    private ImageWithoutTexture GetImage()
    {
        if (image == null)
        {
            image = GetComponent<ImageWithoutTexture>();
        }
        return image;
    }

    public void UpdateMaterial()
    {
        if (!copyMaterial && copiedMaterial != null)
        {
            DestroyMaterial();
            return;
        }

        if (copyMaterial && copiedMaterial == null && baseMaterial != null)
        {
            var canvas = GetParentCanvas();
            if (canvas == null)
                return;

            copiedMaterial = new Material(baseMaterial);
            copiedMaterial.name += "(Copy)";
            GetImage().material = copiedMaterial;

            copiedMaterial.SetFloat("_Spacing", spacing);
            copiedMaterial.SetColor("_LineColor1", lineColor1);
            copiedMaterial.SetColor("_LineColor2", lineColor2);

            // E.g. an image at world y 300 under a canvas at y 100 with scale 0.5 gives an originY
            // of 400.
            float originY = (transform.position.y - canvas.transform.position.y) / canvas.transform.lossyScale.y;
            copiedMaterial.SetFloat("_OriginY", originY);
        }
    }

    public void DestroyMaterial()
    {
        if (copiedMaterial != null)
        {
            if (Application.isPlaying)
            {
                // Destroy cannot be used outside play mode, so DestroyImmediate is used there.
                Destroy(copiedMaterial);
            }
            else
            {
                DestroyImmediate(copiedMaterial);
            }

            copiedMaterial = null;

            // image is only filled by GetImage, which ran when the copy was assigned.
            if (image != null)
                image.material = baseMaterial;
        }
    }

    /// <summary>
    /// Returns the last entry of GetComponentsInParent, which is the outermost canvas. Returns null
    /// if there is no canvas or its vertical scale is zero, since callers divide by that scale.
    /// </summary>
    private Canvas GetParentCanvas()
    {
        var canvases = GetComponentsInParent<Canvas>();
        if (canvases.Length == 0)
            return null;

        var canvas = canvases[canvases.Length - 1];
        if (canvas.transform.lossyScale.y == 0)
            return null;

        return canvas;
    }

    public void SetOriginY(float originWorldY)
    {
        // This only takes effect while a copy exists. E.g. a world y of 250 with the canvas at 50
        // and scale 2 gives 100.
        if (copyMaterial && copiedMaterial != null)
        {
            var canvas = GetParentCanvas();
            if (canvas == null)
                return;

            float originY = (originWorldY - canvas.transform.position.y) / canvas.transform.lossyScale.y;
            copiedMaterial.SetFloat("_OriginY", originY);
        }
    }
}
