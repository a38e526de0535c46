// The player's own maps (name -> map), kept as JSON in the file "custommaps" of the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CustomMaps
{
	/// <summary>
	/// Values are typed object so the whole dictionary serializes through toJson; GetMap only hands
	/// back entries that are dictionaries themselves.
	/// </summary>
	protected Dictionary<string, object> maps = new Dictionary<string, object>();
	public Dictionary<string, object> Maps { get { return maps; } }

	/// <summary>
	/// Recomputed on every access from the platform's persistent data folder.
	/// </summary>
	protected string FilePath { get { return Path.Combine(Application.persistentDataPath, "custommaps"); } }

	//-------------------------------------------------------------
	static CustomMaps instance;
	public static CustomMaps Instance
	{
		get
		{
			// Created on first access; the map list stays empty until Load is called.
			if (instance == null)
				instance = new CustomMaps();
			return instance;
		}
	}

	//-------------------------------------------------------------
	public Dictionary<string, object> GetMap(string name)
	{
		object map;
		maps.TryGetValue(name, out map);
		// An unknown name and a stored value that is not a dictionary both give null.
		return map as Dictionary<string, object>;
	}

	//-------------------------------------------------------------
	public void SetMap(string name, Dictionary<string, object> map)
	{
		// Replaces any map of the same name in memory only; Save or SaveMap writes the file.
		maps[name] = map;
	}

	//-------------------------------------------------------------
	public void SaveMap(string name, Dictionary<string, object> map)
	{
		SetMap(name, map);
		Save();
	}

	//-------------------------------------------------------------
	public void Save()
	{
		// Rewrites the whole file with every map held, not only the changed one.
		File.WriteAllText(FilePath, maps.toJson());
	}

	//-------------------------------------------------------------
	// A missing or unreadable file leaves no maps.
	public void Load()
	{
		maps = new Dictionary<string, object>();
		if (!File.Exists(FilePath))
			return;
		try
		{
			// A null parse result keeps the empty dictionary made above, so maps is never null
			// after Load.
			maps = File.ReadAllText(FilePath).dictionaryFromJson() ?? maps;
		}
		catch (Exception e)
		{
			ConsoleLog.Log("Could not read custom maps: " + e.Message);
		}
	}
}
