// Stand-in for UnityEngine.TouchScreenKeyboard (Unity engine): this platform has no on-screen keyboard, so one opened is closed at once, cancelled.
namespace UnityEngine
{
	public class TouchScreenKeyboard
	{
		private TouchScreenKeyboard(string text) { this.text = text; }

		public static TouchScreenKeyboard Open(string text) { return new TouchScreenKeyboard(text ?? ""); }

		public string text { get; set; }
		public bool active { get { return false; } set { } }
		public bool done { get { return true; } }
		public bool wasCanceled { get { return true; } }
	}
}
