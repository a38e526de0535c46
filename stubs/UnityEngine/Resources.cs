// Stand-in for UnityEngine.Resources: text assets read from the Resources folder beside the program, any extension; everything else is null.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(TextAsset)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			string dir = Path.GetDirectoryName(full);
			string stem = Path.GetFileName(full);
			if (!Directory.Exists(dir)) return null;
			string[] files = Directory.GetFiles(dir, stem + ".*");
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				if (file.EndsWith(".meta", StringComparison.Ordinal) || Path.GetFileNameWithoutExtension(file) != stem) continue;
				return new TextAsset(File.ReadAllBytes(file)) { name = stem };
			}
			return null;
		}

		/// <summary>
		/// Does nothing in this stub; Unity frees the asset from memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
	}
}
