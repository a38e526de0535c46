using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

// Loaded into the player by the .NET runtime (DOTNET_STARTUP_HOOKS) before its Main: sets the developer switches
// that DEV_SWITCH names, as a developer's local build has them, leaving src/Data.cs as it is: Data.axiscampaign;
// the debug console (Data.console and Data.consolelog on, Data.distribution off); else Data.mapeditor.
// No purchase or licence state is touched.
internal class StartupHook
{
	public static void Initialize()
	{
		string dev = Environment.GetEnvironmentVariable("DEV_SWITCH");
		if (dev == "axiscampaign") Data.axiscampaign = true;
		else if (dev == "console") { Data.console = Data.consolelog = true; Data.distribution = false; }
		else Data.mapeditor = true;
	}
}

public class EditorTests
{
	// Tool bar buttons (stage points); tiles are 48 px with the map container at (0,0) unless scrolled.
	const string Plain = "930 440", Sea = "930 390", Forest = "930 340", Mountain = "930 290", Road = "930 245", Picker = "936 200", AI = "946 138", Move = "936 488", Home = "936 104";

	//-------------------------------------------------------------
	static GamePlayer Editor(string dataDir = null)
	{
		GamePlayer p = new GamePlayer(dataDir, ("DOTNET_STARTUP_HOOKS", typeof(StartupHook).Assembly.Location));
		p.Tap("Map Editor");
		return p;
	}

	static void NewMap(GamePlayer p, string name)
	{
		p.Tap("Create");
		p.Send("type " + name);
		p.Tap("Ok");
	}

	static void Tool(GamePlayer p, string tool, params (int x, int y)[] tiles)
	{
		p.Send("tap " + tool);
		p.Send("wait 2");
		foreach ((int x, int y) in tiles) p.TapTile(x, y, 0);
	}

	static void Pick(GamePlayer p, string entry, params (int x, int y)[] tiles)
	{
		p.Send("tap " + Picker);
		p.Send("tap " + entry);
		foreach ((int x, int y) in tiles) p.TapTile(x, y, 0);
	}

	static void MainMenu(GamePlayer p)
	{
		p.Send("tap " + Home);
		p.Send("wait 40");
		p.Tap("Main Menu");
	}

	// The saved map: terrain as (SectorType, SectorID, SectorID2) a tile, and the map dictionary.
	static (JsonElement map, Func<int, int, (int, int, int)> tile) Saved(GamePlayer p, string name)
	{
		JsonElement map = JsonDocument.Parse(File.ReadAllText(Path.Combine(p.DataDir, "custommaps"))).RootElement.GetProperty(name);
		byte[] m = Convert.FromBase64String(map.GetProperty("m").GetString());
		int w = map.GetProperty("w").GetInt32();
		return (map, (x, y) => (m[3 * (x + y * w)], m[3 * (x + y * w) + 1], m[3 * (x + y * w) + 2]));
	}

