// Stand-in for UnityEngine.Time: a fixed frame step of 1/30 s, scaled by timeScale.
namespace UnityEngine
{
	public static class Time
	{
		internal static double scaledTime;

		public static float timeScale = 1f;
		public static float deltaTime { get { return timeScale * (1f / 30f); } }
		public static float smoothDeltaTime { get { return deltaTime; } }

		internal static void Advance() { scaledTime += deltaTime; }

		internal static void Reset()
		{
			scaledTime = 0;
			timeScale = 1f;
		}
	}
}
