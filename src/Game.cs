// The match: players, map, units and buildings, the turn log with its replay, saving and the end of the game.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One match at a time: Setup builds players and map, StartTurn and OnEndTurn move through the turn
/// log, Replay re-runs it after Load, and Release tears it all down before the next game.
/// </summary>
public class Game
{
	private static Game m_instance = new Game();
	public static Game Instance { get { return m_instance; } }

	protected GameInfo gameinfos;
	protected List<FWPlayer> players = new List<FWPlayer>();
	protected List<GameObject> units = new List<GameObject>();
	protected List<GameObject> buildings = new List<GameObject>();
	protected GameObject gameobj;
	protected TileMap map;
	protected GameTurn turn;
	protected Page origin;
	/// <summary>
	/// The next free unit id: AddUnit keeps it one above the highest id seen, e.g. after ids 0, 4
	/// and 2 it is 5.
	/// </summary>
	protected int unitnumber;
	/// <summary>
	/// Bumped by every Release; coroutines compare it with the value they started with, so a replay
	/// or turn of a replaced game stops.
	/// </summary>
	protected int generation;
	/// <summary>
	/// replay is true while Replay re-runs recorded turns (OnEndTurn and HQ loss are ignored then);
	/// stopreplay asks it to run the rest without animation.
	/// </summary>
	protected bool replay;
	protected bool stopreplay;
	protected bool ended;

	public event ObjectDelegate OnUnitCreate;

	public GameInfo Gameinfos { get { return gameinfos; } }
	public List<FWPlayer> Players { get { return players; } }
	public List<GameObject> UnitsList { get { return units; } }
	public List<GameObject> BuildingsList { get { return buildings; } }
	public GameObject GameObj { get { return gameobj; } }
	public Page Origin { get { return origin; } }
	public int UnitNumber { get { return unitnumber; } set { unitnumber = value; } }
	public int Turnindex { get { return gameinfos.currentturn; } }
	public bool IsReplay { get { return replay; } }
	public bool IsAIPlaying { get; set; }
	public bool MapEditor { get; set; }
	public bool IsOver { get { return ended; } }

	//-------------------------------------------------------------
	// Starts a new match against "PlayerAI", "Player2" (same device) or a remote player id; team is the local player's.
	public static void CreateGame(string opponent, string mapname, GameType type, Action oncreated = null, bool custommap = false, Difficulty difficulty = Difficulty.DifficultyNormal, bool unused = false, Team team = Team.Allied)
	{
		Game game = Instance;
		// Read before GoToPage changes it, so the origin below can tell a skirmish started from
		// the campaign page.
		Page previous = Main.Instance.PreviousPage;

		GameInfo gi = new GameInfo();
		// The "N" format gives 32 hex digits with no dashes.
		gi.gameid = Guid.NewGuid().ToString("N");
		gi.mapname = mapname;
		gi.version = BundleVersionBindings.BundleVersion;
		gi.gametype = type;
		gi.difficulty = difficulty;
		gi.custommap = custommap;
		// NumTeams as the losing team means nobody has lost yet; Replay checks this to decide
		// between the end screen and a new turn.
		gi.losingteam = Team.NumTeams;
		gi.turns = new List<GameTurn>();
		gi.state = new Dictionary<string, object>();
		bool online = IsOnline(type);
		Profile profile = Main.Instance.Profile;
		string fbid;
		// Seat 0 is the local player: online under the account id so Setup can find it again,
		// offline as Player1. The opponent gets the other team, e.g. Axis for the local player
		// gives the opponent Allied.
		gi.players = new List<object> {
			PlayerEntry(online ? profile.UserID : "Player1", online ? profile.Username : "PLAYER1", team),
			PlayerEntry(opponent, opponent == "PlayerAI" ? "CPU" : opponent == "Player2" ? "PLAYER2" : profile.GetFriendNameFromId(opponent, out fbid),
				team == Team.Allied ? Team.Axis : Team.Allied)
		};

		// When Setup fails (no map), the page is not switched and oncreated is not called.
		if (!game.Setup(gi))
			return;
		// These cases override the origin Setup chose: custom maps return to the main menu, and a
		// skirmish started from the campaign page returns there.
		if (custommap)
			game.origin = Main.Instance.Mainmenupage;
		else if (type == GameType.Skirmish && previous == Main.Instance.Campaignpage)
			game.origin = Main.Instance.Campaignpage;
		// StartTurn runs once the game page is shown, and oncreated only after the first turn has
		// opened.
		Main.Instance.GoToPage(Main.Instance.Gamepage, PageTransitionType.Immediate);
		game.StartTurn();
		if (oncreated != null)
			oncreated();
	}

