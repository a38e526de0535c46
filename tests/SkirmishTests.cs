using System.IO;
using System.Linq;
using Xunit;

// A skirmish on map1 (Allied soldiers at 2,4 3,3 3,5, light tank 2,5, factory 2,7) against the AI, played through the player.
public class SkirmishTests
{
	//-------------------------------------------------------------
	// Campaign then Skirmish then Select, on a profile whose tutorial is done (else Campaign starts it).
	static GamePlayer StartSkirmish()
	{
		string dir = GamePlayer.DataWith("profile", "{\"user\":\"localuser\",\"email\":\"\",\"fbid\":\"\",\"alliedcamp\":{},\"tuto\":true}");
		GamePlayer p = new GamePlayer(dir);
		p.Tap("Campaign");
		p.Tap("Skirmish");
		p.Tap("Select");
		Assert.True(p.Shows("headquarters-axis.png"));
		return p;
	}

	//-------------------------------------------------------------
	static bool ShowsAt(GamePlayer p, string element, int x, int y)
	{
		return p.Screen().Any(l => l.Contains("\"" + element + "\" x=" + x * 48 + " y=" + y * 48 + " "));
	}

	//-------------------------------------------------------------
	static void EndTurn(GamePlayer p)
	{
		p.Tap("End Turn", 600);
		Assert.True(p.Shows("End Turn"));
	}

	//-------------------------------------------------------------
	[Fact]
	public void SelectAndMoveAUnitWithinItsRange()
	{
		using (GamePlayer p = StartSkirmish())
		{
			p.TapTile(2, 4);
			Assert.True(p.Shows("highlighttile.png"));
			// Four tiles is one more than a soldier's range: two taps there move nothing.
			p.TapTile(6, 4);
			p.TapTile(6, 4, 30);
			Assert.False(p.Logged("Move Unit"));
			Move(p, 2, 4, 5, 4);
			Assert.True(p.Logged("Move Unit Soldier(0) from 2,4  to 5,4"));
			Assert.True(ShowsAt(p, "soldier-allied.png", 5, 4));
		}
	}

	//-------------------------------------------------------------
	[Fact]
	public void EndTurnLetsTheAIPlayAndKeepsTheGame()
	{
		using (GamePlayer p = StartSkirmish())
		{
			EndTurn(p);
			Assert.True(p.Logged("PlayerAI buy unit"));
			Assert.True(p.Logged("Begin StepAI"));
			Assert.True(p.Logged("Move Unit"));
			Assert.True(p.Shows("PLAYER1"));
			string profile = File.ReadAllText(Path.Combine(p.DataDir, "profile"));
			Assert.Contains("\"localgames\"", profile);
			Assert.Contains("\"map\":\"map1\"", profile);
		}
	}

	//-------------------------------------------------------------
	[Fact]
	public void AttackShowsTheFightPageAndDamagesBothUnits()
	{
		using (GamePlayer p = StartSkirmish())
		{
			// The AI moves at random: the light tank drives next to the first axis soldier it can reach and fires.
			EndTurn(p);
			var soldiers = p.Screen().Select(l => System.Text.RegularExpressions.Regex.Match(l, "\"soldier-axis.png\" x=(\\d+) y=(\\d+) w=48"))
				.Where(m => m.Success).Select(m => (x: int.Parse(m.Groups[1].Value) / 48, y: int.Parse(m.Groups[2].Value) / 48)).OrderBy(t => t.x).ToList();
			foreach (var t in soldiers)
			{
				p.TapTile(2, 5);
				p.TapTile(t.x - 1, t.y);
				p.TapTile(t.x - 1, t.y, 60);
				if (p.Logged("Move Unit LightTank(3)"))
				{
					Assert.True(ShowsAt(p, "target.png", t.x, t.y));
					p.TapTile(t.x, t.y, 30);
					break;
				}
				p.TapTile(2, 5);
			}
			Assert.True(p.Logged("goto UnitFightPage"));
			p.Send("wait 300");
			Assert.True(p.Logged("LightTank(3) Attack Unit Soldier("));
			Assert.True(p.Logged("HealthComponent Received {"));
			Assert.True(p.Shows("End Turn"));
		}
	}

