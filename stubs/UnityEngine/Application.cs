// Stand-in for UnityEngine.Application: this machine's desktop player, a data folder, URL opening by printing, quitting through EngineLoop.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		internal static LogCallback logCallback;

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(EngineLoop.DataFolder);
				return EngineLoop.DataFolder;
			}
		}

		public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }

		public static void Quit() { EngineLoop.QuitRequested = true; }

		// Every Debug.Log (and every exception the loop catches) goes to the callback as well.
		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }
	}
}
