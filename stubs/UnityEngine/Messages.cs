// Part of the UnityEngine stand-in: finds and calls message methods by name through reflection (any visibility, most-derived first).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		static readonly Dictionary<string, MethodInfo> noArgCache = new Dictionary<string, MethodInfo>();

		// The parameterless method with this name, looked up from the most-derived class down.
		internal static MethodInfo Find(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo found;
			if (noArgCache.TryGetValue(key, out found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(Object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Declared))
					if (m.Name == name && m.GetParameters().Length == 0 && !m.IsGenericMethod) { found = m; break; }
			noArgCache[key] = found;
			return found;
		}

		// With an argument: the one-parameter method taking object, else one whose parameter accepts the value.
		internal static MethodInfo FindWithArg(Type type, string name, bool hasArg, object value)
		{
			if (!hasArg) return Find(type, name);
			MethodInfo assignable = null;
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Declared))
				{
					if (m.Name != name || m.GetParameters().Length != 1) continue;
					Type p = m.GetParameters()[0].ParameterType;
					if (p == typeof(object)) return m;
					if (assignable == null && (value == null ? !p.IsValueType : p.IsInstanceOfType(value))) assignable = m;
				}
			return assignable;
		}

		internal static object Invoke(Component target, MethodInfo method, bool hasArg, object value)
		{
			if (method == null) return null;
			try
			{
				object[] args = method.GetParameters().Length == 1 ? new[] { value } : null;
				return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				LogException(e);
				return null;
			}
		}

		// Calls a parameterless message such as Awake, Start or Update if the component defines it.
		internal static object Call(Component target, string name)
		{
			return Invoke(target, Find(target.GetType(), name), false, null);
		}

		// SendMessage: a one-parameter method accepting the value if there is one, else the parameterless one.
		internal static void Send(Component target, string name, bool hasArg, object value)
		{
			MethodInfo m = hasArg ? FindWithArg(target.GetType(), name, true, value) : null;
			Invoke(target, m ?? Find(target.GetType(), name), hasArg, value);
		}

		internal static void LogException(Exception e)
		{
			Debug.Write(e.GetType().FullName + ": " + e.Message, e.StackTrace, LogType.Error);
		}
	}
}