	//-------------------------------------------------------------
	[Fact]
	public void BuyAUnitAtTheFactory()
	{
		using (GamePlayer p = StartSkirmish())
		{
			// The HeadQuarters builds nothing; the factory opens the buy menu.
			p.TapTile(1, 4);
			Assert.False(p.Shows("BUY"));
			p.TapTile(2, 7);
			Assert.True(p.Shows("BUY"));
			p.Tap("lighttank-allied.png", 3);
			p.Tap("BUY", 10);
			Assert.False(p.Shows("BUY"));
			Assert.True(ShowsAt(p, "lighttank-allied.png", 2, 7));
			Assert.True(p.Shows("300"));
		}
	}

	//-------------------------------------------------------------
	static void Move(GamePlayer p, int x1, int y1, int x2, int y2)
	{
		p.TapTile(x1, y1);
		p.TapTile(x2, y2);
		p.TapTile(x2, y2, 30);
	}

	//-------------------------------------------------------------
	// Player 1 then player 2 end their turns.
	static void EndTurns(GamePlayer p)
	{
		p.Tap("End Turn", 10);
		p.Tap("End Turn", 10);
	}

	//-------------------------------------------------------------
	// A pass and play game on smallmap saved on player 1's second turn: player 1 bought an APC at 3,2, then the axis
	// soldiers hit the allied soldiers at 2,2 (down to 40) and 2,4 (down to 50). No server answers the game list.
	static GamePlayer SavedPassAndPlay()
	{
		long ts = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		string game = "{\"gid\":\"g1\",\"cp\":0,\"ct\":2,\"lt\":3,\"gt\":3,\"map\":\"smallmap\",\"turns\":["
			+ "{\"tid\":0,\"actions\":[{\"type\":0,\"uid\":6,\"utm\":0,\"utp\":14,\"x\":3,\"y\":2}],\"ts\":" + ts + "},"
			+ "{\"tid\":1,\"actions\":[{\"type\":2,\"uid\":4,\"did\":0,\"dist\":1,\"ad\":60,\"cd\":10},{\"type\":2,\"uid\":3,\"did\":1,\"dist\":1,\"ad\":50,\"cd\":10}],\"ts\":" + ts + "}],"
			+ "\"players\":[{\"id\":\"Player1\",\"name\":\"PLAYER1\",\"team\":0},{\"id\":\"Player2\",\"name\":\"PLAYER2\",\"team\":1}],\"v\":\"1.0.0\"}";
		GamePlayer p = new GamePlayer(GamePlayer.DataWith("profile", "{\"user\":\"localuser\",\"pw\":\"x\",\"tuto\":true,\"localgames\":{\"g1\":" + game + "}}"));
		p.Tap("Multiplayer", 15);
		p.Tap("Ok");
		p.Tap("PLAYER1's turn", 60);
		return p;
	}

	//-------------------------------------------------------------
	// The soldier at 2,2 (4) joins the one at 2,4 (5): one soldier is left there, at full health.
	[Fact]
	public void MergingTwoDamagedSoldiersHealsTheOneThatStays()
	{
		using (GamePlayer p = SavedPassAndPlay())
		{
			Move(p, 2, 2, 2, 4);
			Assert.False(ShowsAt(p, "soldier-allied.png", 2, 2));
			Assert.True(ShowsAt(p, "soldier-allied.png", 2, 4));
			Assert.Contains(p.Screen(), l => l.StartsWith("FDFontLabel \"10\" x=135.25 y=197 "));
			Assert.False(p.Logged("Exception"));
		}
	}

	//-------------------------------------------------------------
	// A soldier that boarded the APC this turn has moved: the APC offers its drop only on the next turn.
	[Fact]
	public void ACarriedUnitIsDroppedOnlyOnTheTurnAfterItMoved()
	{
		using (GamePlayer p = SavedPassAndPlay())
		{
			Move(p, 2, 2, 3, 2);
			p.TapTile(3, 2);
			Assert.False(p.Shows("droptarget.png"));
			p.TapTile(3, 2);
			EndTurns(p);
			p.TapTile(3, 2);
			p.Tap("droptarget.png");
			Assert.Equal(3, p.Screen().Count(l => l.StartsWith("FSprite \"highlighttile.png\"")));
		}
	}

