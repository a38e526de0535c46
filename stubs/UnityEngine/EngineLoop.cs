// Part of the UnityEngine stand-in: the frame loop the player and tests drive (Start, Update, coroutines, end-of-frame, destroys, time).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class EngineLoop
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static string dataFolder;
		static bool inEndOfFrame;

		public static int FrameCount { get; private set; }
		public static bool QuitRequested { get; internal set; }

		public static string DataFolder
		{
			get
			{
				// Unity's persistentDataPath is a per-user folder chosen by the platform; here it
				// is GAME_DATA_DIR, or else a data folder under the working directory, fixed at
				// the first read unless the setter replaces it.
				if (dataFolder == null)
				{
					string env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
					dataFolder = string.IsNullOrEmpty(env) ? Path.Combine(Environment.CurrentDirectory, "data") : env;
				}
				return dataFolder;
			}
			set { dataFolder = value; }
		}

		// Forgets the whole scene, input, time and log callback; reloads PlayerPrefs from DataFolder.
		public static void Reset()
		{
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			pendingDestroy.Clear();
			FrameCount = 0;
			QuitRequested = false;
			Time.Reset();
			Input.Reset();
			Application.logCallback = null;
			PlayerPrefs.Load();
		}

		// Runs one frame.
		public static void Step()
		{
			Input.BeginFrame();
			for (int i = 0; i < behaviours.Count; i++)
			{
				MonoBehaviour b = behaviours[i];
				if (b.started || !Runs(b)) continue;
				b.started = true;
				IEnumerator routine = Messages.Call(b, "Start") as IEnumerator;
				if (routine != null) StartCoroutine(b, routine, "Start");
			}
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.started && Runs(b)) Messages.Call(b, "Update");
			foreach (Coroutine co in coroutines.ToArray())
				if (!co.done && !(co.waitFor is WaitForEndOfFrame) && Ready(co)) Advance(co);
			inEndOfFrame = true;
			foreach (Coroutine co in coroutines.ToArray())
				if (!co.done && co.waitFor is WaitForEndOfFrame && co.frame <= FrameCount) Advance(co);
			inEndOfFrame = false;
			coroutines.RemoveAll(co => co.done);
			DestroyPending();
			Time.Advance();
			FrameCount++;
			Input.EndFrame();
		}

		static bool Runs(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

		internal static void Register(GameObject go) { objects.Add(go); }

		internal static void Register(Component c)
		{
			if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
		}

		internal static GameObject FindObject(string name)
		{
			foreach (GameObject go in objects)
				if (!go.destroyed && go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		internal static void QueueDestroy(Object obj)
		{
			if (obj != null && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
		}

		// OnDisable on every enabled component going away, then OnDestroy on each; a GameObject takes its children along.
		static void DestroyPending()
		{
			while (pendingDestroy.Count > 0)
			{
				Object[] batch = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				List<Component> dying = new List<Component>();
				List<GameObject> dyingObjects = new List<GameObject>();
				foreach (Object o in batch)
				{
					if (o.destroyed) continue;
					if (o is GameObject) Collect((GameObject)o, dying, dyingObjects);
					else if (o is Component && !(o is Transform) && !dying.Contains((Component)o)) dying.Add((Component)o);
				}
				foreach (Component c in dying)
					if (c is Behaviour && ((Behaviour)c).enabled && c.gameObject.activeInHierarchy) Messages.Call(c, "OnDisable");
				foreach (Component c in dying)
					Messages.Call(c, "OnDestroy");
				foreach (Component c in dying)
				{
					c.destroyed = true;
					c.owner.components.Remove(c);
				}
				foreach (GameObject go in dyingObjects)
				{
					go.transform.parent = null;
					go.destroyed = true;
				}
				behaviours.RemoveAll(b => b.destroyed);
				objects.RemoveAll(go => go.destroyed);
			}
		}

		static void Collect(GameObject go, List<Component> dying, List<GameObject> dyingObjects)
		{
			if (dyingObjects.Contains(go)) return;
			dyingObjects.Add(go);
			foreach (Component c in go.components)
				if (!dying.Contains(c)) dying.Add(c);
			foreach (Transform child in go.transform.children.ToArray())
				Collect(child.gameObject, dying, dyingObjects);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			Coroutine co = new Coroutine { owner = owner, name = name };
			co.stack.Push(routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string name)
		{
			foreach (Coroutine co in coroutines)
				if (co.owner == owner && (name == null || co.name == name)) co.done = true;
		}

		static bool Ready(Coroutine co)
		{
			if (co.waitFor is WaitForSeconds) return Time.scaledTime >= co.resumeAt - 1e-6;
			if (co.waitFor is Coroutine) return ((Coroutine)co.waitFor).done;
			if (co.waitFor is WWW) return ((WWW)co.waitFor).WaitUntilDone();
			return co.frame < FrameCount;
		}

		// Runs the coroutine to its next yield; a yielded enumerator runs nested, to completion, first.
		static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				// Only destruction of the owner stops a coroutine here, so one whose GameObject is
				// deactivated keeps running, whereas Unity stops every coroutine of a deactivated
				// GameObject.
				if (co.owner.destroyed) { co.done = true; return; }
				IEnumerator top = co.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e)
				{
					Messages.LogException(e);
					co.done = true;
					return;
				}
				if (!moved)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) co.done = true;
					continue;
				}
				object yielded = top.Current;
				if (yielded is IEnumerator) { co.stack.Push((IEnumerator)yielded); continue; }
				co.waitFor = yielded;
				co.frame = inEndOfFrame && yielded is WaitForEndOfFrame ? FrameCount + 1 : FrameCount;
				if (yielded is WaitForSeconds) co.resumeAt = Time.scaledTime + ((WaitForSeconds)yielded).seconds;
				return;
			}
		}
	}
}