	//-------------------------------------------------------------
	[Fact]
	public void AMapIsMadeSavedAndOpenedAgainAfterANewStart()
	{
		string dir;
		using (GamePlayer p = Editor())
		{
			dir = p.DataDir;
			NewMap(p, "Island");
			Tool(p, Forest, (1, 8));
			Tool(p, Mountain, (0, 2));                                           // beside the tool bar, under its local rectangle
			Tool(p, Road, (5, 5));
			Pick(p, "216 248", (6, 6));                                           // APC carrying a soldier
			Pick(p, "408 440", (1, 1));                                           // allied headquarters
			Pick(p, "648 440", (9, 9));                                           // axis light tank
			Tool(p, AI, (9, 9));
			p.Tap("Stay");
			Tool(p, Move);
			p.Send("drag 400 300 300 200");                                       // scrolls the 20x15 map to (-48,-80)
			Tool(p, Sea, (1, 1));                                                 // so the touch lands on tile (2,3)
			MainMenu(p);
			Assert.True(p.Shows("Campaign"));

			var (map, tile) = Saved(p, "island");
			Assert.Equal(6, tile(2, 3).Item1);
			Assert.Equal((1, 5), (tile(1, 8).Item1, tile(1, 8).Item3));
			Assert.Equal((4, 4), (tile(0, 2).Item1, tile(0, 2).Item3));
			Assert.Equal(2, tile(5, 5).Item1);
			Assert.Equal("[{\"bid\":21,\"bt\":0,\"t\":0}]", map.GetProperty("b").GetRawText());
			Assert.Equal("[{\"id\":0,\"t\":0,\"ut\":14,\"b\":2,\"x\":6,\"y\":6},{\"id\":1,\"t\":0,\"ut\":0,\"b\":2,\"x\":6,\"y\":6,\"cid\":0},{\"id\":2,\"t\":1,\"ut\":2,\"b\":0,\"x\":9,\"y\":9}]",
				map.GetProperty("u").GetRawText());
		}
		using (GamePlayer p = Editor(dir))
		{
			NewMap(p, "island");                                                   // an existing name asks first
			Assert.Contains(p.Screen(), l => l.Contains("There is already a map of this"));
			p.Send("tap 592 249");
			p.Tap("Cancel");
			p.Tap("island");
			Assert.Contains(p.Screen(), l => l.StartsWith("FSprite \"apc-allied.png\" x=288 y=288"));
			Assert.Contains(p.Screen(), l => l.StartsWith("FAnimatedSpriteInstance \"headquarters-allied.png\" x=48 y=48"));
			MainMenu(p);
			Assert.Equal("[{\"bid\":21,\"bt\":0,\"t\":0}]", Saved(p, "island").map.GetProperty("b").GetRawText());
		}
	}

	//-------------------------------------------------------------
	[Fact]
	public void TryPlaysASkirmishOnTheMapAgainstTheAI()
	{
		using (GamePlayer p = Editor())
		{
			NewMap(p, "duel");
			Pick(p, "408 440", (1, 1));                                           // allied headquarters
			Pick(p, "504 440", (10, 10));                                         // axis headquarters
			Pick(p, "648 440", (9, 9));                                           // axis light tank
			p.Send("tap " + Home);
			p.Send("wait 40");
			p.Tap("Try", 30);
			p.Tap("Allied", 30);
			p.Tap("Easy", 60);
			Assert.True(p.Logged("goto GamePage"));
			Assert.True(p.Shows("End Turn"));
			Assert.Contains(p.Screen(), l => l.StartsWith("FSprite \"lighttank-axis.png\" x=432 y=432"));
			Assert.Equal(2, Saved(p, "duel").map.GetProperty("b").GetArrayLength());
		}
	}

	//-------------------------------------------------------------
	// Sea shapes follow their eight neighbours (off-map counts as water), a one-tile strait is River,
	// road shapes follow their four and cross water as a bridge, and sea clears an overlay.
	[Fact]
	public void SeaAndRoadShapesFollowTheirNeighbours()
	{
		using (GamePlayer p = Editor())
		{
			NewMap(p, "shapes");
			Tool(p, Forest, (2, 2));
			Tool(p, Sea, (2, 2), (3, 2), (4, 2), (0, 10));
			Tool(p, Road, (3, 1), (3, 2), (3, 3), (7, 7), (8, 7), (8, 8));
			MainMenu(p);
			var tile = Saved(p, "shapes").tile;
			Assert.Equal((6, 50, 66), tile(2, 2));                                // SeaDeadEndLeft, the forest gone
			Assert.Equal((2, 34, 17), tile(3, 2));                                // a strait (SeaCorridorH) under a BridgeV
			Assert.Equal((6, 51, 66), tile(4, 2));                                // SeaDeadEndRight
			Assert.Equal((6, 51, 66), tile(0, 10));                               // off-map water on the left: SeaDeadEndRight
			// RoadV above and below the bridge; a corner: RoadH, RoadUpToLeft, RoadV
			Assert.Equal(new[] { 6, 6, 7, 11, 6 }, new[] { tile(3, 1).Item3, tile(3, 3).Item3, tile(7, 7).Item3, tile(8, 7).Item3, tile(8, 8).Item3 });
		}
	}
}
