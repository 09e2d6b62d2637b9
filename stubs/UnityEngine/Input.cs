// Stand-in for UnityEngine.Input and KeyCode: nothing is pressed unless the host presses it (PressKey/ReleaseKey).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static int pressFrame = -1;

		public static Vector3 mousePosition { get; set; }
		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool anyKeyDown => pressFrame == Time.frameCount;

		public static void PressKey(KeyCode key)
		{
			held.Add(key);
			pressFrame = Time.frameCount + 1; // pressed between frames: down during the next one
		}
		public static void ReleaseKey(KeyCode key) => held.Remove(key);
	}
}
