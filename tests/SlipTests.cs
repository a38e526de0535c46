/*
 * Each test drives the game through GamePlayer: it starts a player, often on a prepared data
 * folder, then taps labels or sends key, drag and wait commands. It then checks the drawn screen
 * lines or the log. The Poke test also launches Server.dll on a free local port, stores a game
 * there over HTTP, and gives the player the same URL through GAME_SERVER_URL.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

// Plain slips mended in place, each seen through the player.
public class SlipTests
{
	//-------------------------------------------------------------
	// A player whose profile has the tutorial done, on the campaign page.
	static GamePlayer OnCampaignPage()
	{
		// The tutorial flag is set so that tapping Campaign reaches the campaign page itself,
		// since the default profile starts the tutorial instead.
		string dir = GamePlayer.DataWith("profile", "{\"tuto\":true}");
		GamePlayer p = new GamePlayer(dir);
		p.Tap("Campaign");
		return p;
	}

	//-------------------------------------------------------------
	[Fact]
	public void EscapeOnTheCampaignPageClosesTheOpenFileThenLeaves()
	{
		using (GamePlayer p = OnCampaignPage())
		{
			p.Tap("target.png");
			Assert.True(p.Shows("classifiedfile.png"));
			// The first Escape only closes the file, and Skirmish still shows, so the page stays;
			// the second Escape leaves for the main menu.
			p.Send("key Escape");
			Assert.False(p.Shows("classifiedfile.png"));
			Assert.True(p.Shows("Skirmish"));
			p.Send("key Escape");
			Assert.True(p.Shows("Multiplayer"));
		}
	}

	//-------------------------------------------------------------
	[Fact]
	public void AFirstDragOnTheCampaignMapMovesItByTheDragAmount()
	{
		using (GamePlayer p = OnCampaignPage())
		{
			Assert.Contains(p.Screen(), l => l.StartsWith("FSprite \"europemap\" x=480 y=399.5 "));
			// A 40-point downward drag moves the map's y from 399.5 to 439.
			p.Send("drag 700 300 700 340");
			Assert.Contains(p.Screen(), l => l.StartsWith("FSprite \"europemap\" x=480 y=439 "));
		}
	}

	//-------------------------------------------------------------
	[Fact]
	public void ZoomAndCentreKeysDoNothingOffTheGamePage()
	{
		using (GamePlayer p = new GamePlayer())
		{
			// These keys are sent on the main menu, where they must neither throw nor leave it.
			p.Send("key G");
			p.Send("key R");
			p.Send("key F");
			Assert.False(p.Logged("Exception"));
			Assert.True(p.Shows("Multiplayer"));
		}
	}

	//-------------------------------------------------------------
	// alice waits three days for bob, a friend whose Facebook id is known: Poke sends to that id, not to bob's player id.
	[Fact]
	public async Task PokeSendsTheRequestToTheFriendsFacebookId()
	{
		// Port 0 lets the system pick a free port, and the listener is stopped at once so the
		// server can bind it.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Server.dll")) { RedirectStandardOutput = true };
		info.Environment["GAME_SERVER_URL"] = url;
		using (Process server = Process.Start(info))
		using (HttpClient http = new HttpClient())
		{
			try
			{
				// The server's first output line is taken as its ready signal.
				server.StandardOutput.ReadLine();
				// Three days back is 3 × 86400 = 259200 seconds.
				long ts = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 3 * 86400;
				string game = "{\"gid\":\"g1\",\"cp\":1,\"lt\":3,\"gt\":4,\"map\":\"smallmap\",\"turns\":[{\"tid\":0,\"actions\":[],\"ts\":" + ts + "}],\"state\":{},"
					+ "\"players\":[{\"id\":\"alice\",\"userid\":\"alice\",\"team\":0},{\"id\":\"bob\",\"userid\":\"bob\",\"team\":1}],\"v\":\"1.0.0\"}";
				string body = System.Text.Json.JsonSerializer.Serialize(new { gameid = "g1", game = game, to = "bob" });
				(await http.PostAsync(url + "updategame", new StringContent(body))).EnsureSuccessStatusCode();

				string dir = GamePlayer.DataWith("profile", "{\"user\":\"alice\",\"userid\":\"alice\",\"pw\":\"x\"}");
				// Maps bob's player id to the Facebook id the poke must go to.
				File.WriteAllText(Path.Combine(dir, "friendcache"), "{\"bob\":{\"fbid\":\"1234567890\",\"name\":\"Bob\"}}");
				using (GamePlayer p = new GamePlayer(dir, ("GAME_SERVER_URL", url)))
				{
					p.Tap("Multiplayer", 15);
					Assert.True(p.Shows("Bob") && p.Shows("WAITING"));
					p.Tap("Poke");
					Assert.True(p.Logged("SendAppRequest to 1234567890 : Hey it's your turn!"));
				}
			}
			finally { server.Kill(); }
		}
	}
}
