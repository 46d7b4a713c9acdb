/*
 * Gives an ImageWithoutTexture its own copy of a line-pattern material, in edit mode and play
 * mode, and sets spacing, two colors and a vertical origin on it. UpdateMaterial makes the copy
 * once, when copyMaterial is on and a base material is set, and removes it when copyMaterial is
 * off. DestroyMaterial frees the copy and puts the base material back on the image. The origin is
 * the image's height above the outermost parent canvas divided by that canvas's vertical world
 * scale.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode, RequireComponent(typeof(ImageWithoutTexture))]
public class DiagonalLines:MonoBehaviour
{
    [SerializeField] private Material baseMaterial;
    [SerializeField] private int spacing;
    [SerializeField] private Color lineColor1;
    [SerializeField] private Color lineColor2;

    /// <summary>
    /// When false, UpdateMaterial removes any copy and the image goes back to the shared base
    /// material.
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
        // The copy is freed on disable only in edit mode. In play mode it survives a disable and
        // is freed in OnDestroy.
        if(!Application.isPlaying)
            DestroyMaterial();
    }

    private void Start()
    {

        // Repeats the attempt from OnEnable, which may have returned early. Once a copy exists,
        // the call changes nothing.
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


            var canvases = GetComponentsInParent<Canvas>();
            if (canvases.Length == 0) return;

            // GetComponentsInParent lists the nearest canvas first, so the last entry is the
            // outermost one.
            var canvas = canvases[canvases.Length - 1];
            // A zero vertical scale would be a divisor below, so no copy is made.
            if (canvas.transform.lossyScale.y == 0)
            {
                return;
            }

            // E.g. an image at world y 300 under a canvas at y 100 with scale 0.5 gives an originY
            // of 400.
            float originY = (transform.position.y - canvas.transform.position.y) / canvas.transform.lossyScale.y;

            copiedMaterial = new Material(baseMaterial);
            copiedMaterial.name += "(Copy)";
            GetImage().material = copiedMaterial;

            copiedMaterial.SetFloat("_Spacing", spacing);
            copiedMaterial.SetColor("_LineColor1", lineColor1);
            copiedMaterial.SetColor("_LineColor2", lineColor2);
            copiedMaterial.SetFloat("_OriginY", originY);
        }
    }

    private void DestroyMaterial()
    {
        if (copiedMaterial != null)
        {
            // Destroy cannot be used outside play mode, so DestroyImmediate is used there.
            if (Application.isPlaying)
            {
                Destroy(copiedMaterial);

            }
            else
            {
                DestroyImmediate(copiedMaterial);
            }

            copiedMaterial = null;

            if (image != null)
                image.material = baseMaterial;
        }

    }
}
