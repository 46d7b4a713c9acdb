/*
 * Builds a page-turn mesh from twelve 2D control points. Points 0 and 7 are fixed; the others are
 * serialized and read after the Animator is posed. Init stores size, colour and flip, poses the
 * animator at normalized time 1, and then saves the UVs. UpdateVerticies re-poses the animator and
 * emits two triangles and four quads, scaled to width × height, into a static list shared by all
 * instances. That list is copied to the VertexHelper and then cleared. Init must run before any
 * other method, since it sets the animator and UV table.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class ZombiepediaAnimation : MonoBehaviour
{
	private readonly Vector2 v0 = new Vector2(0f, 0f);
	[SerializeField]
	private Vector2 v1;
	[SerializeField]
	private Vector2 v2;
	[SerializeField]
	private Vector2 v3;
	[SerializeField]
	private Vector2 v4;
	[SerializeField]
	private Vector2 v5;
	[SerializeField]
	private Vector2 v6;
	private readonly Vector2 v7 = new Vector2(0f, 1f);
	[SerializeField]
	private Vector2 v8;
	[SerializeField]
	private Vector2 v9;
	[SerializeField]
	private Vector2 v10;
	[SerializeField]
	private Vector2 v11;

	/// <summary>
	/// Static, so every instance fills and empties the same list. Each UpdateVerticies call must
	/// finish filling and clearing it.
	/// </summary>
	private static List<UIVertex> vertices = new List<UIVertex>();

	private Animator animator;

	private int width;
	private int height;
	/// <summary>
	/// UVs keyed by point index. They are captured once in Init, so later pose changes move
	/// positions while texture coordinates stay fixed.
	/// </summary>
	private Dictionary<int, Vector2> uv;

	private Color color;
	private bool flipX;

	public void Init(int width, int height, bool flipX)
	{
		animator = GetComponent<Animator>();
		this.width = width;
		this.height = height;
		this.color = Color.white;
		this.flipX = flipX;

		// Posing before SaveUV means the UVs are read from the point values at normalized time 1.
		SetPageRotatingValue(1f);
		SaveUV();
	}

	private void SaveUV()
	{
		uv = new Dictionary<int, Vector2>();

		PushUV(0, v0);
		PushUV(1, v1);
		PushUV(2, v2);
		PushUV(3, v3);
		PushUV(4, v4);
		PushUV(5, v5);
		PushUV(6, v6);
		PushUV(7, v7);
		PushUV(8, v8);
		PushUV(9, v9);
		PushUV(10, v10);
		PushUV(11, v11);
	}

	private void PushUV(int textureIndex, Vector2 pos)
	{
		// With flipX, x is mirrored: 0.2 becomes 0.8.
		var x = flipX ? 1f - pos.x : pos.x;
		uv[textureIndex] = new Vector2(x, pos.y);
	}

	private UIVertex GetVertex(int textureIndex, Vector2 pos)
	{
		UIVertex vertex = UIVertex.simpleVert;
		var x = flipX ? 1f - pos.x : pos.x;
		// Positions scale by the stored size. With width 194 and x 0.25, the vertex sits at 48.5,
		// or at 145.5 when flipped.
		vertex.position = new Vector2(x * width, pos.y * height);
		// Throws on a missing key if Init has not built the UV table.
		vertex.uv0 = uv[textureIndex];
		vertex.color = color;

		return vertex;
	}

	public void SetPageRotatingValue(float rotating)
	{
		// Speed 0 freezes playback. Play jumps to the normalized time, and Update(0) applies that
		// pose at once so the point fields reflect it.
		animator.speed = 0;
		animator.Play("PageAnimation", 0, rotating);
		animator.Update(0);
	}

	public void SetFade(float fade, Color fadeColor)
	{
		// Lerps from white toward fadeColor. Fade 0 gives white, fade 1 gives fadeColor, and fade
		// 0.5 with black gives mid gray. Alpha keeps the constructor's default of 1.
		color = new Color(
			1f - (1f - fadeColor.r) * fade,
			1f - (1f - fadeColor.g) * fade,
			1f - (1f - fadeColor.b) * fade);
	}

	public void UpdateVerticies(VertexHelper vh, float k, bool debug = false)
	{
		if (!debug)
		{
			SetPageRotatingValue(k);
		}

		// Emits 2 triangles and 4 quads as 6 triangles, 30 vertices in all.
		AddTriangle(2, v2, 4, v4, 3, v3);
		AddTriangle(0, v0, 7, v7, 6, v6);
		AddQuad(9, v9, 10, v10, 4, v4, 2, v2);
		AddQuad(1, v1, 5, v5, 10, v10, 9, v9);
		AddQuad(8, v8, 11, v11, 5, v5, 1, v1);
		AddQuad(0, v0, 6, v6, 11, v11, 8, v8);

		// The list is cleared after the copy so the next call, from any instance, starts empty.
		vh.Clear();
		vh.AddUIVertexTriangleStream(vertices);
		vertices.Clear();
	}

	private void AddTriangle(
		int textureIndex0, Vector2 pos0,
		int textureIndex1, Vector2 pos1,
		int textureIndex2, Vector2 pos2)
	{
		vertices.Add(GetVertex(textureIndex0, pos0));
		// Mirroring x reverses winding, so the last two vertices are swapped to keep the triangle
		// facing the same way.
		if (!flipX)
		{
			vertices.Add(GetVertex(textureIndex1, pos1));
			vertices.Add(GetVertex(textureIndex2, pos2));
		}
		else
		{
			vertices.Add(GetVertex(textureIndex2, pos2));
			vertices.Add(GetVertex(textureIndex1, pos1));
		}
	}

	private void AddQuad(
		int textureIndex0, Vector2 pos0,
		int textureIndex1, Vector2 pos1,
		int textureIndex2, Vector2 pos2,
		int textureIndex3, Vector2 pos3)
	{
		// Each quad is split into triangles a-b-c and a-c-d, with the same winding swap when
		// flipped.
		var a = GetVertex(textureIndex0, pos0);
		var b = GetVertex(textureIndex1, pos1);
		var c = GetVertex(textureIndex2, pos2);
		var d = GetVertex(textureIndex3, pos3);

		vertices.Add(a);
		if (!flipX)
		{
			vertices.Add(b);
			vertices.Add(c);
		}
		else
		{
			vertices.Add(c);
			vertices.Add(b);
		}

		vertices.Add(a);
		if (!flipX)
		{
			vertices.Add(c);
			vertices.Add(d);
		}
		else
		{
			vertices.Add(d);
			vertices.Add(c);
		}
	}
}
