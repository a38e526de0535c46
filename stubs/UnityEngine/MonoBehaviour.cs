// Stand-in for UnityEngine.MonoBehaviour: a scripted component with messages found by name and coroutines.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine, null); }

		public Coroutine StartCoroutine(string methodName) { return StartByName(methodName, false, null); }

		public Coroutine StartCoroutine(string methodName, object value) { return StartByName(methodName, true, value); }

		Coroutine StartByName(string methodName, bool hasArg, object value)
		{
			IEnumerator routine = Messages.Invoke(this, Messages.FindWithArg(GetType(), methodName, hasArg, value), hasArg, value) as IEnumerator;
			if (routine == null)
			{
				Debug.Write("Coroutine '" + methodName + "' couldn't be started!", "", LogType.Error);
				return null;
			}
			return EngineLoop.StartCoroutine(this, routine, methodName);
		}

		// Stops every coroutine of this behaviour started by that name.
		public void StopCoroutine(string methodName) { EngineLoop.StopCoroutines(this, methodName); }
	}
}
