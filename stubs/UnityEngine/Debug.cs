// Stand-in for UnityEngine.Debug: prints to standard output and hands each message to the registered log callback.
using System;

namespace UnityEngine
{
	public delegate void LogCallback(string condition, string stackTrace, LogType type);

	public static class Debug
	{
		static bool inCallback;

		public static void Log(object message) { Write(message, "", LogType.Log); }

		internal static void Write(object message, string stackTrace, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			if (!string.IsNullOrEmpty(stackTrace)) Console.WriteLine(stackTrace);
			LogCallback callback = Application.logCallback;
			if (callback == null || inCallback) return;
			inCallback = true;
			try { callback(text, stackTrace ?? "", type); }
			finally { inCallback = false; }
		}
	}
}
