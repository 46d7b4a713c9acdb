// Stand-in for UnityEngine.TouchScreenKeyboard (Unity engine): the on-screen keyboard. One opened stays open with its text
// until the player types into it and presses Done (the host's "type" command, Engine.TypeOnKeyboard), or the code closes it.
namespace UnityEngine
{
	public class TouchScreenKeyboard
	{
		// The keyboard on the screen: the last one opened and not closed.
		internal static TouchScreenKeyboard visible;

		private bool open = true;

		private TouchScreenKeyboard(string text) { this.text = text; }

		public static TouchScreenKeyboard Open(string text)
		{
			if (visible != null) visible.open = false;
			visible = new TouchScreenKeyboard(text ?? "");
			return visible;
		}

		public string text { get; set; }

		public bool active
		{
			get { return open; }
			set
			{
				open = value;
				if (!value && visible == this) visible = null;
			}
		}

		public bool done { get; private set; }
		public bool wasCanceled { get { return false; } }

		// The player's Done key: the keyboard closes with its text.
		internal void Submit()
		{
			done = true;
			active = false;
		}
	}
}
