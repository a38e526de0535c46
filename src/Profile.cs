/*
 * Keeps the local player's profile as a JSON-style dictionary, mirrored to PlayerPrefs and to a
 * file under persistentDataPath, together with a cache of friends. Load reads the profile from the
 * file or from PlayerPrefs and falls back to a default profile, then reads the friend cache. Save
 * writes both stores. Facebook events merge installed Facebook friends into that cache. Requests
 * through Main.Instance.SendJsonRequest resolve the user id, fetch messages, and flush queued
 * outgoing messages, message deletions and game deletions. Each queue is cleared only after its
 * request succeeds, so items from a failed request stay queued for the next call.
 */
using UnityEngine;
using System.Text;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using Prime31;
using System.Security.Cryptography.X509Certificates;

using Facebook;

using Facebook.MiniJSON;

public class Profile
{
	/// <summary>
	/// Backing store for the properties below. Keys such as user, email, fbid, gcid, userid and
	/// localgames live here, and Save serializes exactly this dictionary.
	/// </summary>
	protected Dictionary<string, object> profile = new Dictionary<string, object>();
	protected List<Dictionary<string,object>> messagestosend = new List<Dictionary<string,object>>();
	protected int messagessent = 0;
	protected List<Dictionary<string, object>> messagesreceived = new List<Dictionary<string, object>>();
	protected List<object> messagestodelete = new List<object>();
	/// <summary>
	/// Friend cache whose values are dictionaries with fbid, name and installed. OnFacebookLoaded
	/// keys entries by Facebook id; GetIdFromFbIdResponse keys them by the server's user value.
	/// </summary>
	protected Dictionary<string, object> friends = new Dictionary<string, object>();
	protected List<object> fbfriends = new List<object>();
	/// <summary>
	/// Set by RequestUserId when neither a Facebook id nor a GamecenterId is known yet.
	/// </summary>
	protected System.Action<string> actionongcauth;
	protected bool isauthenticated = false;
	public Dictionary<string, object> Dictionary { get { return profile; } set { profile = value; } }
	public Dictionary<string, object> Friends { get { return friends; } set { friends = value; } }

	/// <summary>
	/// Send stops this timer and, for a non-immediate send, restarts it with a one-second delay.
	/// </summary>
	protected TimeTrigger sendprofiletrigger = new TimeTrigger();

	public List<object> FbFriends
	{
		get { return fbfriends; }
		set
		{
			fbfriends = value;
			// The setter stores the caller's list, not a copy, and sorts that list in place by
			// "name". Every entry must be a dictionary with a string name, or the comparison
			// throws.
			fbfriends.Sort((a, b) =>
			{
				Dictionary<string, object> dicta = a as Dictionary<string, object>;
				Dictionary<string, object> dictb = b as Dictionary<string, object>;
				string namea = dicta["name"] as string;
				string nameb = dictb["name"] as string;
				return namea.CompareTo(nameb);
			});
		}
	}
	public List<Dictionary<string, object>> Messages { get { return messagesreceived; } }
	public string UserID
	{
		// A missing or null key gives a default: an empty string here and in Email, Fbid and
		// GamecenterId, and "localuser" for Username.
		get { if (profile.ContainsKey("userid") && profile["userid"] != null) { return profile["userid"].ToString(); } return string.Empty; }
		set { profile["userid"] = value; }
	}
	public string Username
	{
		get { if (profile.ContainsKey("user") && profile["user"] != null) { return profile["user"].ToString(); } return "localuser"; }
		set { profile["user"] = value; }
	}
	public string Email
	{
		get { if (profile.ContainsKey("email") && profile["email"] != null) { return profile["email"].ToString(); } return string.Empty; }
		set { profile["email"] = value; }
	}
	public string Fbid
	{
		get { if (profile.ContainsKey("fbid") && profile["fbid"] != null) { return profile["fbid"].ToString(); } return string.Empty; }
		set { profile["fbid"] = value; }
	}
	public string GamecenterId
	{
		get { if (profile.ContainsKey("gcid") && profile["gcid"] != null) { return profile["gcid"].ToString(); } return string.Empty; }
		set { string gcplayerid = value; profile["gcid"] = gcplayerid; }
	}
	/// <summary>
	/// Creates and stores an empty dictionary on first access, so writes to the returned dictionary
	/// persist in the profile. If the stored value is not a dictionary, the as-cast returns null.
	/// </summary>
	public Dictionary<string, object> LocalGames
	{
		get
		{
			Dictionary<string, object> games;
			if (!profile.ContainsKey("localgames"))
			{
				games = new Dictionary<string, object>();
				profile["localgames"] = games;
			}
			else
			{
				games = profile["localgames"] as Dictionary<string, object>;
			}
			return games;
		}
	}
	public bool IsGamecenterAuthenticated { get { return isauthenticated; } }