	//-------------------------------------------------------------
	protected static Dictionary<string, object> PlayerEntry(string id, string name, Team team)
	{
		var entry = new Dictionary<string, object>();
		entry["id"] = id;
		entry["name"] = name;
		entry["team"] = (int)team;
		// Real accounts get a userid; the placeholder ids get none, Unknown being the open seat
		// that Setup fills.
		if (id != "PlayerAI" && id != "Player1" && id != "Player2" && id != "Unknown")
			entry["userid"] = id;
		return entry;
	}

	//-------------------------------------------------------------
	protected static bool IsOnline(GameType type)
	{
		return type == GameType.MultiPlayer || type == GameType.MultiPlayerGameCenter;
	}

	//-------------------------------------------------------------
	// Rebuilds the match from gi, then replays its turns over the next frames and calls onloaded.
	public bool Load(GameInfo gi, Action onloaded)
	{
		// An exception from Setup, e.g. on a malformed player entry, is logged and the half-built
		// game released; a false return has already released it.
		try
		{
			if (!Setup(gi))
				return false;
		}
		catch (Exception e)
		{
			ConsoleLog.Log("Error loading game " + gi.gameid + " : " + e.Message + "\n" + e.StackTrace);
			Release();
			return false;
		}
		// Replay gets the current generation, so it stops if another game is loaded before it
		// ends.
		Main.Instance.StartCoroutine(Replay(onloaded, generation));
		return true;
	}

	//-------------------------------------------------------------
	// Players, map, units and buildings of gi in place of the last game's; the turn log is left to the caller.
	protected bool Setup(GameInfo gi)
	{
		// Release comes first so nothing of the previous game survives; it also bumps generation.
		Release();
		gameinfos = gi;
		MapEditor = false;
		gameobj = new GameObject("Game");
		origin = gi.gametype == GameType.Campaign || gi.gametype == GameType.Tutorial ? Main.Instance.Campaignpage : Main.Instance.Multiplayerpage;

		Profile profile = Main.Instance.Profile;
		// Online only: the seat whose userid, or id when there is none, matches the profile's user
		// id, email or Fbid is local, and the last match wins. Offline every human seat is local.
		int me = -1;
		for (int i = 0; i < gi.players.Count && IsOnline(gi.gametype); i++)
		{
			var info = gi.players[i] as Dictionary<string, object>;
			string uid = info.GetFieldValue<string>("userid", info.GetFieldValue<string>("id", string.Empty));
			if (uid != string.Empty && (uid == profile.UserID || uid == profile.Email || uid == profile.Fbid))
				me = i;
		}
		for (int i = 0; i < gi.players.Count; i++)
		{
			var info = gi.players[i] as Dictionary<string, object>;
			string id = info.GetFieldValue<string>("id", string.Empty);
			if (me == -1 && id == "Unknown" && IsOnline(gi.gametype))
			{
				// A player opening a game that still waits for an opponent takes the open seat.
				me = i;
				// Both id and userid are written into gi.players, so the next save keeps this
				// player in the seat.
				info["id"] = info["userid"] = profile.UserID;
				info["name"] = profile.Username;
				id = profile.UserID;
			}
			FWPlayer player;
			if (id == "PlayerAI")
			{
				player = new PlayerAI();
				// The tutorial plays the Axis side itself (TutorialPopup steps 17-18).
				if (gi.gametype == GameType.Tutorial)
					player.Release();
			}
			else if (IsOnline(gi.gametype) && i != me)
				player = new RemotePlayer();
			else
				player = new LocalPlayer();
			player.id = id;
			player.name = info.GetFieldValue<string>("name", id);
			// team falls back to the seat index, e.g. seat 1 with no "team" becomes (Team)1.
			player.team = (Team)info.GetFieldValue("team", i);
			players.Add(player);
		}

		map = LoadMap(gi.mapname, gi.custommap);
		if (map == null)
		{
			ConsoleLog.Log("Could not load map " + gi.mapname);
			Release();
			return false;
		}
		Main.Instance.Gamepage.SetMap(map);
		// Release unsubscribes before this, so a game set up again still has a single handler.
		EventManager.Instance.OnEndTurn += OnEndTurn;
		return true;
	}

