// Stand-in for UnityEngine.Time: a fixed frame step of 1/30 s, scaled by timeScale.
namespace UnityEngine
{
	public static class Time
	{
		public const float FrameStep = 1f / 30f;

		internal static double scaledTime;
		internal static double unscaledTime;

		public static float timeScale = 1f;
		public static float time { get { return (float)scaledTime; } }
		public static float deltaTime { get { return FrameStep * timeScale; } }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float unscaledDeltaTime { get { return FrameStep; } }
		public static float realtimeSinceStartup { get { return (float)unscaledTime; } }
		public static int frameCount { get { return EngineLoop.FrameCount; } }

		internal static void Advance()
		{
			scaledTime += (double)FrameStep * timeScale;
			unscaledTime += FrameStep;
		}

		internal static void Reset()
		{
			scaledTime = 0;
			unscaledTime = 0;
			timeScale = 1f;
		}
	}
}
