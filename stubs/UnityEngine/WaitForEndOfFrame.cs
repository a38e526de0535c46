// Stand-in for UnityEngine.WaitForEndOfFrame: a coroutine resumes after every Update and coroutine of the frame.
namespace UnityEngine
{
	public sealed class WaitForEndOfFrame
	{
	}
}