	public Profile()
	{
		// Handlers are registered in the constructor, so a Profile reacts to Facebook-loaded and
		// foreground events from the moment it exists.
		EventManager.Instance.OnFacebookLoaded += new SimpleDelegate(OnFacebookLoaded);
		EventManager.Instance.OnEnterForeGround += new SimpleDelegate(OnEnterForeground);
	}
	protected string FileName
	{
		get { return Application.persistentDataPath + "/profile"; }
	}
	protected string FriendCacheFileName
	{
		get { return Application.persistentDataPath + "/friendcache"; }
	}
	#region events
	protected void OnEnterForeground()
	{
		// Refreshes the stored page-like flag only while logged in. The callback saves and flushes
		// PlayerPrefs at once.
		if (FB.IsLoggedIn)
		{
			FacebookManager.Instance.CheckFacebookLike("FACEBOOK_PAGE_ID", (like) =>
			{
				Dictionary["fblike"] = like;
				Save(true);
			});
		}
	}
	protected void OnFacebookLoaded()
	{
		ConsoleLog.Log("OnFacebookLoaded");

		FacebookManager.Instance.CheckFacebookLike("FACEBOOK_PAGE_ID", (like) =>
		{
			Dictionary["fblike"] = like;
			Save(true);
		});

		string installedfriends = string.Empty;
		foreach (var entry in fbfriends)
		{
			var fbfriend = entry as Dictionary<string, object>;
			// Only entries that carry an "installed" key count, whatever its value. An existing
			// cache entry with the same Facebook id is updated in place; otherwise the Facebook
			// dictionary itself is added, so the cache and fbfriends share that object.
			bool installed = fbfriend.ContainsKey("installed");
			if (installed)
			{
				string fname = fbfriend["name"].ToString();
				string fid = fbfriend["id"].ToString();
				installedfriends += fname + " = " + fid + "\n";
				object cached;
				if (friends.TryGetValue(fid, out cached))
				{
					var cachedfriend = cached as Dictionary<string, object>;
					cachedfriend["fbid"] = fid;
					cachedfriend["name"] = fname;
					cachedfriend["installed"] = installed;
				}
				else
				{
					fbfriend["fbid"] = fid;
					friends.Add(fid, fbfriend);
				}
			}
		}
		// Written to PlayerPrefs without PlayerPrefs.Save. An empty cache is never written, so an
		// older cached value stays.
		if (friends.Count > 0)
		{
			PlayerPrefs.SetString("friendcache", MiniJsonExtensions.toJson(friends));
		}
	}
	#endregion
	/// <summary>
	/// Maps server entries to Facebook friends. Each entry with a non-null user is matched against
	/// fbfriends by id and stored in friends under that user value, with fbid, name, email and
	/// installed copied in. The cache is stored whether or not the request succeeded, and Load then
	/// reloads the profile and reads the cache back from PlayerPrefs.
	/// </summary>
	protected void GetIdFromFbIdResponse(Webrequest.RequestStatus s, string response, object jsonobject)
	{
		if (s == Webrequest.RequestStatus.RequestSucceeded)
		{
			Dictionary<string, object> dico = jsonobject as Dictionary<string, object>;
			if (dico.ContainsKey("values"))
			{
				List<object> list = dico["values"] as List<object>;
				foreach (var item in list)
				{
					Dictionary<string, object> infos = item as Dictionary<string, object>;
					if (infos["user"] != null)
					{
						string fid = infos["fbid"].ToString();
						string email = infos["user"].ToString();
						foreach (var f in fbfriends)
						{
							Dictionary<string, object> fbinfos = f as Dictionary<string, object>;
							string fbid = fbinfos["id"].ToString();
							if (fbid == fid)
							{
								if (!friends.ContainsKey(email))
								{
									friends[email] = new Dictionary<string, object>();
								}
								var friend = friends[email] as Dictionary<string, object>;
								friend["fbid"] = fid;
								friend["name"] = fbinfos["name"].ToString();
								friend["email"] = email;
								friend["installed"] = fbinfos.ContainsKey("installed");
								break;
							}
						}
					}
				}
			}
		}
		if (friends.Count > 0)
		{
			PlayerPrefs.SetString("friendcache", MiniJsonExtensions.toJson(friends));
		}
		Load();
	}

