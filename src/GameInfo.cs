/*
 * Holds one game's record and converts it to and from a string-keyed dictionary using short keys.
 * Serialize and Deserialize use the same keys, and enums are stored as ints. Deserialize supplies
 * fallbacks for some missing keys. GetCurrentPlayerInfos picks the entry in players at
 * currentplayer.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LitJson;

public class GameInfo
{
	public string gameid;
	public string mapname;
	public string version;
	public int currentplayer;
	public int currentturn;
	public Team losingteam;
	public GameType gametype;
	public List<GameTurn> turns;
	public Dictionary<string, object> state;
	public List<object> players;
	/// <summary>
	/// lastupdatetime is neither written by Serialize nor read by Deserialize.
	/// </summary>
	public DateTime lastupdatetime;
	public bool custommap = false;
	public Difficulty difficulty;

	public Dictionary<string, object> Serialize()
	{
		var dic = new Dictionary<string, object>();

		dic["gid"] = gameid;
		dic["cp"] = currentplayer;
		dic["ct"] = currentturn;
		dic["lt"] = (int)losingteam;
		dic["gt"] = (int)gametype;
		dic["map"] = mapname;
		dic["turns"] = GameTurn.SerializeList(turns);
		// state and players are stored as the same object references, so later changes to them
		// show in the returned dictionary.
		dic["state"] = state;
		dic["players"] = players;
		dic["v"] = version;
		dic["cmap"] = custommap;
		dic["dif"] = (int)difficulty;

		return dic;
	}

	public static GameInfo Deserialize(Dictionary<string, object> dic)
	{
		var info = new GameInfo();

		info.gameid = dic.GetFieldValue<string>("gid");
		info.currentplayer = dic.GetFieldValue("cp", 0);
		// If "lt" is absent, the fallback is Team.NumTeams.
		info.losingteam = (Team)dic.GetFieldValue("lt", (int)Team.NumTeams);
		info.gametype = (GameType)dic.GetFieldValue("gt", 0);
		info.mapname = dic.GetFieldValue<string>("map");
		// Turns are read before "ct" because the fallback for currentturn is turns.Count; a record
		// with three turns and no "ct" gets currentturn 3.
		info.turns = GameTurn.DeserializeList(dic.GetFieldValue<List<object>>("turns"));
		info.state = dic.GetFieldValue<Dictionary<string, object>>("state");
		info.currentturn = dic.GetFieldValue("ct", info.turns.Count);
		info.players = dic.GetFieldValue<List<object>>("players");
		info.version = dic.GetFieldValue<string>("v");
		info.custommap = dic.GetFieldValue<bool>("cmap", false);
		// If "dif" is absent, difficulty falls back to DifficultyHard.
		info.difficulty = (Difficulty)dic.GetFieldValue("dif", (int)Difficulty.DifficultyHard);

		return info;
	}

	public Dictionary<string, object> GetCurrentPlayerInfos()
	{
		// An out-of-range currentplayer throws ArgumentOutOfRangeException; an entry that is not a
		// dictionary yields null.
		return players[currentplayer] as Dictionary<string, object>;
	}
}