	//-------------------------------------------------------------
	// A skirmish against the AI on hard, saved on player 1's turn, on the custom map "test" drawn in rows from the top
	// ('.' plain, 'M' mountain, '~' sea), with these units and one list of actions for each past turn.
	// Custom maps are read only with the map editor's switch, which the startup hook sets.
	static GamePlayer SavedCustomSkirmish(string[] rows, string units, params string[] turns)
	{
		int w = rows[0].Length, h = rows.Length;
		byte[] m = new byte[w * h * 3];
		for (int i = 0; i < w * h; i++)
		{
			char c = rows[h - 1 - i / w][i % w];
			m[i * 3] = (byte)new[] { 0, 4, 6 }[".M~".IndexOf(c)];
			m[i * 3 + 1] = (byte)(c == '~' ? 19 : 0);
			m[i * 3 + 2] = 66;
		}
		string map = "{\"w\":" + w + ",\"h\":" + h + ",\"m\":\"" + System.Convert.ToBase64String(m) + "\",\"b\":[],\"u\":[" + units + "],\"name\":\"test\"}";
		string game = "{\"gid\":\"g1\",\"cp\":0,\"lt\":3,\"gt\":2,\"cmap\":true,\"dif\":2,\"map\":\"test\",\"turns\":["
			+ string.Join(",", turns.Select((a, i) => "{\"tid\":" + i + ",\"actions\":[" + a + "]}")) + "],"
			+ "\"players\":[{\"id\":\"Player1\",\"name\":\"PLAYER1\",\"team\":0},{\"id\":\"PlayerAI\",\"name\":\"CPU\",\"team\":1}],\"v\":\"1.0.0\"}";
		string dir = GamePlayer.DataWith("custommaps", "{\"test\":" + map + "}");
		File.WriteAllText(Path.Combine(dir, "profile"), "{\"user\":\"localuser\",\"pw\":\"x\",\"tuto\":true,\"localgames\":{\"g1\":" + game + "}}");
		GamePlayer p = new GamePlayer(dir, ("DOTNET_STARTUP_HOOKS", typeof(StartupHook).Assembly.Location));
		p.Tap("Multiplayer", 15);
		p.Tap("Ok");
		p.Tap("PLAYER1's turn", 90);
		return p;
	}

	//-------------------------------------------------------------
	// The axis sub (1, hurt with the allied sub 0) slipped unseen to 3,1; then an allied sub (2) was bought at 2,1, next to it.
	[Fact]
	public void AHiddenSubmarineIsNoJoinTargetAndStopsAMoveOnAFreeTile()
	{
		string[] sea = { ".~~~~~.", ".~~~~~.", ".~~~~~." };
		using (GamePlayer p = SavedCustomSkirmish(sea, "{\"id\":0,\"t\":0,\"ut\":13,\"x\":1,\"y\":1},{\"id\":1,\"t\":1,\"ut\":13,\"x\":4,\"y\":1,\"b\":0}",
			"{\"type\":2,\"uid\":0,\"did\":1,\"dist\":1,\"ad\":50,\"cd\":50}", "{\"type\":1,\"uid\":1,\"fromx\":4,\"fromy\":1,\"tox\":3,\"toy\":1}",
			"{\"type\":0,\"uid\":2,\"utm\":0,\"utp\":13,\"x\":2,\"y\":1}", ""))
		{
			p.TapTile(1, 1);
			Assert.True(p.Shows("highlighttile.png"));
			Assert.False(p.Shows("jointarget.png"));
			// The way to 4,1 runs into the hidden sub and the tile before it is taken: sub 0 stays, and moves on the next turn.
			p.TapTile(4, 1);
			p.TapTile(4, 1, 60);
			Assert.True(ShowsAt(p, "submarine-allied.png", 1, 1));
			Assert.True(ShowsAt(p, "submarine-allied.png", 2, 1));
			EndTurn(p);
			Move(p, 1, 1, 1, 2);
			Assert.True(p.Logged("Move Unit Submarine(0) from 1,1  to 1,2"));
		}
	}

