// Reads the game's built-in maps (JSON text assets under Resources, e.g. "Multi/map1").
using System.Collections.Generic;
using UnityEngine;

public class MapManager
{
	static MapManager instance;
	public static MapManager Instance
	{
		get
		{
			if (instance == null)
				instance = new MapManager();
			return instance;
		}
	}

	//-------------------------------------------------------------
	// A fresh dictionary on each call; null when the map is missing.
	public Dictionary<string, object> LoadMap(string path)
	{
		TextAsset asset = Resources.Load<TextAsset>(path);
		if (asset == null)
		{
			ConsoleLog.Log("Map is missing: " + path);
			return null;
		}
		return asset.text.dictionaryFromJson();
	}
}