	//-------------------------------------------------------------
	// Maps/<name> in the Tiled form, else the compact form of a custom map or of Multi/<name>, with its "b" and "u" lists.
	protected TileMap LoadMap(string name, bool custom)
	{
		// A Tiled map under Resources/Maps wins over a compact one of the same name; custom maps
		// never look there.
		if (!custom && Resources.Load("Maps/" + name) != null)
			return new TileMap("Maps/" + name);

		Dictionary<string, object> data = custom ? CustomMaps.Instance.GetMap(name) : MapManager.Instance.LoadMap("Multi/" + name);
		if (data == null)
			return null;
		TileMap tilemap = TileMap.Load(data);

		var blist = data.GetFieldValue<List<object>>("b");
		if (blist != null)
		{
			foreach (object o in blist)
			{
				var bd = o as Dictionary<string, object>;
				int id = bd.GetFieldValue("bid", 0);
				// bid is the tile index, e.g. bid 23 on a 10-wide map is x 3, y 2; a tile already
				// holding a building is skipped, a missing bt gives City and a missing t gives
				// team 0.
				TileSector sector = tilemap.GetSector(id % tilemap.MapWidth, id / tilemap.MapWidth);
				if (sector.Building == null)
					CreateBuilding((BuildingType)bd.GetFieldValue("bt", (int)BuildingType.City), (Team)bd.GetFieldValue("t", 0), tilemap, sector.MapX, sector.MapY);
			}
		}
		var ulist = data.GetFieldValue<List<object>>("u");
		if (ulist != null)
		{
			foreach (object o in ulist)
			{
				var ud = o as Dictionary<string, object>;
				int x = ud.GetFieldValue("x", 0);
				int y = ud.GetFieldValue("y", 0);
				// Units keep their saved ids, and a missing "b" makes them aggressive.
				GameObject unit = AddUnit((UnitType)ud.GetFieldValue("ut", 0), ud.GetFieldValue("id", 0), (Team)ud.GetFieldValue("t", 0), tilemap, x, y,
					(AIUnitBehavior)ud.GetFieldValue("b", (int)AIUnitBehavior.BehaviorAggressive));
				// The carrier is looked up among units already added, so a carrier must come
				// before its cargo in the list; the tile then points back at the carrier, which is
				// what stands there.
				if (ud.ContainsKey("cid"))
				{
					GameObject carrier = GetUnitById(ud.GetFieldValue("cid", 0));
					carrier.GetUnitMove().LoadChildUnit(unit);
					tilemap.GetSector(x, y).Unit = carrier;
				}
			}
		}
		return tilemap;
	}

	//-------------------------------------------------------------
	public void Release()
	{
		if (gameinfos != null && gameinfos.gametype == GameType.Tutorial)
			Main.Instance.Campaignpage.QuitTutorial();
		// Coroutines still running for the old game see the new value and stop.
		generation++;
		EventManager.Instance.OnEndTurn -= OnEndTurn;
		// Only when a game existed, so releasing an empty Game leaves the selection alone.
		if (gameinfos != null)
			EventManager.Instance.SelectObject(null);
		foreach (FWPlayer player in players)
			player.Release();
		players.Clear();
		foreach (GameObject go in units)
			GameObject.Destroy(go);
		units.Clear();
		foreach (GameObject go in buildings)
			GameObject.Destroy(go);
		buildings.Clear();
		if (map != null)
		{
			map.Release();
			map.RemoveFromContainer();
			map = null;
		}
		if (gameobj != null)
			GameObject.Destroy(gameobj);
		gameobj = null;
		gameinfos = null;
		turn = null;
		unitnumber = 0;
		replay = stopreplay = ended = false;
		IsAIPlaying = false;
		// Lockhighlight is static on TileSector, so it is reset here or it would carry into the
		// next game.
		TileSector.Lockhighlight = false;
	}

