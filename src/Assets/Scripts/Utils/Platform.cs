using UnityEngine;

namespace Utils
{
    // Which platform the game runs on, as the engine reports it.
    public static class Platform
    {
        public static bool IsAndroid
        {
            get { return Application.platform == RuntimePlatform.Android; }
        }

        public static bool IsWindows
        {
            get { return Application.platform == RuntimePlatform.WindowsEditor; }
        }
    }
}
