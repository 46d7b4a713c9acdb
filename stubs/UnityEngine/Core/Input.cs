// Stand-in for UnityEngine.Input and UnityEngine.KeyCode (Unity engine): keys and mouse as the host injects them, frame by frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        D = 100,
        K = 107,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad8 = 264
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> releaseAfterFrame = new HashSet<KeyCode>();
        private static bool mouseHeld, mouseDown, mouseUp;
        private static Vector3 mouse;

        public static bool multiTouchEnabled { get; set; } = true;

        public static Vector3 mousePosition { get { return mouse; } }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        /// <summary>
        /// Only button 0 is tracked here, so any other button always gives false, unlike Unity,
        /// which reports the right and middle buttons too.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }

        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }

        internal static bool MouseHeld { get { return mouseHeld; } }

        internal static void SetMouse(float x, float y) { mouse = new Vector3(x, y, 0f); }

        internal static void SetMouseButton(bool pressed)
        {
            if (pressed == mouseHeld) return;
            mouseHeld = pressed;
            if (pressed) mouseDown = true;
            else mouseUp = true;
        }

        internal static void PressKey(KeyCode key)
        {
            held.Add(key);
            down.Add(key);
            releaseAfterFrame.Add(key);
        }

        internal static void EndFrame()
        {
            mouseDown = mouseUp = false;
            down.Clear();
            foreach (KeyCode k in releaseAfterFrame) held.Remove(k);
            releaseAfterFrame.Clear();
        }
    }
}