	//-------------------------------------------------------------
	public Dictionary<string, object> Save()
	{
		// The open turn is not in gameinfos.turns until CloseTurn adds it, so its actions are
		// missing from this result.
		return gameinfos.Serialize();
	}

	//-------------------------------------------------------------
	public FWPlayer GetCurrentPlayer()
	{
		if (players.Count == 0)
			return null;
		// Seats follow currentplayer modulo the player count, e.g. 3 with two players gives seat
		// 1.
		return players[gameinfos.currentplayer % players.Count];
	}

	//-------------------------------------------------------------
	// The local player holding the device: the current one when it is local (pass and play), else the first local one.
	public LocalPlayer GetLocalPlayer()
	{
		LocalPlayer current = GetCurrentPlayer() as LocalPlayer;
		if (current != null)
			return current;
		foreach (FWPlayer player in players)
			if (player is LocalPlayer)
				return player as LocalPlayer;
		return null;
	}

	//-------------------------------------------------------------
	public FWPlayer GetPlayer(Team team)
	{
		foreach (FWPlayer player in players)
			if (player.team == team)
				return player;
		return null;
	}

	//-------------------------------------------------------------
	// In pass and play only the player whose turn it is counts as local.
	public bool IsLocalPlayer(Team team)
	{
		FWPlayer player = GetPlayer(team);
		if (player == null || !player.IsLocalPlayer)
			return false;
		// In pass and play, a local player waiting for the other to finish counts as not local.
		return gameinfos.gametype != GameType.PassAndPlay || player == GetCurrentPlayer();
	}

	//-------------------------------------------------------------
	public GameObject GetUnitById(int id)
	{
		// go != null also skips units whose GameObject was destroyed but is still in the list.
		foreach (GameObject go in units)
			if (go != null && go.GetUnitData().unitID == id)
				return go;
		return null;
	}

	//-------------------------------------------------------------
	public GameObject GetBuildingById(int id)
	{
		foreach (GameObject go in buildings)
			if (go.GetComponent<BuildingComponent>().bID == id)
				return go;
		return null;
	}

	//-------------------------------------------------------------
	public GameObject CreateUnit(UnitType type, Team team, TileMap tilemap, int x, int y, AIUnitBehavior behavior)
	{
		return AddUnit(type, unitnumber, team, tilemap, x, y, behavior);
	}

	//-------------------------------------------------------------
	protected GameObject AddUnit(UnitType type, int id, Team team, TileMap tilemap, int x, int y, AIUnitBehavior behavior)
	{
		GameObject go = EntityFactory.CreateUnit(type, id, team, tilemap, x, y, behavior);
		// Raising it for every id seen, including loaded and replayed ones, keeps CreateUnit from
		// reusing an id.
		unitnumber = Math.Max(unitnumber, id + 1);
		units.Add(go);
		go.GetComponent<HealthComponent>().OnDie += OnUnitDie;
		return go;
	}

	//-------------------------------------------------------------
	// Building ids are the tile index x + y * width, as in the compact map form.
	public GameObject CreateBuilding(BuildingType type, Team team, TileMap tilemap, int x, int y)
	{
		GameObject go = EntityFactory.CreateBuilding(type, team, tilemap, x, y, x + y * tilemap.MapWidth);
		buildings.Add(go);
		go.GetComponent<BuildingComponent>().OnCapture += OnBuildingCapture;
		return go;
	}

	//-------------------------------------------------------------
	protected void OnUnitDie(object o)
	{
		GameObject go = o as GameObject;
		// Removed at death so GetUnitById no longer finds it; its owner's unitlost counts it.
		units.Remove(go);
		FWPlayer owner = GetPlayer(go.GetUnitData().Team);
		if (owner != null)
			owner.unitlost++;
	}

	//-------------------------------------------------------------
	// Raised before the building changes team: losing the HeadQuarters loses the game.
	protected void OnBuildingCapture(object o)
	{
		BuildingComponent building = (o as GameObject).GetComponent<BuildingComponent>();
		// building.Team is still the old owner, so that team is passed as the loser; replays skip
		// this because losingteam is already recorded and Replay checks it at the end.
		if (building.Type == BuildingType.HeadQuarters && !replay)
			EndGame(building.Team, false);
	}

