// Stand-in for UnityEngine.Renderer and UnityEngine.SpriteRenderer (Unity engine): what draws a sprite; nothing is drawn, the state is kept.
namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material instance;

		public bool enabled { get; set; } = true;

		// As in Unity, reading gives this renderer's own material (a blank one if none was given).
		public Material material
		{
			get
			{
				if (instance == null) instance = new Material((Shader)null);
				return instance;
			}
			set { instance = value; }
		}

		public int sortingOrder { get; set; }
	}

	public class SpriteRenderer : Renderer
	{
		// Scene data, as Unity serializes it: the stand-in's filling gives a renderer a blank sprite.
		[SerializeField] private Sprite m_Sprite;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
	}
}