	//-------------------------------------------------------------
	// A transport aircraft carries only infantry: a tank can't cross the mountains by one standing on them.
	[Fact]
	public void ATankDoesNotCrossMountainsByATransportAircraft()
	{
		using (GamePlayer p = SavedCustomSkirmish(new[] { "..M....", "..M....", "..M...." }, "{\"id\":0,\"t\":0,\"ut\":2,\"x\":1,\"y\":1},{\"id\":1,\"t\":0,\"ut\":9,\"x\":2,\"y\":1}"))
		{
			p.TapTile(1, 1);
			Assert.True(ShowsAt(p, "highlighttile.png", 0, 1));
			Assert.False(ShowsAt(p, "highlighttile.png", 3, 1));
		}
	}

	//-------------------------------------------------------------
	// The AI drives its APC, carrying a soldier that the map placed out of sight, toward the allied soldier.
	[Fact]
	public void TheAIMovesItsLoadedTransporter()
	{
		using (GamePlayer p = SavedCustomSkirmish(new[] { "........", "........", "........" },
			"{\"id\":0,\"t\":0,\"ut\":0,\"x\":1,\"y\":1},{\"id\":1,\"t\":1,\"ut\":14,\"x\":5,\"y\":1},{\"id\":2,\"t\":1,\"ut\":0,\"x\":5,\"y\":1,\"cid\":1}"))
		{
			Assert.False(p.Shows("soldier-axis.png"));
			EndTurn(p);
			Assert.True(p.Logged("Move Unit APC(1) from 5,1  to 2,1"));
		}
	}

	//-------------------------------------------------------------
	// Each fighter's bar lights one shield more than its tile's Defense, as the damage counts it: 2 on plain, 5 on a mountain.
	[Fact]
	public void TheFightBarsShowTheDefenceEachTileGives()
	{
		using (GamePlayer p = SavedCustomSkirmish(new[] { "..M.....", "..M.....", "..M....." }, "{\"id\":0,\"t\":0,\"ut\":0,\"x\":1,\"y\":1},{\"id\":1,\"t\":1,\"ut\":0,\"x\":2,\"y\":1}"))
		{
			p.TapTile(1, 1);
			p.TapTile(2, 1, 30);
			Assert.True(p.Logged("goto UnitFightPage"));
			Assert.Equal(7, p.Screen().Count(l => l.Contains("\"shieldicon-full.png\"")));
		}
	}

	//-------------------------------------------------------------
	// The AI's 30 soldiers are set to stay: its turn steps through them one a frame or two, and a surrender meanwhile ends it.
	[Fact]
	public void SurrenderDuringTheAITurnStopsTheAI()
	{
		string soldiers = string.Join(",", Enumerable.Range(0, 30).Select(i => "{\"id\":" + i + ",\"t\":1,\"ut\":0,\"x\":" + i % 10 + ",\"y\":" + i / 10 + ",\"b\":0}"));
		using (GamePlayer p = SavedCustomSkirmish(new[] { "..........", "..........", "..........", ".........." }, soldiers))
		{
			p.Tap("End Turn", 1);
			p.Tap("Menu");
			p.Tap("Surrender");
			p.Tap("Ok", 300);
			Assert.True(p.Shows("Defeat..."));
			Assert.DoesNotContain(p.Output.SkipWhile(l => l != "OnSurrender"), l => l.StartsWith("Begin StepAI"));
		}
	}

	//-------------------------------------------------------------
	[Fact]
	public void SurrenderFromThePauseMenuShowsDefeat()
	{
		using (GamePlayer p = StartSkirmish())
		{
			p.Tap("Menu", 20);
			Assert.True(p.Shows("Continue"));
			p.Tap("Surrender", 10);
			p.Tap("Ok", 30);
			Assert.True(p.Logged("OnSurrender"));
			Assert.True(p.Shows("Defeat..."));
			Assert.True(p.Shows("Turns taken: 1"));
		}
	}
}
