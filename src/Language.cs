// Localised texts: JSON tables key -> text in Resources/Languages/<code>; the choice is kept in PlayerPrefs "language".
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Language
{
	static LanguageCode current;
	static Dictionary<string, object> table;

	//-------------------------------------------------------------
	// The text for key in the current language, or the key itself when the table lacks it.
	public static string Get(string key)
	{
		if (table == null)
			Load((LanguageCode)Enum.Parse(typeof(LanguageCode), PlayerPrefs.GetString("language", LanguageCode.EN.ToString())));
		object text;
		return table.TryGetValue(key, out text) ? text.ToString() : key;
	}

	//-------------------------------------------------------------
	public static LanguageCode CurrentLanguage()
	{
		Get(string.Empty);
		return current;
	}

	//-------------------------------------------------------------
	// The codes that have a table.
	public static IEnumerable<string> GetLanguages()
	{
		List<string> codes = new List<string>();
		foreach (LanguageCode code in Enum.GetValues(typeof(LanguageCode)))
			if (Resources.Load<TextAsset>("Languages/" + code) != null)
				codes.Add(code.ToString());
		return codes;
	}

	//-------------------------------------------------------------
	public static void SwitchLanguage(string code)
	{
		PlayerPrefs.SetString("language", code);
		PlayerPrefs.Save();
		Load((LanguageCode)Enum.Parse(typeof(LanguageCode), code));
	}

	//-------------------------------------------------------------
	static void Load(LanguageCode code)
	{
		TextAsset asset = Resources.Load<TextAsset>("Languages/" + code);
		if (asset == null && code != LanguageCode.EN)
		{
			ConsoleLog.Log("No language table for " + code);
			Load(LanguageCode.EN);
			return;
		}
		current = code;
		table = asset != null ? asset.text.dictionaryFromJson() : null;
		if (table == null)
			table = new Dictionary<string, object>();
	}
}
