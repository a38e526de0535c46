// Stand-in for UnityEngine.WaitForSeconds: a coroutine resumes once this much scaled time has passed.
namespace UnityEngine
{
	public sealed class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
}
