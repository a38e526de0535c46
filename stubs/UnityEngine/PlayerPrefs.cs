// Stand-in for UnityEngine.PlayerPrefs: key/value settings kept in DataFolder/PlayerPrefs.json, written on every change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Nothing here throws it; Unity throws it when saved preferences outgrow their allowed
	/// storage.
	/// </summary>
	public class PlayerPrefsException : System.Exception
	{
		public PlayerPrefsException(string error) : base(error) { }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;

		static string FilePath { get { return Path.Combine(EngineLoop.DataFolder, "PlayerPrefs.json"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null) Load();
				return values;
			}
		}

		internal static void Load()
		{
			values = File.Exists(FilePath)
				? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
				: new Dictionary<string, string>();
		}

		public static void Save()
		{
			Directory.CreateDirectory(EngineLoop.DataFolder);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}

		static void Set(string key, string value)
		{
			Values[key] = value;
			// Unity itself writes only on Save or when the application quits.
			Save();
		}

		public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }

		public static int GetInt(string key, int defaultValue = 0)
		{
			string s;
			int v;
			return Values.TryGetValue(key, out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}

		public static void SetString(string key, string value) { Set(key, value ?? ""); }

		public static string GetString(string key, string defaultValue = "")
		{
			string s;
			return Values.TryGetValue(key, out s) ? s : defaultValue;
		}
	}
}