    /// <summary>
    /// On success, messagesreceived is replaced only when the response has "messages", and
    /// non-dictionary entries are dropped; then ProfileLoaded and ProfileChanged are raised. On
    /// failure a delayed Send is scheduled. The loading screen closes in both cases.
    /// </summary>
    protected void ProfileGetResponse(Webrequest.RequestStatus s, string response, object jsonobject)
    {
        if (s == Webrequest.RequestStatus.RequestSucceeded)
		{
			Dictionary<string, object> dico = jsonobject as Dictionary<string, object>;
			if (dico.ContainsKey("messages"))
			{
				messagesreceived.Clear();
				List<object> list = dico["messages"] as List<object>;
				foreach (var item in list)
				{
					Dictionary<string, object> msg = item as Dictionary<string, object>;
					if (msg != null)
					{
						messagesreceived.Add(msg);
					}
				}
				EventManager.Instance.ReceiveMessages();
			}
			else
			{
				ConsoleLog.Log("No messages found");
			}
			EventManager.Instance.ProfileLoaded();
			EventManager.Instance.ProfileChanged();
		}
		else
		{
			Send(false);
		}
		Main.Instance.Loadingscreen.Close();
    }

	/// <summary>
	/// Always cancels a pending delayed send first, so Send(true) also drops a scheduled one, and
	/// repeated Send(false) calls restart the one-second delay.
	/// </summary>
	public void Send(bool immediate = false)
	{
		sendprofiletrigger.Stop();
		if (immediate)
		{
			ProfileSend();
		}
		else
		{
			sendprofiletrigger.Start(1f);
		}
	}
	protected void ProfileSend()
	{
	}

