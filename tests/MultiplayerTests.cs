using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

// Multiplayer through the player and the server stand-in (stubs/Server), started here on a free loopback port.
public class MultiplayerTests : IDisposable
{
	readonly Process server;
	readonly (string, string) serverurlenv;

	//-------------------------------------------------------------
	public MultiplayerTests()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		serverurlenv = ("GAME_SERVER_URL", "http://127.0.0.1:" + port + "/");
		ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Server.dll"))
		{
			RedirectStandardOutput = true, UseShellExecute = false,
		};
		info.Environment[serverurlenv.Item1] = serverurlenv.Item2;
		server = Process.Start(info);
		Assert.StartsWith("Server listening", server.StandardOutput.ReadLine());
		server.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
	}

	//-------------------------------------------------------------
	public void Dispose()
	{
		server.Kill();
		server.Dispose();
	}

	//-------------------------------------------------------------
	GamePlayer Start(string dataDir = null)
	{
		return new GamePlayer(dataDir, serverurlenv);
	}

	//-------------------------------------------------------------
	// Multiplayer, then the login popup filled in and sent.
	static void Login(GamePlayer p, string user, string password)
	{
		p.Tap("Multiplayer");
		Assert.True(p.Shows("Password"));
		p.Send("type " + user);
		// the field is right of its label
		string label = p.Screen().Last(l => l.Contains("\"Password\""));
		p.Send("tap 540 " + Regex.Match(label, @"y=(\S+)").Groups[1].Value);
		p.Send("type " + password);
		p.Tap("Ok", 15);
	}

	//-------------------------------------------------------------
	// Create Game, a game type, and the first map.
	static void NewGame(GamePlayer p, string type)
	{
		p.Tap("Create Game");
		p.Tap(type, 10);
		p.Tap("Select", 20);
	}

	//-------------------------------------------------------------
	[Fact]
	public void LoginRegistersTheUserAndOpensTheGameList()
	{
		using (GamePlayer p = Start())
		{
			Login(p, "alice", "secret");
			Assert.False(p.Shows("Password"));
			Assert.True(p.Shows("Create Game"));
			Assert.Contains("\"pw\":\"" + Md5("secret") + "\"", File.ReadAllText(Path.Combine(p.DataDir, "profile")));
			p.Tap("Back");
			Assert.True(p.Shows("Campaign"));
		}
	}

	//-------------------------------------------------------------
	[Fact]
	public void PassAndPlayAlternatesTheTwoLocalPlayers()
	{
		using (GamePlayer p = Start())
		{
			Login(p, "carol", "pw");
			NewGame(p, "Pass and Play");
			Assert.True(p.Shows("PLAYER1") && p.Shows("End Turn"));
			p.Tap("End Turn", 10);
			Assert.True(p.Shows("PLAYER2") && p.Shows("End Turn"));
			p.Tap("End Turn", 10);
			Assert.True(p.Shows("PLAYER1") && p.Shows("End Turn"));
		}
	}

	//-------------------------------------------------------------
	// alice opens a game, bob joins it, comes back to it and plays his turn, alice finds it back on her turn.
	[Fact]
	public void AnOnlineTurnReachesTheOtherPlayerThroughTheServer()
	{
		string aliceDir;
		using (GamePlayer alice = Start())
		{
			aliceDir = alice.DataDir;
			Login(alice, "alice", "a");
			NewGame(alice, "Online Match");
			alice.Tap("End Turn", 10);
			Assert.True(alice.Shows("Unknown's turn"));
		}
		using (GamePlayer bob = Start())
		{
			Login(bob, "bob", "b");
			bob.Tap("Create Game");
			bob.Tap("Online Match", 20);
			Assert.True(bob.Logged("Game found!"));
			// bob leaves before playing: the server already holds him in the open seat
			bob.Tap("Menu", 20);
			bob.Tap("Main Menu", 20);
			Assert.True(bob.Shows("alice") && bob.Shows("YOUR TURN"));
			bob.Tap("YOUR TURN", 30);
			Assert.True(bob.Shows("bob") && bob.Shows("End Turn"));
			bob.Tap("factory-axis.png");
			bob.Tap("lighttank-axis.png");
			bob.Tap("BUY", 10);
			bob.Tap("End Turn", 10);
			Assert.True(bob.Shows("alice's turn"));
		}
		using (GamePlayer alice = Start(aliceDir))
		{
			alice.Tap("Multiplayer", 15);
			Assert.True(alice.Shows("bob") && alice.Shows("YOUR TURN"));
			alice.Tap("YOUR TURN", 30);
			Assert.True(alice.Shows("alice") && alice.Shows("End Turn"));
			// bob's purchase replayed: the map's light tank and the new one
			Assert.Equal(2, alice.Screen().Count(l => l.StartsWith("FSprite \"lighttank-axis.png\"")));
		}
	}

	//-------------------------------------------------------------
	[Fact]
	public void AFinishedGameRowCanBeDeleted()
	{
		using (GamePlayer p = Start())
		{
			Login(p, "dave", "pw");
			NewGame(p, "Pass and Play");
			p.Tap("Menu", 20);
			p.Tap("Surrender");
			p.Tap("Ok", 90);
			// in pass and play the side whose turn it is surrendered
			Assert.True(p.Shows("Defeat..."));
			p.Tap("Ok", 15);
			// the close cross is anchored at its top right corner
			Match cross = Regex.Match(p.Screen().Last(l => l.Contains("\"btnclose.png\"")), @"x=(\S+) y=(\S+)");
			p.Send(FormattableString.Invariant($"tap {float.Parse(cross.Groups[1].Value, CultureInfo.InvariantCulture) - 10} {float.Parse(cross.Groups[2].Value, CultureInfo.InvariantCulture) - 10}"));
			p.Send("wait 15");
			Assert.False(p.Shows("PassAndPlay"));
			Assert.DoesNotContain("\"gt\"", File.ReadAllText(Path.Combine(p.DataDir, "profile")));
		}
	}

	//-------------------------------------------------------------
	[Fact]
	public void LoginErrorsShowTheirBoxes()
	{
		using (GamePlayer p = Start())
		{
			Login(p, "erin", "right");
			p.Tap("Back");
		}
		using (GamePlayer p = Start())
		{
			Login(p, "erin", "wrong");
			Assert.True(p.Shows("Error trying to login: wrong password"));
		}
		server.Kill();
		server.WaitForExit();
		using (GamePlayer p = Start())
		{
			Login(p, "erin", "right");
			Assert.True(p.Shows("Error trying to login"));
		}
	}

	//-------------------------------------------------------------
	// frank already has 15 online games on the server, each uploaded as the game's updategame posts it.
	[Fact]
	public async Task CreateGameIsRefusedAtFifteenGames()
	{
		using (HttpClient http = new HttpClient())
			for (int i = 0; i < 15; i++)
			{
				string game = "{\"gid\":\"g" + i + "\",\"gt\":4,\"map\":\"map1\",\"turns\":[],\"players\":[{\"id\":\"frank\",\"userid\":\"frank\",\"name\":\"frank\",\"team\":0},{\"id\":\"Unknown\",\"name\":\"Unknown\",\"team\":1}]}";
				string body = JsonSerializer.Serialize(new { gameid = "g" + i, game, to = "" });
				(await http.PostAsync(serverurlenv.Item2 + "updategame", new StringContent(body))).EnsureSuccessStatusCode();
			}
		using (GamePlayer p = Start())
		{
			Login(p, "frank", "pw");
			p.Tap("Create Game");
			Assert.True(p.Shows("You cannot create more than 15 games"));
			Assert.False(p.Shows("Online Match"));
		}
	}

	//-------------------------------------------------------------
	// A finished online game shows its close cross once the server has handed it to both players: hank before, gina on login.
	[Fact]
	public async Task AFinishedOnlineGameCanBeDeletedOnceBothPlayersHaveIt()
	{
		using (HttpClient http = new HttpClient())
		{
			string game = "{\"gid\":\"over\",\"gt\":4,\"lt\":1,\"map\":\"map1\",\"turns\":[],\"players\":[{\"id\":\"gina\",\"userid\":\"gina\",\"name\":\"gina\",\"team\":0},{\"id\":\"hank\",\"userid\":\"hank\",\"name\":\"hank\",\"team\":1}]}";
			(await http.PostAsync(serverurlenv.Item2 + "updategame", new StringContent(JsonSerializer.Serialize(new { gameid = "over", game, to = "" })))).EnsureSuccessStatusCode();
			(await http.PostAsync(serverurlenv.Item2 + "getmessages", new StringContent("{\"uid\":\"hank\"}"))).EnsureSuccessStatusCode();
		}
		using (GamePlayer p = Start())
		{
			Login(p, "gina", "pw");
			Assert.True(p.Shows("hank") && p.Shows("You Won!"));
			Match cross = Regex.Match(p.Screen().Last(l => l.Contains("\"btnclose.png\"")), @"x=(\S+) y=(\S+)");
			p.Send(FormattableString.Invariant($"tap {float.Parse(cross.Groups[1].Value, CultureInfo.InvariantCulture) - 10} {float.Parse(cross.Groups[2].Value, CultureInfo.InvariantCulture) - 10}"));
			p.Send("wait 15");
			Assert.False(p.Shows("hank"));
		}
	}

	//-------------------------------------------------------------
	// A user whose id is all digits (a Facebook id) has a game on his turn, but neither Facebook nor Game Center is
	// signed in: the list asks to connect, Ok tries the login, which is cancelled, and the page stays.
	[Fact]
	public async Task FacebookGamesAskForAConnectionThatIsCancelled()
	{
		using (HttpClient http = new HttpClient())
		{
			string game = "{\"gid\":\"fb\",\"cp\":0,\"gt\":4,\"map\":\"map1\",\"turns\":[],\"players\":[{\"id\":\"1234567890\",\"userid\":\"1234567890\",\"name\":\"Me\",\"team\":0},{\"id\":\"bob\",\"userid\":\"bob\",\"name\":\"bob\",\"team\":1}]}";
			(await http.PostAsync(serverurlenv.Item2 + "updategame", new StringContent(JsonSerializer.Serialize(new { gameid = "fb", game, to = "" })))).EnsureSuccessStatusCode();
		}
		using (GamePlayer p = Start(GamePlayer.DataWith("profile", "{\"user\":\"1234567890\",\"userid\":\"1234567890\",\"fbid\":\"\",\"pw\":\"x\"}")))
		{
			p.Tap("Multiplayer", 15);
			Assert.Contains(p.Screen(), l => l.Contains("You have facebook games but you are"));
			p.Tap("Ok", 10);
			Assert.True(p.Logged("Facebook Error : cancelled"));
			Assert.True(p.Shows("bob") && p.Shows("YOUR TURN"));
			Assert.False(p.Shows("Leaderboards"));
			Assert.Contains("\"fbid\":\"\"", File.ReadAllText(Path.Combine(p.DataDir, "profile")));
		}
	}

	//-------------------------------------------------------------
	static string Md5(string s)
	{
		return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(s))).ToLower();
	}
}
