// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture and their enums (Unity engine): sizes and plain pixel storage.
using System;

namespace UnityEngine
{
	public class Texture : Object
	{
		protected int textureWidth;
		protected int textureHeight;

		public virtual int width { get { return textureWidth; } set { textureWidth = value; } }
		public virtual int height { get { return textureHeight; } set { textureHeight = value; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public int anisoLevel { get; set; } = 1;
	}

	public class Texture2D : Texture
	{
		private Color[] pixels;
		// Textures made by code are readable; a blank asset (imported, not marked readable) is not.
		internal bool readable = true;

		// A blank texture asset, as the stand-in fills a texture field that Unity would fill from scene data.
		private Texture2D() : this(0, 0, TextureFormat.RGBA32, false)
		{
			readable = false;
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			textureWidth = width;
			textureHeight = height;
			pixels = new Color[Math.Max(0, width * height)];
		}

		private void CheckReadable()
		{
			if (!readable)
				throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
		}

		public Color GetPixel(int x, int y)
		{
			CheckReadable();
			if (textureWidth == 0 || textureHeight == 0) return new Color(0f, 0f, 0f, 0f);
			x = Mathf.Clamp(x, 0, textureWidth - 1);
			y = Mathf.Clamp(y, 0, textureHeight - 1);
			return pixels[y * textureWidth + x];
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			CheckReadable();
			if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > textureWidth || y + blockHeight > textureHeight)
				throw new ArgumentException("Texture rectangle is out of bounds");
			Color[] block = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				Array.Copy(pixels, (y + j) * textureWidth + x, block, j * blockWidth, blockWidth);
			return block;
		}

		public void SetPixels(Color[] colors)
		{
			CheckReadable();
			if (colors == null || colors.Length != pixels.Length)
				throw new ArgumentException("Array size must be width * height of the texture");
			Array.Copy(colors, pixels, colors.Length);
		}

		public void Apply() { CheckReadable(); }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			textureWidth = width;
			textureHeight = height;
		}

		// What the last render left in the texture: a copy of the objects the camera saw (Engine.PictureOf).
		internal GameObject picture;

		public void DiscardContents() { picture = null; }
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureFormat
	{
		ARGB32 = 5,
		RGBA32 = 4
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0
	}

	public enum RenderTextureReadWrite
	{
		Default = 0,
		Linear = 1,
		sRGB = 2
	}
}