	//-------------------------------------------------------------
	public void AddAction(Dictionary<string, object> action)
	{
		// With no open turn the action is dropped, as during Replay after Load, which runs before
		// StartTurn creates one.
		if (turn != null)
			turn.actions.Add(action);
	}

	//-------------------------------------------------------------
	// live: the caller already paid and recorded it; a replayed purchase is paid here. A new unit waits for its next turn.
	public GameObject ExecuteCreateUnitAction(Dictionary<string, object> action, bool live)
	{
		// Keys: utm team, utp unit type, uid id (next free id when absent), x and y tile, p price.
		Team team = (Team)action.GetFieldValue("utm", 0);
		GameObject go = AddUnit((UnitType)action.GetFieldValue("utp", 0), action.GetFieldValue("uid", unitnumber), team, map,
			action.GetFieldValue("x", 0), action.GetFieldValue("y", 0), AIUnitBehavior.BehaviorAggressive);
		UnitDataComponent data = go.GetUnitData();
		// Marked as moved and attacked and set inactive, so it cannot act in the turn it was
		// bought.
		data.HasMoved = true;
		data.HasAttacked = true;
		data.SetUnactive();
		// e.g. a replayed purchase with p 1000 takes 1000 from that team's player.
		if (!live)
			GetPlayer(team).credits -= action.GetFieldValue("p", 0);
		if (OnUnitCreate != null)
			OnUnitCreate(go);
		return go;
	}

	//-------------------------------------------------------------
	// Runs recorded actions one after the other, each waiting for its move or fight to finish unless immediate.
	public IEnumerator PlayTurn(int turnindex, List<object> actions, Action onfinished, bool scroll, bool immediate)
	{
		// If Release runs during one of the waits, generation no longer matches and the loop stops
		// rather than touch a replaced game.
		int gen = generation;
		foreach (object o in actions)
		{
			var action = o as Dictionary<string, object>;
			// Once StopReplay is called, the remaining actions of a replay run immediately without
			// scrolling.
			if (replay && stopreplay)
			{
				scroll = false;
				immediate = true;
			}
			bool done = false;
			// finish is attached to the component's finished event, and done is polled once per
			// frame.
			SimpleDelegate finish = () => { done = true; };
			ActionType type = (ActionType)Convert.ToInt32(action["type"]);
			GameObject unit = GetUnitById(action.GetFieldValue("uid", -1));
			if (type == ActionType.ActionSpawnUnit)
			{
				ExecuteCreateUnitAction(action, false);
				// One frame lets the new unit start before later actions use it.
				yield return null;
				continue;
			}
			// Captures are looked up by bid and are not waited for.
			if (type == ActionType.ActionCapture)
				GetBuildingById(action.GetFieldValue("bid", 0)).GetComponent<BuildingComponent>().ExecuteAction(action, scroll, immediate);
			else if (unit == null)
				ConsoleLog.Log("PlayTurn: no unit " + action.GetFieldValue("uid", -1) + " for action " + type);
			else if (type == ActionType.ActionMoveUnit)
			{
				UnitMoveComponent move = unit.GetUnitMove();
				move.OnMoveFinished += finish;
				move.ExecuteAction(action, scroll, immediate);
				// The generation check also ends the wait when the game is released mid-animation.
				while (!done && gen == generation)
					yield return null;
				// Unsubscribing keeps a later finish of this unit from marking the next action
				// done.
				move.OnMoveFinished -= finish;
			}
			else if (type == ActionType.ActionAttackUnit)
			{
				UnitCombatComponent combat = unit.GetComponent<UnitCombatComponent>();
				combat.OnAttackFinished += finish;
				combat.ExecuteAction(action, scroll, immediate);
				// An immediate attack counts as done at once, so the loop does not wait for
				// OnAttackFinished.
				done |= immediate;
				while (!done && gen == generation)
					yield return null;
				combat.OnAttackFinished -= finish;
			}
			else if (type == ActionType.ActionRepair)
			{
				unit.GetComponent<HealthComponent>().ExecuteAction(action, scroll);
			}
			// Stops after the action if the game was replaced or ended, e.g. by an HQ capture, and
			// onfinished is then not called.
			if (gen != generation || ended)
				yield break;
		}
		if (onfinished != null)
			onfinished();
	}

