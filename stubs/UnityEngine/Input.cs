// Stand-in for UnityEngine.Input: keys and typed text fed by the player (PressKey, TypeText) for one frame; axes stay at 0.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> queuedKeys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		static string queuedText = "";

		public static string inputString { get; private set; } = "";
		public static bool anyKey { get { return keys.Count > 0; } }

		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }
		public static float GetAxis(string axisName) { return 0f; }

		// The key is down during the next frame only.
		public static void PressKey(KeyCode key) { queuedKeys.Add(key); }

		// The text is inputString during the next frame only.
		public static void TypeText(string s) { queuedText += s; }

		internal static void BeginFrame()
		{
			keys.Clear();
			keys.UnionWith(queuedKeys);
			queuedKeys.Clear();
			inputString = queuedText;
			queuedText = "";
		}

		internal static void EndFrame()
		{
			keys.Clear();
			inputString = "";
		}

		internal static void Reset()
		{
			queuedKeys.Clear();
			queuedText = "";
			EndFrame();
		}
	}
}
