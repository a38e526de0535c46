// Stand-in for UnityEngine.GameObject: a named holder of components, always with a Transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		readonly Transform ownTransform;
		bool active = true;

		public GameObject(string name)
		{
			this.name = name;
			ownTransform = new Transform();
			ownTransform.owner = this;
			components.Add(ownTransform);
			EngineLoop.Register(this);
		}

		public Transform transform { get { return ownTransform; } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public bool activeInHierarchy
		{
			get
			{
				Transform p = ownTransform.parent;
				return active && (p == null || p.gameObject.activeInHierarchy);
			}
		}
		/// <summary>
		/// Only the flag changes, whereas Unity also sends OnDisable or OnEnable to the enabled
		/// behaviours when a GameObject is deactivated or activated.
		/// </summary>
		public void SetActive(bool value) { active = value; }

		public static GameObject Find(string name) { return EngineLoop.FindObject(name); }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		// Adds what [RequireComponent] names first, runs the constructor, then Awake and OnEnable at once.
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.owner = this;
			components.Add(c);
			EngineLoop.Register(c);
			Messages.Call(c, "Awake");
			if (!c.destroyed && (!(c is Behaviour) || ((Behaviour)c).enabled)) Messages.Call(c, "OnEnable");
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T && !c.destroyed) return (T)(object)c;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}

		internal T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component c in components)
				if (c is T && !c.destroyed) found.Add((T)(object)c);
			return found.ToArray();
		}

		/// <summary>
		/// A message that no component handles passes silently, whereas Unity's default SendMessage
		/// logs an error for it.
		/// </summary>
		public void SendMessage(string methodName) { Send(methodName, false, null); }

		public void SendMessage(string methodName, object value) { Send(methodName, true, value); }

		// Calls methodName (any visibility) on every component that has it.
		void Send(string methodName, bool hasArg, object value)
		{
			foreach (Component c in components.ToArray())
				if (!c.destroyed) Messages.Send(c, methodName, hasArg, value);
		}
	}
}
