// Stand-in for UnityEngine.Material and UnityEngine.Shader (Unity engine): a material's named property values; shaders only name them.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

		private readonly Dictionary<int, object> properties = new Dictionary<int, object>();

		// A blank material, as the stand-in fills a material field that Unity would fill from scene data.
		private Material() : this((Shader)null) { }

		public Material(Shader shader)
		{
			name = shader != null ? shader.name : "";
		}

		// A copy: same shader, same property values.
		public Material(Material source)
		{
			name = source.name;
			foreach (KeyValuePair<int, object> p in source.properties)
				properties[p.Key] = p.Value;
		}

		public Texture mainTexture
		{
			get { object v; return properties.TryGetValue(MainTexId, out v) ? (Texture)v : null; }
		}

		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { properties[nameID] = value; }

		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { properties[nameID] = value; }
		public Color GetColor(int nameID) { object v; return properties.TryGetValue(nameID, out v) && v is Color ? (Color)v : new Color(0f, 0f, 0f, 0f); }

		public void SetMatrix(int nameID, Matrix4x4 value) { properties[nameID] = value; }
	}

	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

		// The same name gives the same id for the whole run.
		public static int PropertyToID(string name)
		{
			lock (ids)
			{
				int id;
				if (!ids.TryGetValue(name, out id))
				{
					id = ids.Count + 1;
					ids[name] = id;
				}
				return id;
			}
		}
	}
}
