// Stand-in for UnityEngine.Coroutine: a running coroutine (a stack of nested enumerators and what it waits for).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal string name;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitFor;
		internal int frame;
		internal double resumeAt;
		internal bool done;
	}
}
