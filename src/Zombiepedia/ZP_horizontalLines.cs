/*
 * Draws a stack of horizontal bars as one UI mesh. Draw marks the vertices dirty, and the canvas
 * later calls OnPopulateMesh to emit one quad per line.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ZP_horizontalLines : Graphic
{
	/// <summary>
	/// A four-vertex buffer reused for every quad. It is overwritten before each AddUIVertexQuad
	/// call.
	/// </summary>
	private readonly UIVertex[] tempVerts = new UIVertex[4];

	[SerializeField]
	private Color lineColor = Color.white;

	[SerializeField]
	private float spacing = 10f;

	[SerializeField]
	private int lines = 10;

	[SerializeField]
	private float width = 100f;
	[SerializeField]
	private float height = 1f;

	public void Draw()
	{
		SetVerticesDirty();
	}

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		// Clearing first keeps old quads from piling up on each rebuild.
		vh.Clear();

		float bottom = 0f;
		// Bars run from x 0 to x width in local space, not from the rect's size.
		float top = width;
		for (int i = 0; i < lines; ++i)
		{
			// Each bar sits height + spacing above the previous one. With spacing 10 and height 1,
			// bar 2 spans y 22 to 23.
			float down = i * (spacing + height);
			float up = down + height;

			AssignVert(0, bottom, down);
			AssignVert(1, bottom, up);
			AssignVert(2, top, up);
			AssignVert(3, top, down);

			vh.AddUIVertexQuad(tempVerts);
		}
	}

	private void AssignVert(int n, float x, float y)
	{
		UIVertex vert = UIVertex.simpleVert;
		vert.position = new Vector3(x, y);
		vert.color = lineColor;
		tempVerts[n] = vert;
	}
}
