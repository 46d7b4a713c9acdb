/*
 * Tints a UI Image by rotating the hue of its colours. It builds a 3x3 rotation inside a Matrix4x4
 * and writes it to the material's _HueMatrix property. On enable it remembers the Image's current
 * material; UpdateMaterial then assigns either the shared hue material or a private copy of it,
 * and ApplyHue writes the matrix for hueDegrees. Disabling restores the remembered material and,
 * outside play mode, also destroys the copy, while OnDestroy always destroys it.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(Image))]
public class HueShader : MonoBehaviour
{
	[SerializeField]
	private Material materialHue;
	[SerializeField,Range(-180,180)]
	private float hueDegrees = 120;
	[SerializeField]
	private bool copyHueMaterial = true;
	[SerializeField]
	private bool realistic;

	private Image image;
	private Material originalMaterial;
	private Material copiedHueMaterial;

	private int hueMatrixPropertyId;
		
	private int HueMatrixPropertyId
	{
		get
		{ 
			// Looks up the property id on first use and reuses it afterwards.
			return       hueMatrixPropertyId != 0 ?       hueMatrixPropertyId :      (hueMatrixPropertyId = Shader.PropertyToID("_HueMatrix")); 
		}
	}
	
	private Image Image
	{ get { return image ?? (image = GetComponent<Image>()); } }
	
	void OnEnable()
	{
		// Must run before UpdateMaterial replaces the material, or the hue material would be
		// remembered as the original.
		originalMaterial = Image.material;

		UpdateMaterial();
		ApplyHue();
	}
	
	void OnDisable()
	{
		if (!Application.isPlaying)
		{
			DestroyMaterial();
		}
		
		image.material = originalMaterial;
	}
	
	void OnDestroy()
	{
		DestroyMaterial();
	}
	
	private void ApplyHue()
	{
		// With copying on, the matrix goes to the copy so the shared asset stays unchanged. If the
		// chosen material is missing, nothing is written.
		var material = copyHueMaterial ? copiedHueMaterial : materialHue;
		if (material == null)
		{
			return;
		}
		
		// Example: the default 120 degrees gives t of about 2.094 radians, with cos -0.5 and sin
		// about 0.866.
		float t = hueDegrees * Mathf.Deg2Rad;
		Matrix4x4 matrix = realistic ? CreateRealisticHueMatrix(t) : CreateSimpleHueMatrix(t);
		material.SetMatrix(HueMatrixPropertyId, matrix);
	}

	/// <summary>
	/// Creates the full-color rotation matrix for a given value in radians.
	/// </summary>
	/// <param name="angleInRadians">Angle in radians.</param>
	private Matrix4x4 CreateRealisticHueMatrix(float angleInRadians)
	{
		float cosValue = Mathf.Cos(angleInRadians);
		float sinValue = Mathf.Sin(angleInRadians);

		var first = new Matrix4x4();
		var second = new Matrix4x4();
		var third = new Matrix4x4();

		first.SetRow(0, new Vector4(0.213f    , 0.715f    , 0.072f ));
		first.SetRow(1, new Vector4(0.213f    , 0.715f    , 0.072f ));
		first.SetRow(2, new Vector4(0.213f    , 0.715f    , 0.072f ));

		second.SetRow(0, new Vector4(0.787f, -0.715f, -0.072f));
		second.SetRow(1, new Vector4(-0.213f   , 0.285f   , -0.072f ));
		second.SetRow(2, new Vector4(-0.213f, -0.715f, 0.928f));

		third.SetRow(0, new Vector4(-0.213f, -0.715f, 0.928f));
		third.SetRow(1, new Vector4(0.143f    , 0.140f    , -0.283f  ));
		third.SetRow(2, new Vector4(-0.787f, 0.715f, 0.072f));
		
		// The result is first + cos*second + sin*third. At angle 0 it reduces to first + second,
		// which is the identity on the top-left 3x3; for row 0 that is 0.213 + 0.787 = 1, 0.715 -
		// 0.715 = 0 and 0.072 - 0.072 = 0.
		Matrix4x4 mat = MatrixUtils.Sum(MatrixUtils.Sum(first, MatrixUtils.Mul(cosValue, second)), MatrixUtils.Mul(sinValue, third));
		
		return mat;
	}
	
	/// <summary>
	/// Creates a simple hue rotation matrix.
	/// </summary>
	/// <param name="angleInRadians">The angle in radians.</param>
	private Matrix4x4 CreateSimpleHueMatrix(float angleInRadians)
	{
		float cosValue = Mathf.Cos(angleInRadians);
		float sinValue = Mathf.Sin(angleInRadians);
		
		var axis = new Vector3(1, 1, 1).normalized;
		
		var matrix = new Matrix4x4();
		matrix.SetRow(0, new Vector4(      0f, -axis.z,  axis.y));
		matrix.SetRow(1, new Vector4( axis.z,       0f, -axis.x));
		matrix.SetRow(2, new Vector4(-axis.y,  axis.x,       0f));
		
		// Rodrigues' formula I + sin*K + (1 - cos)*K*K, where K is the cross-product matrix of the
		// unit grey axis (1,1,1)/sqrt(3). Because K times (1,1,1) is zero, pure greys stay fixed
		// while other colours rotate around them.
		var result = MatrixUtils.Sum(Matrix4x4.identity, MatrixUtils.Mul(sinValue, matrix));
		result = MatrixUtils.Sum(result, MatrixUtils.Mul(1 - cosValue, matrix * matrix));
		return result;
	}

    // Public methods
    public void UpdateMaterial()
    {
        // Handles three cases. If copying is off but a copy still exists, the copy is destroyed.
        // If copying is on and there is no copy yet, one is made from materialHue. Otherwise the
        // existing state is kept. The Image material is then set to match the mode, and it becomes
        // null if copying is on and materialHue is unset.
        if (!copyHueMaterial && copiedHueMaterial != null)
        {
            DestroyMaterial();
        }
        else if (copyHueMaterial && copiedHueMaterial == null && materialHue != null)
        {
            copiedHueMaterial = new Material(materialHue);
            copiedHueMaterial.name += "(Copy)";
            Image.material = copiedHueMaterial;
        }

        if (copyHueMaterial)
        {
            Image.material = copiedHueMaterial;
        }
        else
        {
            Image.material = materialHue;
        }
    }

    /// <summary>
    /// Uses Destroy in play mode and DestroyImmediate in edit mode. If the Image was already
    /// fetched, it also puts the remembered original material back on it.
    /// </summary>
    private void DestroyMaterial()
    {
        if (copiedHueMaterial != null)
        {
            if (Application.isPlaying)
            {
                Destroy(copiedHueMaterial);
            }
            else
            {
                DestroyImmediate(copiedHueMaterial);
            }

            copiedHueMaterial = null;

            if (image != null)
            {
                image.material = originalMaterial;
            }
        }
    }
}
