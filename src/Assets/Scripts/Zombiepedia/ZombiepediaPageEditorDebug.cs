/*
 * Previews the page-turn mesh in the editor. A slider value is clamped to 0..1 and fed to the
 * animation, and the mesh is rebuilt every frame from gr using this sprite's texture.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ZombiepediaPageEditorDebug : Graphic
{
	[SerializeField]
	private ZombiepediaAnimation gr;
	[SerializeField]
	private Sprite image;
	[SerializeField]
	private float overrideK;

	// Variables
	private float lastOverrideK;

	public override Texture mainTexture
	{
		get
		{
			return image.texture;
		}
	}

	protected override void OnEnable()
	{
		// Init also poses the animation at normalized time 1 before the base graphic is enabled.
		gr.Init(194, 256, false);
		base.OnEnable();
	}

	private void Update()
	{
		// Only a changed value is clamped and pushed, so the animator is not re-posed every frame.
		if (lastOverrideK != overrideK)
		{
			overrideK = Mathf.Clamp(overrideK, 0f, 1f);
			lastOverrideK = overrideK;
			gr.SetPageRotatingValue(overrideK);
		}

		SetAllDirty();
	}

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		// Debug true keeps the pose set by overrideK instead of re-posing at 0.
		gr.UpdateVerticies(vh, 0, true);
	}
}
