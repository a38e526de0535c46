using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules the jobs rest on, run in-process on the stand-in's frame loop.
public class RuleTests
{
	//-------------------------------------------------------------
	static void Fresh()
	{
		// Each call gets a new temp folder, so no file saved by an earlier test is seen.
		EngineLoop.DataFolder = Directory.CreateTempSubdirectory("rules").FullName;
		EngineLoop.Reset();
	}

	//-------------------------------------------------------------
	static void Touch(float x, float y, TouchPhase phase)
	{
		// Began, Moved and Ended each need their own queued touch and frame step.
		Futile.touchManager.QueueTouch(new Vector2(x, y), phase);
		EngineLoop.Step();
	}

	//-------------------------------------------------------------
	[Fact]
	public void ShuffleBagDrawsEveryItemOnceARound()
	{
		ShuffleBag<int> bag = new ShuffleBag<int>();
		// The bag holds six items: 1 once, 2 three times, 3 twice. Twenty rounds of six sorted
		// draws show that each round hands out that same set before refilling.
		bag.Add(1);
		bag.Add(2, 3);
		bag.Add(3, 2);
		for (int round = 0; round < 20; round++)
		{
			List<int> drawn = Enumerable.Range(0, 6).Select(i => bag.Next()).OrderBy(v => v).ToList();
			Assert.Equal(new[] { 1, 2, 2, 2, 3, 3 }, drawn);
		}
	}

	//-------------------------------------------------------------
	[Fact]
	public void InvokersAndTimeTriggersRunOnceAfterTheirTime()
	{
		EventManager events = EventManager.Instance;
		int timed = 0, cancelled = 0, inner = 0, fired = 0;
		// The 0.5 s call has not run after 0.25 s but has after 0.5 s. The cancelled call never
		// runs, and the trigger fires once at 0.3 s.
		events.InvokeInTime(0.5f, () => timed++);
		events.InvokeInTime(0.2f, () => cancelled++).Cancel();
		// The nested call is queued only while the outer one runs, so it needs a second update.
		events.InvokeNextFrame(() => events.InvokeNextFrame(() => inner++));
		TimeTrigger trigger = new TimeTrigger();
		trigger.OnEvent += () => fired++;
		trigger.Start(0.3f);

		events.DoUpdate(0.25f);
		Assert.Equal((0, 0), (timed, inner));
		events.DoUpdate(0.25f);
		Assert.Equal((1, 1, 1), (timed, inner, fired));
		// Five more seconds change no counter: each callback runs once.
		for (int i = 0; i < 5; i++) events.DoUpdate(1);
		Assert.Equal((1, 0, 1, 1), (timed, cancelled, inner, fired));

		// A trigger stopped before any update never fires.
		trigger.Start(0.3f);
		trigger.Stop();
		events.DoUpdate(1);
		Assert.Equal(1, fired);
	}

	//-------------------------------------------------------------
	[Fact]
	public void AnimatedSpriteManagerGroupsElementsIntoAnimationsInFrameOrder()
	{
		Fresh();
		// The names run_0, run_2 and run_10 must sort as numbers, or run_10 would come before
		// run_2. The "probe/4" frame lands in the unnamed animation with index 4, and "probe/x/1"
		// adds no animation key to "probe".
		foreach (string name in new[] { "probe/run_10", "probe/run_2", "probe/idle_0", "probe/run_0", "probe/4", "plain", "probe/x/1" })
			Futile.atlasManager.LoadAtlasFromTexture(name, null);

		FAnimatedSprite probe = new FAnimatedSpriteManager().SpriteLibrary["probe"];
		Assert.Equal(new[] { "", "idle", "run" }, probe.animations.Keys.OrderBy(k => k));
		FFrameList run = probe.animations["run"].frames;
		Assert.Equal(new[] { "probe/run_0", "probe/run_2", "probe/run_10" }, Enumerable.Range(0, run.Count).Select(i => (string)run[i].element.name));
		Assert.Equal(4, (int)probe.animations[""].frames[0].index);
	}

	//-------------------------------------------------------------
	class Row : ScrollItem
	{
		/// <summary>
		/// Each row is 300 wide and 40 tall from its own position.
		/// </summary>
		public override Bounds2D Bounds { get { return new Bounds2D(x, y, x + 300, y + 40); } }
	}

