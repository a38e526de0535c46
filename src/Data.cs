/*
 * Holds shared feature flags and static game tables. Load parses six JSON text assets from
 * Resources into the table fields and then, when distribution is set, replaces several flags with
 * values stored in PlayerPrefs. WebLoad is a coroutine that downloads tab-separated name/value
 * settings, writes them into PlayerPrefs and reapplies the same flags. loadcsv turns CSV or TSV
 * text into either a keyed dictionary or a list of row dictionaries, and GetItemFromList searches
 * such a list by one field. Everything is static, so the tables stay null until Load has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class Data
{
    /// <summary>
    /// When true, Load and WebLoad overwrite consolelog, facebookunlock and denyifnoreceipt from
    /// PlayerPrefs; Load also overwrites fightanimations.
    /// </summary>
    public static bool distribution = true; // this needs to be set to true !
    public static bool free_limited = false;
	public static bool betaserver = false;

    public static bool console = false; // Debugging console (d:)
	public static bool consolelog = false; // Enable logging on the device console (use Xcode to see it)
	public static bool denyifnoreceipt = true; // Deny all unlocks if receiptvalidation is independent of our server

	public static bool mapeditor = false; // Editing maps or not (d:)

	public static bool fightanimations = true;
	public static bool seaanimations = true;
	public static bool axiscampaign = false; // Show the axis side of the campaign button (d:)
	public static bool axiscampaignunlocked = false;
	public static bool padcontroller = true; // Show the gamepad controller (d:)

	public static bool loginpopup = true; // Show the login widget (d:)
	public static bool facebook = false; // Enabel facebook support
	public static bool facebookunlock = false; // Unlock facebook gameplay stuff (chat, etc.) (d:)
	public static bool usetenunitsincombat = false;
	public static bool debugreplay = false;

	public static bool inverthighlight = false;
	public static bool animatehighlight = false;

	public static bool singlefightsanim = false; // animate only the first hit?

	public static Dictionary<string, object> TerrainInfos;
	public static Dictionary<string, object> BaseDamage;
	public static List<object> CampaignText;
	public static List<object> TutorialText;
	public static Dictionary<string, object> UnitInfos;
	public static Dictionary<string, object> UnitDatas;

	/// <summary>
	/// Indexed by building number, and entries 0 and 2 are null, so callers must check for null
	/// before iterating. Index 1 holds six vehicle types, 3 infantry, 4 aircraft and 5 ships.
	/// </summary>
	public static UnitType[][] UnitsByBuilding = {null,
		new UnitType[] {UnitType.LightTank, UnitType.HeavyTank, UnitType.APC, UnitType.Artillery, UnitType.AntiAircraftTank, UnitType.RocketLauncher},
		null,
		new UnitType[] {UnitType.Soldier, UnitType.HeavySoldier, UnitType.Jeep},
		new UnitType[] {UnitType.TransportAircraft, UnitType.FighterAircraft, UnitType.Bomber},
		new UnitType[] {UnitType.TransportShip, UnitType.Cruiser, UnitType.Submarine, UnitType.BattleShip}
	};


	/// <summary>
	/// CSV rows may be split on comma, semicolon or tab; TSV rows only on tab. Split ignores
	/// quoting, so a field holding a separator shifts every later column.
	/// </summary>
	static char[] separators = { ',', ';', '\t' };
	static char[] separatorstsv = { '\t' };
	static public void Load()
	{
		// An exception in any step skips the assignments after it, leaving those tables at their
		// previous value, which is null on first load; the error is only logged.
		try
		{
            TerrainInfos = MiniJsonExtensions.dictionaryFromJson(LoadFile("TerrainInfos"));
			BaseDamage = MiniJsonExtensions.dictionaryFromJson(LoadFile("BaseDamage"));
			CampaignText = MiniJsonExtensions.listFromJson(LoadFile("CampaignText"));
			TutorialText = MiniJsonExtensions.listFromJson(LoadFile("TutorialText"));
			UnitInfos = MiniJsonExtensions.dictionaryFromJson(LoadFile("UnitInfos"));
			UnitDatas = MiniJsonExtensions.dictionaryFromJson(LoadFile("UnitDatas"));

		}
		catch (System.Exception e)
		{
			ConsoleLog.Log("ERROR! Could not load static data : " + e.Message);
		}

		if (distribution)
		{
			// A missing key reads as 0, so these flags turn false unless a nonzero value was
			// stored. fightanimations reads with a default of 1 and so stays on when it was never
			// stored.
			consolelog = PlayerPrefs.GetInt("consolelog") == 0 ? false : true;
			facebookunlock = PlayerPrefs.GetInt("facebookunlock") == 0 ? false : true;
			denyifnoreceipt = PlayerPrefs.GetInt("denyifnoreceipt") == 0 ? false : true;
			fightanimations = PlayerPrefs.GetInt("fightanimations", 1) == 0 ? false : true;
		}
	}
	/// <summary>
	/// Must run as a coroutine, because it yields until the download finishes. On a download error
	/// nothing is written, so PlayerPrefs and the flags keep their previous values.
	/// </summary>
	static public IEnumerator WebLoad()
	{
		string url = "https://docs.google.com/spreadsheet/pub?key=SPREADSHEET_KEY&single=true&gid=0&output=txt";
        // Android reads a different sheet of the same published source.
        if (Application.platform == RuntimePlatform.Android)
        {
            url = "https://docs.google.com/spreadsheet/pub?key=SPREADSHEET_KEY&single=true&gid=1&output=txt";
        }
		WWW www = new WWW(url);
		yield return www;
		// check for errors
		if (www.error == null)
		{
			ConsoleLog.Log("Successfully downloaded Settings:");
			string[] lines = www.text.Split(new char[] { '\n' });
			foreach (var line in lines)
			{
				string[] fields = line.Split(separatorstsv);
				// Lines with fewer than two tab-separated fields, such as blank lines, are
				// skipped, and fields after the second are ignored.
				if (fields.Length >= 2)
				{
					if (fields[0] == "lastversion")
					{
						PlayerPrefs.SetString("lastversion", fields[1].ToString());
					}
					else
					{
						// Every key other than lastversion is stored as an int flag: 1 only when
						// the value reads TRUE in any letter case, else 0. A row
						// "consolelog<tab>True" stores 1, and "consolelog<tab>yes" stores 0.
						PlayerPrefs.SetInt(fields[0], fields[1].ToString().ToUpper() == "TRUE" ? 1 : 0);
                        ConsoleLog.Log(fields[0] + " = " + PlayerPrefs.GetInt(fields[0]).ToString());
					}
				}
			}
			// fightanimations is not re-read here, so a downloaded value takes effect at the next
			// Load.
			if (distribution)
			{
				consolelog = PlayerPrefs.GetInt("consolelog") == 0 ? false : true;
				facebookunlock = PlayerPrefs.GetInt("facebookunlock") == 0 ? false : true;
				denyifnoreceipt = PlayerPrefs.GetInt("denyifnoreceipt") == 0 ? false : true;
			}
		}
		yield return null;
	}

	/// <summary>
	/// Loads a TextAsset by name from a Resources folder. When the asset is absent it logs and
	/// returns null.
	/// </summary>
	static protected string LoadFile(string file)
	{
		var t = Resources.Load<TextAsset>(file);
		if (t == null)
		{
			ConsoleLog.Log("!!!DATA FILE IS MISSING!!!");
			return null;
		}
		return t.text;
	}

	//Convert a CSV file into a Json object that will be save c# usable Dictionary/Lists. [d:]
	static protected object loadcsv(string csvtext, string destFile, bool tsv)
	{
		// The first line gives the column names and each later line is one row. Only '\n' splits
		// lines, so any row with fewer fields than the header, such as a trailing empty line, is
		// dropped.
		string[] lines = csvtext.Split(new char[] { '\n' });
		// title line
		string[] fields = tsv ? lines[0].Split(separatorstsv) : lines[0].Split(separators);
		// When the first header reads "map" in any case, column 0 becomes the dictionary key and
		// columns 1 onward become the row's fields. Header "map,hp,name" with row "tank,10,Tank"
		// gives {tank: {hp: 10, name: "Tank"}}.
		if (fields[0].ToLower() == "map") // special case for map (first element is the dictionary key)
		{
			Dictionary<string, object> rowsbykey = new Dictionary<string, object>();
			for (int i = 1; i < lines.Length; i++)
			{
				string line = lines[i];
				Dictionary<string, object> row = new Dictionary<string, object>();
				// CSV Separator
				string[] words = tsv ? line.Split(separatorstsv) : line.Split(separators);
				if (words.Length >= fields.Length)
				{
					for (int j = 1; j < fields.Length; j++)
					{
						int intval;
						// A value that parses as an int is stored as an int; anything else stays
						// the raw string.
						if (int.TryParse(words[j], out intval))
						{
							row[fields[j]] = intval;
						}
						else
						{
							row[fields[j]] = words[j];
						}
					}
					// A duplicate key is logged, and the later row replaces the earlier one.
					if (rowsbykey.ContainsKey(words[0]))
					{
						Debug.Log("! Error Duplicate " + words[0]);
					}
					rowsbykey[words[0]] = row;
				}
			}
			ConsoleLog.Log("Successfully converted " + destFile);
			return rowsbykey;
		}
		else
		{
			// Without a "map" header, every column, including the first, becomes a field of a row
			// appended to the list.
			List<object> rows = new List<object>();
			for (int i = 1; i < lines.Length; i++)
			{
				string line = lines[i];
				Dictionary<string, object> row = new Dictionary<string, object>();
				// CSV Separator
				string[] words = tsv ? line.Split(separatorstsv) : line.Split(separators);
				if (words.Length < fields.Length)
					continue;
				for (int j = 0; j < fields.Length; j++)
				{
					int intval;
					if (int.TryParse(words[j], out intval))
					{
						row[fields[j]] = intval;
					}
					else
					{
						row[fields[j]] = words[j];
					}
				}
				rows.Add(row);
			}
			ConsoleLog.Log("Successfully converted " + destFile);
			return rows;
		}
	}

	/// <summary>
	/// Returns the first element whose field, compared as a string, equals value, or null when none
	/// matches. Every element visited must be a dictionary that contains field, or the lookup
	/// throws.
	/// </summary>
	public static Dictionary<string, object> GetItemFromList(List<object> list, string field, string value)
	{
		foreach (var data in list)
		{
			var datadico = data as Dictionary<string, object>;
			string fieldvalue = datadico[field].ToString();
			if (fieldvalue == value)
			{
				return datadico;
			}
		}
		return null;
	}
}
