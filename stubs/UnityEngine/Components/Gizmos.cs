// Stand-in for UnityEngine.Gizmos (Unity engine): the editor's debug drawing; there is no editor view, nothing is drawn.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) { }

		public static void DrawSphere(Vector3 center, float radius) { }
	}
}
