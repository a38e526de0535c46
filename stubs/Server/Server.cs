// Stands in for the game's server: answers the actions the game posts (login, findgamerequest, getgames, getmessages, erasemessages, deletegame, getmaps, updategame, verify) from what it keeps in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

public static class Server
{
	static Dictionary<string, string> passwords = new Dictionary<string, string>();
	// gameid -> the GameInfo JSON string and its last update time
	static Dictionary<string, (string game, DateTime time)> games = new Dictionary<string, (string, DateTime)>();
	// "GameID" messages: key, user id, game id
	static List<(int key, string user, string gameid)> messages = new List<(int, string, string)>();
	static int nextkey = 1;

	public static void Main()
	{
		string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(string.IsNullOrEmpty(url) ? "http://127.0.0.1:8080/" : url);
		listener.Start();
		Console.WriteLine("Server listening on " + listener.Prefixes.First());
		while (true)
		{
			HttpListenerContext context = listener.GetContext();
			string action = context.Request.Url.Segments.Last();
			string body = new StreamReader(context.Request.InputStream).ReadToEnd();
			JsonObject reply;
			try
			{
				reply = Answer(action, JsonNode.Parse(body) as JsonObject);
			}
			catch (Exception e)
			{
				Console.WriteLine(action + ": " + e.Message);
				reply = null;
			}
			Console.WriteLine(action + " " + body + " -> " + (reply == null ? "404" : reply.ToJsonString()));
			context.Response.StatusCode = reply == null ? 404 : 200;
			byte[] bytes = Encoding.UTF8.GetBytes(reply == null ? "unknown action" : reply.ToJsonString());
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}

	static string Str(JsonObject request, string key)
	{
		return request[key] == null ? string.Empty : request[key].ToString();
	}

	static string Date(DateTime t)
	{
		return t.ToString("yyyy-MM-ddTHH:mm:ssZ");
	}

	static void AddGameMessage(string user, string gameid)
	{
		if (user != string.Empty && !messages.Any(m => m.user == user && m.gameid == gameid))
			messages.Add((nextkey++, user, gameid));
	}

	static JsonObject Answer(string action, JsonObject request)
	{
		switch (action)
		{
			case "login":
			{
				string user = Str(request, "user"), pw = Str(request, "pw");
				if (!passwords.ContainsKey(user))
					passwords[user] = pw;
				if (passwords[user] != pw)
					return new JsonObject { ["error"] = "wrong password" };
				return new JsonObject { ["pw"] = pw };
			}
			case "findgamerequest":
			{
				string user = Str(request, "player1");
				foreach (var kv in games)
				{
					JsonNode game = JsonNode.Parse(kv.Value.game);
					var players = game["players"].AsArray();
					JsonNode seat = players.FirstOrDefault(o => o["id"].ToString() == "Unknown");
					bool mine = players.Any(o => o["userid"] != null && o["userid"].ToString() == user);
					if (seat != null && !mine)
					{
						// the caller takes the open seat as the game's players entries hold a user
						seat["id"] = user;
						seat["userid"] = user;
						seat["name"] = Str(request, "player1name");
						games[kv.Key] = (game.ToJsonString(), DateTime.UtcNow);
						AddGameMessage(user, kv.Key);
						return new JsonObject { ["gameid"] = kv.Key, ["game"] = games[kv.Key].game };
					}
				}
				return new JsonObject();
			}
			case "updategame":
			{
				string gameid = Str(request, "gameid"), game = Str(request, "game");
				games[gameid] = (game, DateTime.UtcNow);
				foreach (var o in JsonNode.Parse(game)["players"].AsArray())
					if (o["userid"] != null)
						AddGameMessage(o["userid"].ToString(), gameid);
				AddGameMessage(Str(request, "to"), gameid);
				return new JsonObject();
			}
			case "getmessages":
			{
				string user = Str(request, "uid");
				var list = new JsonArray();
				foreach (var m in messages.Where(m => m.user == user))
				{
					// a finished game marks the player it reaches ("oc"): once all are marked, its row can be removed
					JsonNode game = games.ContainsKey(m.gameid) ? JsonNode.Parse(games[m.gameid].game) : null;
					if (game != null && game["lt"] != null && game["lt"].GetValue<int>() != 3)
					{
						foreach (var o in game["players"].AsArray().Where(o => o["userid"] != null && o["userid"].ToString() == user))
							o["oc"] = true;
						games[m.gameid] = (game.ToJsonString(), games[m.gameid].time);
					}
					list.Add(new JsonObject { ["type"] = "GameID", ["value"] = new JsonObject { ["gameid"] = m.gameid }.ToJsonString(), ["k"] = m.key });
				}
				return new JsonObject { ["messages"] = list };
			}
			case "erasemessages":
			{
				var keys = request["values"].AsArray().Select(k => k.GetValue<int>()).ToList();
				messages.RemoveAll(m => keys.Contains(m.key));
				return new JsonObject();
			}
			case "getgames":
			{
				var list = new JsonArray();
				foreach (var k in request["keys"].AsArray())
				{
					string gameid = k.ToString();
					list.Add(games.ContainsKey(gameid) ? new JsonObject { ["value"] = games[gameid].game, ["lastupdatetime"] = Date(games[gameid].time) } : null);
				}
				return new JsonObject { ["games"] = list, ["datetime"] = Date(DateTime.UtcNow) };
			}
			case "deletegame":
			{
				foreach (var k in request["keys"].AsArray())
				{
					games.Remove(k.ToString());
					messages.RemoveAll(m => m.gameid == k.ToString());
				}
				return new JsonObject();
			}
			case "getmaps":
				// nothing in the game uploads a map, so the list of shared maps is always empty
				return new JsonObject { ["maps"] = new JsonObject() };
			case "verify":
				return new JsonObject { ["error"] = "receipt refused" };
		}
		return null;
	}
}