	[Fact]
	public void ScrollableContainerTapsTheItemUnderTheFingerAndDragsWithinItsRange()
	{
		Fresh();
		FScrollableContainer list = new FScrollableContainer();
		list.y = 200;
		list.TouchRegion = new Bounds2D(0, 0, 300, 200);
		List<string> events = new List<string>();
		for (int i = 0; i < 10; i++)
		{
			Row row = new Row();
			int n = i;
			row.ontouchup = () => events.Add("up" + n);
			row.ontouchcancel = () => events.Add("cancel" + n);
			list.AddChild(row);
		}
		Futile.stage.AddChild(list);
		EngineLoop.Step();

		// Rows hang 40 apart downward from y=200, so y=180 is row 0 and y=100 is row 2. A touch
		// that moves ends as a cancel on the row where it began, not as an up.
		Touch(50, 180, TouchPhase.Began);
		Touch(50, 180, TouchPhase.Ended);
		Touch(50, 100, TouchPhase.Began);
		Touch(50, 500, TouchPhase.Moved);
		Touch(50, 500, TouchPhase.Ended);
		Assert.Equal(new[] { "up0", "cancel2" }, events);

		// The drag to 500 clamped the offset at 200, which is ten rows of 40 minus the 200 high
		// region, so y=180 now starts on row 5. Dragging back 50 leaves offset 150, which puts
		// y=180 on row 4. A touch at x=400 is outside the touch region and reaches no row.
		Touch(50, 180, TouchPhase.Began);
		Touch(50, 130, TouchPhase.Moved);
		Touch(50, 130, TouchPhase.Ended);
		Touch(50, 180, TouchPhase.Began);
		Touch(50, 180, TouchPhase.Ended);
		Touch(400, 180, TouchPhase.Began);
		Touch(400, 180, TouchPhase.Ended);
		Assert.Equal(new[] { "up0", "cancel2", "cancel5", "up4" }, events);

		// ScrollTo eases the list to offset 40; a drag of 20 then goes on from there, to 60.
		list.ScrollTo(list.Items[0]);
		// Sixty updates at the frame's delta time let the ease finish.
		for (int i = 0; i < 60; i++) EventManager.Instance.DoUpdate(Time.deltaTime);
		Touch(50, 180, TouchPhase.Began);
		Touch(50, 200, TouchPhase.Moved);
		Touch(50, 200, TouchPhase.Ended);
		// At offset 60, y=150 falls on row 2.
		Touch(50, 150, TouchPhase.Began);
		Touch(50, 150, TouchPhase.Ended);
		Assert.Equal(new[] { "up0", "cancel2", "cancel5", "up4", "cancel1", "up2" }, events);
	}

	//-------------------------------------------------------------
	[Fact]
	public void DataLoadFillsEveryTableForEveryType()
	{
		Fresh();
		// Clearing the table first makes the checks see only what Load fills in.
		Data.TerrainInfos = null;
		Data.Load();
		Assert.NotNull(Data.CampaignText);
		Assert.NotEmpty(Data.TutorialText);
		for (SectorType t = 0; t < SectorType.NumSectorTypes; t++)
		{
			Dictionary<string, object> terrain = (Dictionary<string, object>)Data.TerrainInfos[t.ToString()];
			Assert.True(terrain.ContainsKey("Defense"), t.ToString());
			for (UnitMoveClass c = 0; c < UnitMoveClass.NumMoveClass; c++)
				Assert.True(terrain.ContainsKey(c + "Cost"), t + " " + c);
		}
		for (UnitType u = 0; u < UnitType.NumTypes; u++)
		{
			Assert.True(Data.BaseDamage.ContainsKey(u.ToString()) && Data.UnitInfos.ContainsKey(u.ToString()), u.ToString());
			Dictionary<string, object> unit = (Dictionary<string, object>)Data.UnitDatas[u.ToString()];
			Assert.True(Enum.IsDefined(typeof(UnitMoveClass), unit["MoveClass"]), u.ToString());
			// With defaults of -1 and -2, a unit missing both range fields fails.
			Assert.True(unit.GetFieldValue("AttackRangeMin", -1) <= unit.GetFieldValue("AttackRangeMax", -2), u.ToString());
		}
	}

