/*
 * Converts a game turn to and from the dictionary form used for JSON, with keys "tid" for the turn
 * index, "actions" for its action list and "ts" for the timestamp. The list helpers apply the same
 * conversion to each element and turn a null input into an empty list.
 */
using System.Collections.Generic;

public class GameTurn
{
	public int turnindex;
	public int timestamp;
	
	public List<object> actions = new List<object>();
	
	public GameTurn(int _turnindex = 0)
	{
		this.turnindex = _turnindex;
	}
	
	public static GameTurn Deserialize( Dictionary<string, object> dic )
	{
		GameTurn turn = new GameTurn(0);
		turn.turnindex = dic.GetFieldValue("tid", 0);
		// The "actions" key must be present, because indexing a missing key throws
		// KeyNotFoundException.
		turn.actions = (dic["actions"] as List<object>).CopyAll();
		// "ts" is optional: a missing key leaves timestamp at 0, which matches Serialize omitting
		// it when it is 0.
		if(dic.ContainsKey("ts"))
			turn.timestamp = dic.GetFieldValue("ts", 0);
		return turn;
	}
	
	public Dictionary<string, object> Serialize()
	{
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic["tid"] = this.turnindex;
		dic["actions"] = this.actions.CopyAll();
		if(this.timestamp != 0)
			dic["ts"] = this.timestamp;
		return dic;
	}
	
	public static List<GameTurn> DeserializeList( List<object> list )
	{
		List<GameTurn> turns = new List<GameTurn>();
		
		if(list != null)
		{
			foreach (var elem in list)
			{
				Dictionary<string, object> dic = elem as Dictionary<string, object>;
				GameTurn turn = GameTurn.Deserialize( dic );
				turns.Add( turn );
			}
		}
		
		return turns;
	}
	
	public static List<object> SerializeList( List<GameTurn> turns )
	{
		List<object> list = new List<object>();
		
		if(turns != null)
		{
			foreach (var turn in turns)
			{
				list.Add( turn.Serialize() );
			}
		}
		
		return list;
	}
}