	/// <summary>
	/// On failure, shows a retry box whose Ok button schedules a delayed Send. The profile is saved
	/// and flushed locally in every case.
	/// </summary>
	protected void ProfilePutResponse(Webrequest.RequestStatus s, string response, object jsonobject)
	{
		if (s == Webrequest.RequestStatus.Failed)
		{
			ConsoleLog.Log("Profile Put Failed");
			Main.Instance.MessageBox.Show("stdmessagebox",600,300);
			Main.Instance.MessageBox.SetText("txt", "Error: No response from server, retry?");
			Main.Instance.MessageBox.SetActionOnButton("btnok", "Ok", () => { Send(false); Main.Instance.MessageBox.Close(); });
			Main.Instance.MessageBox.SetActionOnButton("btncancel", "Cancel", () => { Main.Instance.MessageBox.Close(); });
		}
		Save(true);
	}
	/// <summary>
	/// Keeps only user, email and fbid from the current dictionary and clears everything else.
	/// Because the getters supply defaults, an empty profile ends up with user "localuser" and an
	/// empty email and fbid.
	/// </summary>
	public void CreateDefaultProfile()
	{
		if (profile == 	null)
		{
			profile = new Dictionary<string, object>();
		}
		ConsoleLog.Log("CreateDefaultProfile");
		string user = Username;
		string email = Email;
		string fbid = Fbid;
		profile.Clear();
		profile["user"] = user;
		profile["email"] = email;
		profile["fbid"] = fbid;
	}
	public void Load()
	{
		try
		{
			string jsonString = string.Empty;
			// The file takes priority; the PlayerPrefs "profile" string is used only when the file
			// does not exist.
			if (File.Exists(FileName))
			{
				ConsoleLog.Log("Profile Load from disk");
				StreamReader reader = new StreamReader(FileName);
				jsonString = reader.ReadToEnd();
				reader.Close();
			}
			else
			{
				jsonString = PlayerPrefs.GetString("profile");
			}
			ConsoleLog.Log("Profile Load: " + jsonString);

			// If PlayerPrefs is empty as well, opening the missing file throws, and the outer
			// catch builds a default profile.
			if (string.IsNullOrEmpty(jsonString))
			{
				StreamReader reader = new StreamReader(FileName);
				jsonString = reader.ReadToEnd();
				reader.Close();
			}
			ConsoleLog.Log("Profile Load");
            // If parsing throws, profile keeps its previous dictionary; only a null result reaches
            // the throw below and the default-profile fallback.
            try
            {
                profile = MiniJsonExtensions.dictionaryFromJson(jsonString);
            }
            catch(Exception ex)
            {
                ConsoleLog.Log("Error loading profile " + ex.Message);
            }
			if (profile == null)
			{
				throw new Exception("Error loading profile");
			}
		}
		catch (Exception e)
		{
			ConsoleLog.Log(e.Message);
			CreateDefaultProfile();
		}
		// PlayerPrefs wins here. The file is read only when that string is empty, and only its
		// first line is used. Any exception is swallowed, so a missing cache file leaves friends
		// as it was.
		try
		{
			string jsonstr = PlayerPrefs.GetString("friendcache");
			if (string.IsNullOrEmpty(jsonstr))
			{
				StreamReader reader = new StreamReader(FriendCacheFileName);
				jsonstr = reader.ReadLine();
				reader.Close();
			}
			ConsoleLog.Log("FriendCache : " + jsonstr);
			friends = MiniJsonExtensions.dictionaryFromJson(jsonstr);
		}
		catch (Exception)
		{ 
		}
	}
	
