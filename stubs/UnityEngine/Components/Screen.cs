// Stand-in for UnityEngine.Screen (Unity engine): a fixed-size screen set by settings.
using System;
using System.Globalization;

namespace UnityEngine
{
	public static class Screen
	{
		// UNITY_SCREEN_WIDTH / UNITY_SCREEN_HEIGHT (pixels) and UNITY_SCREEN_DPI; defaults: a 1280x720 landscape phone.
		private static readonly int screenWidth = Setting("UNITY_SCREEN_WIDTH", 1280);
		private static readonly int screenHeight = Setting("UNITY_SCREEN_HEIGHT", 720);
		private static readonly float screenDpi = Setting("UNITY_SCREEN_DPI", 320);

		private static int Setting(string name, int fallback)
		{
			int value;
			string text = Environment.GetEnvironmentVariable(name);
			if (!string.IsNullOrEmpty(text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) && value > 0)
				return value;
			return fallback;
		}

		public static int width { get { return screenWidth; } }
		public static int height { get { return screenHeight; } }
		public static float dpi { get { return screenDpi; } }

		/// <summary>
		/// Only stored here; in Unity it also sets when the device dims the screen.
		/// </summary>
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}
}