	//-------------------------------------------------------------
	// Replays the recorded turns; online, the opponent's last turn is shown animated once the page is up.
	protected IEnumerator Replay(Action onloaded, int gen)
	{
		yield return null;
		GameInfo gi = gameinfos;
		// currentplayer is overwritten for each turn below and restored once the replay is done.
		int current = gi.currentplayer;
		replay = true;
		for (int i = 0; i < gi.turns.Count && gen == generation && !ended; i++)
		{
			// Turn i is given to seat i modulo the player count, e.g. turn 5 with two players is
			// seat 1, so turns are taken to alternate starting from seat 0.
			gi.currentplayer = i % players.Count;
			RestoreTurnStart();
			bool animate = IsOnline(gi.gametype) && i == gi.turns.Count - 1 && !GetCurrentPlayer().IsLocalPlayer && !stopreplay;
			if (animate && onloaded != null)
			{
				onloaded();
				onloaded = null;
			}
			// animate is used for scrolling and its inverse for immediate, so every turn but the
			// animated one runs without waiting.
			IEnumerator play = PlayTurn(i, gi.turns[i].actions, null, animate, !animate);
			// Stepping the inner enumerator by hand keeps PlayTurn's frame waits inside this
			// coroutine.
			while (play.MoveNext())
				yield return play.Current;
		}
		if (gen != generation || ended)
			yield break;
		replay = stopreplay = false;
		gi.currentplayer = current;
		// Every recorded turn has been played, so the turn index points past them.
		gi.currentturn = gi.turns.Count;
		if (onloaded != null)
			onloaded();
		// A recorded loser means the game was already over; the end screen is shown instead of a
		// new turn.
		if (gi.losingteam != Team.NumTeams)
		{
			ended = true;
			ShowEnd();
		}
		else
		{
			StartTurn();
		}
	}

	//-------------------------------------------------------------
	public void StopReplay()
	{
		stopreplay = true;
	}

	//-------------------------------------------------------------
	// What a turn start does to the board, without events: units ready again, unrecorded building repairs.
	protected void RestoreTurnStart()
	{
		foreach (GameObject go in units)
		{
			UnitDataComponent data = go.GetUnitData();
			data.HasMoved = false;
			data.HasAttacked = false;
			data.SetActive();
		}
		RepairBuildings();
	}

	//-------------------------------------------------------------
	// A building nobody of another team stands on gets its capture points back.
	protected void RepairBuildings()
	{
		foreach (GameObject go in buildings)
		{
			BuildingComponent building = go.GetComponent<BuildingComponent>();
			GameObject occupant = building.Sector.Unit;
			// Capture points below 20 are topped up to 20, e.g. 8 gets Repair(12); an enemy on the
			// tile blocks this so the capture keeps its progress.
			if (building.health < 20 && (occupant == null || occupant.GetUnitData().Team == building.Team))
				building.Repair(20 - building.health);
		}
	}

	//-------------------------------------------------------------
	// Opens the current player's turn; a remote player's turn is waited for (it comes back through Load).
	protected void StartTurn()
	{
		// The index is the count of closed turns, so it matches the turn's future place in
		// gameinfos.turns.
		turn = new GameTurn(gameinfos.turns.Count);
		FWPlayer player = GetCurrentPlayer();
		// No repairs and no turn event on this device for a remote turn.
		if (player is RemotePlayer)
			return;
		RepairBuildings();
		// Iterating a copy lets the units list change during repairs without breaking the loop.
		foreach (GameObject go in units.ToArray())
		{
			UnitDataComponent data = go.GetUnitData();
			HealthComponent health = go.GetComponent<HealthComponent>();
			TileSector sector = go.GetUnitMove().CurrentSector;
			// A unit of the current team, not carried, under 100 health and on a building its team
			// owns gains up to 20: 90 gets 10, 50 gets 20.
			if (data.Team == player.team && !data.IsTransported && health.health < 100 && sector.Building != null
				&& sector.Building.GetComponent<BuildingComponent>().Team == player.team)
				health.Repair(Mathf.Min(20, 100 - health.health));
		}
		EventManager.Instance.StartTurn(player.team);
	}