	//-------------------------------------------------------------
	[Fact]
	public void GameInfoAndItsTurnsSurviveAJsonRoundTrip()
	{
		GameTurn turn = new GameTurn(4) { timestamp = 1700000000 };
		turn.actions.Add(new Dictionary<string, object> { { "a", 3 }, { "x", 5 } });
		GameInfo info = new GameInfo
		{
			gameid = "g1", mapname = "Multi/map1", version = "1.0.0", currentplayer = 1, currentturn = 7,
			losingteam = Team.Axis, gametype = GameType.Skirmish, difficulty = Difficulty.DifficultyEasy, custommap = true,
			turns = new List<GameTurn> { new GameTurn(3), turn },
			state = new Dictionary<string, object> { { "k", "v" } },
			players = new List<object> { "p0", new Dictionary<string, object> { { "name", "p1" } } },
		};

		// The round trip goes through a JSON string, not just the dictionary.
		GameInfo back = GameInfo.Deserialize(info.Serialize().toJson().dictionaryFromJson());
		Assert.Equal(("g1", "Multi/map1", "1.0.0", 1, 7), (back.gameid, back.mapname, back.version, back.currentplayer, back.currentturn));
		Assert.Equal((Team.Axis, GameType.Skirmish, Difficulty.DifficultyEasy, true), (back.losingteam, back.gametype, back.difficulty, back.custommap));
		Assert.Equal(new[] { 3, 4 }, back.turns.Select(t => t.turnindex));
		Assert.Equal((0, 1700000000), (back.turns[0].timestamp, back.turns[1].timestamp));
		Assert.Equal(5, ((Dictionary<string, object>)back.turns[1].actions[0]).GetFieldValue("x", 0));
		Assert.Equal("v", back.state["k"]);
		Assert.Equal("p1", back.GetCurrentPlayerInfos()["name"]);

		// With only turns present, the absent fields fall back to defaults, and the current turn,
		// 2, matches the two turns in the list.
		GameInfo bare = GameInfo.Deserialize(new Dictionary<string, object> { { "turns", new List<object> { turn.Serialize(), turn.Serialize() } } });
		Assert.Equal((Team.NumTeams, 2, Difficulty.DifficultyHard), (bare.losingteam, bare.currentturn, bare.difficulty));

		// A field stored as null reads as the default, through the int and the generic overloads.
		GameInfo nulls = GameInfo.Deserialize(new Dictionary<string, object> { { "turns", new List<object>() }, { "cp", null }, { "cmap", null } });
		Assert.Equal((0, false), (nulls.currentplayer, nulls.custommap));
	}

	//-------------------------------------------------------------
	[Fact]
	public void CompactMapSurvivesLoadAndSave()
	{
		Fresh();
		GameObject main = new GameObject("Main");
		main.AddComponent<Main>();
		main.AddComponent<IAP>();
		main.AddComponent<FacebookManager>();
		// Main and its companion components get 100 frames to start up before MapManager.Instance
		// is used.
		for (int i = 0; i < 100; i++) EngineLoop.Step();

		Dictionary<string, object> compact = MapManager.Instance.LoadMap("Multi/archipel");
		byte[] bytes = Convert.FromBase64String((string)compact["m"]);
		// Tiles take three bytes in row-major order, so for w=20 and h=15 tile (2,14) starts at
		// ((14*20)+2)*3 = 846.
		int w = (int)compact["w"], h = (int)compact["h"], at = ((h - 1) * w + 2) * 3;
		TileMap map = TileMap.Load(compact, true);
		TileSector s = map.GetSector(2, h - 1);
		Assert.Equal(((SectorType)bytes[at], (SectorID)bytes[at + 1], (SectorID)bytes[at + 2]), (s.Sectortype, s.SectorId, s.SectorId2));
		Dictionary<string, object> saved = map.Save();
		map.Release();
		// Saving must give back the same size and the same base64 terrain string.
		Assert.Equal((w, h, compact["m"]), ((int)saved["w"], (int)saved["h"], saved["m"]));
	}
}