	public void Get()
	{
	}
	/// <summary>
	/// Writes the same JSON to PlayerPrefs and to the profile file; only immediate = true flushes
	/// PlayerPrefs to storage. Only a PlayerPrefsException leads to the disk-only retry, and other
	/// exceptions reach the caller.
	/// </summary>
	public void Save(bool immediate = true)
	{
		string json = MiniJsonExtensions.toJson(profile);
		try
		{
			ConsoleLog.Log("Profile Save 2");
			PlayerPrefs.SetString("profile", json);
			StreamWriter sw = File.CreateText(FileName);
			sw.Write(json);
			sw.Close();
			if (immediate)
			{
				PlayerPrefs.Save();
			}
		}
		catch (PlayerPrefsException e)
		{
			ConsoleLog.Log("Error saving your profile to PlayerPrefs (" + e.Message + "), trying on disk");
			try
			{
				StreamWriter sw = File.CreateText(FileName);
				sw.Write(json);
				sw.Close();
			}
			catch (Exception diskerror)
			{
				ConsoleLog.Log("Error trying to save your profile : " + diskerror.Message);
			}
		}
	}
	/// <summary>
	/// Needs a Facebook id or a GamecenterId; with neither, it only stores the callback in
	/// actionongcauth. On success the server's userid and profile fields overwrite the local ones
	/// and are saved before the callback runs, and every one of those fields must be present or the
	/// lookup throws. On failure only an error box appears and the callback is not called.
	/// </summary>
	public void RequestUserId(System.Action<string> ongetuserid)
	{
		if (Fbid != string.Empty || GamecenterId != string.Empty)
		{
			var dico = new Dictionary<string, object>();
			dico["email"] = Main.Instance.Profile.Email;
			dico["user"] = Main.Instance.Profile.Username;
			dico["fbid"] = Main.Instance.Profile.Fbid;
			dico["gcid"] = Main.Instance.Profile.GamecenterId;

			Main.Instance.SendJsonRequest("getuserid", dico, (s, response, d) =>
			{

				if (s == Webrequest.RequestStatus.RequestSucceeded)
				{
					Dictionary<string, object> jsonresult = d as Dictionary<string, object>;
					UserID = jsonresult["userid"].ToString();
					var jsonprofile = jsonresult["value"] as Dictionary<string, object>;
					Email = jsonprofile["email"].ToString();
					Username = jsonprofile["user"].ToString();
					Fbid = jsonprofile["fbid"].ToString();
					GamecenterId = jsonprofile["gcid"].ToString();

					Save(true);
					if (ongetuserid != null)
					{
						ongetuserid(UserID);
						ongetuserid = null;
					}
				}
				else
				{
					ConsoleLog.Log("ERROR: getuserid Failed!");
					Main.Instance.MessageBox.Show("simplemessage", 600, 300);
					Main.Instance.MessageBox.SetText("txt", "Error connecting to server, Try again later");
					Main.Instance.MessageBox.SetActionOnButton("btnok", "Ok", () => { Main.Instance.MessageBox.Close(); });
				}
			});
		}
		else
		{
			actionongcauth = ongetuserid;
		}
	}
    protected void OnGameCenterAuthenticated(object sender, System.EventArgs e)
    {
    }
	/// <summary>
	/// Messages
	/// </summary>
	public void AddMessage(string remotefriend, string msgtype, Dictionary<string, object> msg)
	{
		// Queues a message from this profile's email to remotefriend. Nothing goes out until
		// SendMessages.
		ConsoleLog.Log("AddMessage " + remotefriend + " type:" + msgtype);
		Dictionary<string, object> message = new Dictionary<string, object>();
		message["type"] = msgtype;
		message["from"] = Email;
		message["to"] = remotefriend;
		message["value"] = msg;
		messagestosend.Add(message);
	}
	/// <summary>
	/// Sends the whole queue in one request, and always goes on to flush pending game deletions,
	/// even when no messages are queued.
	/// </summary>
	public void SendMessages()
	{
		if (messagestosend.Count > 0)
		{
			var dico = new Dictionary<string, object>();
			dico["values"] = messagestosend;
			ConsoleLog.Log("sendmessage " + MiniJsonExtensions.toJson(dico));
			// Records how many messages this request carries, so the success handler removes only
			// those. With 3 queued, messagessent is 3; if 2 more are added before the reply,
			// success removes the first 3 and keeps the 2 new ones.
			messagessent = messagestosend.Count;
			Main.Instance.SendJsonRequest("sendmessage", dico, SendMessageResponse);
		}
		SendGameToDelete();
	}

	public void GetMessages()
	{
		// With no Facebook id, no GamecenterId and no real user id, the server is skipped, but
		// listeners are still told that messages arrived, so they use the current list.
		if (Fbid == string.Empty && GamecenterId == string.Empty )
		{
			if(UserID == string.Empty || UserID == "localuser")
			{
				EventManager.Instance.ReceiveMessages();
				return;
			}
		}
		var dico = new Dictionary<string, object>();
		dico["user"] = Email == "localuser" ? String.Empty : Email; // do not send to remote users if it is default local name
		dico["fbid"] = Fbid;
		dico["gcid"] = GamecenterId;
		dico["uid"] = UserID;
		// "h" is the lowercased hex md5 of email, GamecenterId and Fbid joined by underscores,
		// followed by a fixed suffix.
		dico.Add("h", Webrequest.md5(Email + "_" + GamecenterId + "_" + Fbid + "_MESSAGES_HASH_SALT").ToLower());
		Main.Instance.SendJsonRequest("getmessages", dico, (s, response, d) =>
			{
				// On success the list is cleared even when the reply has no "messages" key. On
				// failure it is left untouched, and ReceiveMessages is raised either way.
				if (s == Webrequest.RequestStatus.RequestSucceeded)
				{
					messagesreceived.Clear();
					Dictionary<string, object> result = d as Dictionary<string, object>;
					if (result.ContainsKey("messages"))
					{
						List<object> list = result["messages"] as List<object>;
						foreach (var item in list)
						{
							Dictionary<string, object> msg = item as Dictionary<string, object>;
							if (msg != null)
							{
								messagesreceived.Add(msg);
							}
						}

					}
				}
				EventManager.Instance.ReceiveMessages();
			});
	}

