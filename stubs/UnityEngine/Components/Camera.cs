// Stand-in for UnityEngine.Camera and CameraClearFlags (Unity engine): an orthographic camera mapping screen, viewport and world;
// one rendering into a texture leaves a copy of what it sees in the texture.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;
		public Color backgroundColor { get; set; } = new Color(0.192156866f, 0.3019608f, 0.474509805f, 0f);
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }

		// The enabled camera tagged "MainCamera" in the live scene; else the first enabled live camera.
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (GameObject go in Engine.LiveObjects())
				{
					if (!go.activeInHierarchy) continue;
					foreach (Camera c in go.GetComponents<Camera>())
					{
						if (!c.isActiveAndEnabled) continue;
						if (go.CompareTag("MainCamera")) return c;
						if (first == null) first = c;
					}
				}
				return first;
			}
		}

		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		// World units per screen pixel: the view is 2 * orthographicSize high.
		private float UnitsPerPixel { get { return pixelHeight == 0 ? 0f : 2f * orthographicSize / pixelHeight; } }

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 cam = transform.position;
			float k = UnitsPerPixel;
			return new Vector3(cam.x + (position.x - pixelWidth / 2f) * k, cam.y + (position.y - pixelHeight / 2f) * k, cam.z + position.z);
		}

		private Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 cam = transform.position;
			float k = UnitsPerPixel;
			if (k == 0f) return new Vector3(0f, 0f, position.z - cam.z);
			return new Vector3((position.x - cam.x) / k + pixelWidth / 2f, (position.y - cam.y) / k + pixelHeight / 2f, position.z - cam.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 s = WorldToScreenPoint(position);
			return new Vector3(pixelWidth == 0 ? 0f : s.x / pixelWidth, pixelHeight == 0 ? 0f : s.y / pixelHeight, s.z);
		}

		// Renders into targetTexture once. Nothing is drawn here: the texture keeps a copy of what the camera sees, the objects
		// of its rig (its parent's other children; in Unity the layers of its culling mask), as they are now.
		public void Render()
		{
			if (targetTexture == null || transform.parent == null) return;
			targetTexture.picture = Cloner.Picture(targetTexture.name, transform.parent, transform);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			return ScreenToWorldPoint(new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z));
		}
	}

	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}
}
