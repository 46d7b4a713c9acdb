/*
 * Draws a flat-colored rectangle as a maskable UI graphic, with no texture. It fills its
 * pixel-adjusted rect with a single quad in the graphic's color, and the texture property ignores
 * any assigned value.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageWithoutTexture : MaskableGraphic
{
    protected ImageWithoutTexture()
    {
        // With legacy generation off, the mesh is built through the VertexHelper overload below.
        this.useLegacyMeshGeneration = false;
    }

    public override Texture mainTexture
    {
        get
        {
            return null;
        }
    }

    public Texture texture
    {
        get
        {
            return null;
        }
        set
        {
        }
    }

    public override Material materialForRendering
    {
        get
        {
            // Returns the assigned material as it is.
            return this.material;
        }
    }

    protected override void UpdateMaterial()
    {
        if (!IsActive())
        {
            return;
        }

        canvasRenderer.materialCount = 1;
        canvasRenderer.SetMaterial(materialForRendering, 0);
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        Rect r = GetPixelAdjustedRect();
        // Packs the rect as (xMin, yMin, xMax, yMax).
        Vector4 v = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);
        Color32 color32 = color;

        // Corners go bottom-left, top-left, top-right, bottom-right, all with zero UVs since
        // nothing is sampled.
        vh.AddVert(new Vector3(v.x, v.y), color32, new Vector2());
        vh.AddVert(new Vector3(v.x, v.w), color32, new Vector2());
        vh.AddVert(new Vector3(v.z, v.w), color32, new Vector2());
        vh.AddVert(new Vector3(v.z, v.y), color32, new Vector2());

        // The two triangles 0-1-2 and 2-3-0 cover the whole quad.
        vh.AddTriangle(0, 1, 2);
        vh.AddTriangle(2, 3, 0);
    }
}