	protected void SendMessageResponse(Webrequest.RequestStatus s, string response, object jsonobject)
	{
		if (s == Webrequest.RequestStatus.RequestSucceeded)
		{
			messagestosend.RemoveRange(0, messagessent);
		}
	}

	public void AddMessageToDelete(object msgkey)
	{
		messagestodelete.Add(msgkey);
	}
	public void DeletePendingMessages()
	{
		if (messagestodelete.Count > 0)
		{
			var dico = new Dictionary<string, object>();
			dico["values"] = messagestodelete;
			// The hash covers only the first key in the queue, and the queue is cleared only when
			// the request succeeds.
			dico.Add("h", Webrequest.md5(messagestodelete[0] + "_ERASE_HASH_SALT").ToLower());
			Main.Instance.SendJsonRequest("erasemessages", dico, DeleteMessageResponse);
		}
	}
	protected void DeleteMessageResponse(Webrequest.RequestStatus s, string response, object jsonobject)
	{
		if (s == Webrequest.RequestStatus.RequestSucceeded)
		{
			messagestodelete.Clear();
		}
	}
	/// <summary>
	/// Resolution order: an id accepted by IsFbId is looked up in FbFriends, then any id is tried
	/// in the friend cache, and otherwise the id itself is returned. fbid becomes pid for a
	/// Facebook id, or the cached "fbid" (empty by default) on a cache hit. Found names pass
	/// through Clamp(20).
	/// </summary>
	public string GetFriendNameFromId(string pid, out string fbid)
	{
		fbid = string.Empty;
		if (pid.IsFbId())
		{
			fbid = pid;
			foreach (var f in Main.Instance.Profile.FbFriends)
			{
				Dictionary<string, object> fd = f as Dictionary<string, object>;
				string id = fd["id"].ToString();
				if (id == pid)
				{
					return fd["name"].ToString().Clamp(20);
				}
			}
		}
		if (Main.Instance.Profile.Friends.ContainsKey(pid))
		{
			Dictionary<string, object> fd = Main.Instance.Profile.Friends[pid] as Dictionary<string, object>;
			fbid = fd.GetFieldValue<string>("fbid", string.Empty);
			return fd["name"].ToString().Clamp(20);
		}
		return pid;
	}

	protected List<string> gametodelete = new List<string>();

	public void AddGameToDelete(string gameid)
	{
		gametodelete.Add(gameid);
	}

	/// <summary>
	/// Returns without calling a when nothing is queued. Otherwise a runs only after a successful
	/// delete, which also clears the queue. The hash uses only the first game id.
	/// </summary>
	public void SendGameToDelete(System.Action a = null)
	{
		if (gametodelete.Count == 0)
		{
			return;
		}
		var dico = new Dictionary<string, object>();
		dico["keys"] = gametodelete;
		dico.Add("h", Webrequest.md5(gametodelete[0] + "_DELETEGAME_HASH_SALT").ToLower());
		Main.Instance.SendJsonRequest("deletegame", dico, (s, response, d) =>
			{
				if (s == Webrequest.RequestStatus.RequestSucceeded)
				{
					gametodelete.Clear();
					if (a != null)
					{
						a();
					}
				}
			});
	}
}