	//-------------------------------------------------------------
	protected void CloseTurn()
	{
		// Whole seconds since Main's epochStart, measured in UTC.
		turn.timestamp = (int)(DateTime.UtcNow - Main.Instance.epochStart).TotalSeconds;
		gameinfos.turns.Add(turn);
		gameinfos.currentturn = gameinfos.turns.Count;
	}

	//-------------------------------------------------------------
	protected void OnEndTurn()
	{
		// Ignored after the end, during replays and when no turn is open.
		if (ended || replay || turn == null)
			return;
		EventManager.Instance.SelectObject(null);
		// Read before currentplayer advances, so it describes the player who has just played.
		bool local = GetCurrentPlayer().IsLocalPlayer;
		CloseTurn();
		gameinfos.currentplayer = (gameinfos.currentplayer + 1) % players.Count;
		// Saved before the next turn opens, so a stored game resumes at the next player's turn.
		Keep(local);
		StartTurn();
	}

	//-------------------------------------------------------------
	// Stores the game where its kind is kept: the campaign save, the local games, or the server after a local turn.
	protected void Keep(bool localturn)
	{
		switch (gameinfos.gametype)
		{
			case GameType.Campaign:
				Main.Instance.Campaignpage.SaveCurrentMission();
				break;
			case GameType.Skirmish:
			case GameType.PassAndPlay:
				Main.Instance.Profile.LocalGames[gameinfos.gameid] = Save();
				Main.Instance.Profile.Save();
				break;
			case GameType.MultiPlayer:
			case GameType.MultiPlayerGameCenter:
				// Only a turn played on this device is uploaded, so a replayed opponent turn is
				// not sent back.
				if (localturn)
					Upload();
				break;
		}
	}

	//-------------------------------------------------------------
	protected void Upload()
	{
		// to ends up as the userid of the last remote seat, and stays empty when there is none.
		string to = string.Empty;
		for (int i = 0; i < players.Count; i++)
		{
			var info = gameinfos.players[i] as Dictionary<string, object>;
			if (players[i] is RemotePlayer)
				to = info.GetFieldValue<string>("userid", string.Empty);
		}
		var parameters = new Dictionary<string, object>();
		parameters["gameid"] = gameinfos.gameid;
		// The game travels as a JSON string inside the request's parameters.
		parameters["game"] = MiniJsonExtensions.toJson(Save());
		parameters["to"] = to;
		Main.Instance.SendJsonRequest("updategame", parameters, (status, text, data) =>
		{
			// A failed upload is only logged; nothing retries it here.
			if (status != Webrequest.RequestStatus.RequestSucceeded)
				ConsoleLog.Log("updategame failed: " + text);
		});
	}

	//-------------------------------------------------------------
	// losing: the team that lost (surrender passes its own team).
	public void EndGame(Team losing, bool unused)
	{
		// Runs once; a later capture or surrender after the end does nothing.
		if (ended)
			return;
		ended = true;
		gameinfos.losingteam = losing;
		// The open turn is closed so the actions that ended the game are saved with it; during a
		// replay they are already recorded.
		if (turn != null && !replay)
			CloseTurn();
		replay = false;
		foreach (FWPlayer player in players)
			player.Release();
		IsAIPlaying = false;
		// Campaign games are not stored here; other kinds are kept as after a local turn, so an
		// online game uploads its final state.
		if (gameinfos.gametype != GameType.Campaign)
			Keep(true);
		ShowEnd();
	}

	//-------------------------------------------------------------
	protected void ShowEnd()
	{
		bool defeat = true;
		// A local player on a team other than the loser makes it a victory; in pass and play only
		// the current player counts as local, so the result is shown for whoever holds the turn.
		foreach (FWPlayer player in players)
			if (player.team != gameinfos.losingteam && IsLocalPlayer(player.team))
				defeat = false;
		Main.Instance.Gamepage.ShowEndGame(gameinfos, defeat);
	}
}
