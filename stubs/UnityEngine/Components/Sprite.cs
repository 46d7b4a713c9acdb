// Stand-in for UnityEngine.Sprite (Unity engine): a rectangle of a texture with a pivot, measured in world units by pixelsPerUnit.
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		private const float BlankSize = 100f;

		private Texture2D spriteTexture;
		private Rect spriteRect;
		private Vector2 pivotPixels;
		private float unitPixels;

		// A blank sprite, as the stand-in fills a sprite field that Unity would fill from scene data:
		// 100x100 pixels of a texture scripts can't read, pivot in the middle, a pixel a world unit (the game's scale).
		internal Sprite()
		{
			spriteTexture = new Texture2D((int)BlankSize, (int)BlankSize, TextureFormat.RGBA32, false);
			spriteTexture.readable = false;
			spriteRect = new Rect(0f, 0f, BlankSize, BlankSize);
			pivotPixels = new Vector2(BlankSize / 2f, BlankSize / 2f);
			unitPixels = 1f;
		}

		private Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			spriteTexture = texture;
			spriteRect = rect;
			pivotPixels = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			unitPixels = pixelsPerUnit;
		}

		// pivot: relative to the rect (0..1), as in Unity.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return new Sprite(texture, rect, pivot, pixelsPerUnit);
		}

		public Texture2D texture { get { return spriteTexture; } }
		public Rect rect { get { return spriteRect; } }
		// In pixels from the rect's bottom-left corner.
		public Vector2 pivot { get { return pivotPixels; } }
		public float pixelsPerUnit { get { return unitPixels; } }

		public Bounds bounds
		{
			get
			{
				float ppu = unitPixels == 0f ? 1f : unitPixels;
				Vector3 size = new Vector3(spriteRect.width / ppu, spriteRect.height / ppu, 0f);
				Vector3 center = new Vector3((spriteRect.width / 2f - pivotPixels.x) / ppu, (spriteRect.height / 2f - pivotPixels.y) / ppu, 0f);
				return new Bounds(center, size);
			}
		}
	}
}
