/*
 * Builds a menu page that lists the player's multiplayer games in a scrollable column, with action
 * buttons stacked on the left. Opening or refreshing the page clears the list, re-adds locally
 * saved pass-and-play and skirmish games, then asks the profile for messages. When the messages
 * arrive, game ids found in them are collected in gamelist and fetched in one "getgames" request,
 * and each result becomes a GameItem row. SortGames then updates every row's status and moves
 * games where the user is the current player to the top. The refreshing flag and a five-second
 * timer stop a second refresh from starting while one is under way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MultiplayerPage : MenuPage
{
	protected bool dragging;
	/// <summary>
	/// Set while Game.Instance.Load runs, so a second tap on a row is ignored. The load callback or
	/// a load failure clears it.
	/// </summary>
	protected bool loadinggame;
	protected StdButton creategame;
	protected StdButton btnback;
	protected StdButton btnleaderboard;
	protected StdButton btnRefresh;
	protected StdButton btnLogin;
	protected FButton btnFacebook;
	protected FButton btnGamecenter;
	/// <summary>
	/// Horizontal gap, equal to one third of the screen width left over after the button column and
	/// the list. This gives equal margins left of the buttons, between the buttons and the list,
	/// and right of the list.
	/// </summary>
	protected float space;

	protected FScrollableContainer scrolllistgames = new FScrollableContainer();
	protected Vector2 dragstart = new Vector2();
	protected Vector2 dragmouse = new Vector2();
	protected Rect constraintRect = new Rect();

	/// <summary>
	/// Keys are game ids. Values are GameInfo once fetched, or null for ids only just read from
	/// messages. Its count enforces the 15-game limit in BtnCreateGame.
	/// </summary>
	protected Dictionary<string,object> gamelist = new Dictionary<string, object>();
	protected Dictionary<string,object> fbpicturesdic = new Dictionary<string, object>();
	/// <summary>
	/// Server clock from the last getgames response. RefreshGame measures each game's age against
	/// it, so before the first response it holds the local time.
	/// </summary>
	protected DateTime serverTime = DateTime.Now;
    /// <summary>
    /// Stops RefreshGameList from running again while a refresh is under way. It is set by a
    /// refresh and cleared by a 5 s timer, by removing a game, by the authentication callbacks, or
    /// when returning from the game page.
    /// </summary>
    protected bool refreshing;
	
	public MultiplayerPage():base()
	{
		creategame = new StdButton(Language.Get("Create Game"));
		creategame.SignalRelease += (b=>BtnCreateGame());
		// The list is 620 design units wide, scaled by the sprite scale.
		var listwidth = (620f*Main.Instance.SpriteScale);
		var listheight = Futile.screen.height;

		// Example at sprite scale 1 with a 1280-wide screen and a 200-wide button: (1280 - 200 -
		// 620) / 3 ≈ 153.3.
		space = (Futile.screen.width - creategame.GetWidth() - listwidth)/3;


		// The list starts to the right of the button column, after two gaps.
		scrolllistgames.x = creategame.GetWidth()+space*2;
		scrolllistgames.y = listheight;
		// The touch region spans the list's horizontal extent over the full screen height, so only
		// drags inside that column reach the list.
		scrolllistgames.TouchRegion = new Bounds2D(scrolllistgames.x,0, scrolllistgames.x + listwidth, listheight);
		AddChild(scrolllistgames);

		btnback = new StdButton(Language.Get("Back"));
		btnback.SignalRelease += (b=>OnBtnBack());

		btnleaderboard = new StdButton(Language.Get("Leaderboards"));
		btnleaderboard.SignalRelease += (b=>
		{
		});

		btnRefresh = new StdButton(Language.Get("Refresh"));
		btnRefresh.SignalRelease += (b=>OnBtnRefresh());

		// The Facebook button is created only when Facebook is enabled. RefreshBtnPositions adds
		// or removes it depending on login state.
		if (Data.facebook)
		{
			btnFacebook = new FButton("btnFbNormal.png","btnFbClicked.png","Click");
			btnFacebook.SignalRelease += delegate(FButton b) {
				FacebookManager.Instance.Init();
			};
		}


		AddChild(creategame);
		AddChild(btnback);
		AddChild(btnRefresh);
		
		// RefreshGameList rebuilds this focus order later, and there the login button comes before
		// Back.
		focuslist.Add(creategame);
		focuslist.Add(btnRefresh);
		focuslist.Add(btnback);
		
		if (Data.loginpopup)
		{
			btnLogin = new StdButton(Language.Get("Login"));
			btnLogin.SignalRelease += delegate(FButton b) {
				Login(RefreshGameList);
			};
			AddChild(btnLogin);
			focuslist.Add(btnLogin);
		}

		// Runs last because it needs space and every button to exist already.
		RefreshBtnPositions();

		// These subscriptions stay for the life of the page, unlike OnBack, which is added and
		// removed as the page enters and leaves the stage.
		EventManager.Instance.OnReceiveMessages += OnReceiveMessages;
		EventManager.Instance.OnProfileLoaded += OnProfileLoaded;
	}

	/// <summary>
	/// Stacks the left-hand buttons from the top in equal slots of height screen height / total. It
	/// also adds or removes the Facebook, Game Center and leaderboard buttons according to the
	/// current login state. Example: with total 6 on a 720-high screen each slot is 120, so Back
	/// sits at 600, Create Game at 480, Refresh at 360, and later buttons at 240 and below.
	/// </summary>
	void RefreshBtnPositions ()
	{
		// Six slots by default. One is dropped when Facebook is logged in, so the remaining
		// buttons spread over fewer, taller slots.
		var total = 6;

		if (Data.facebook)
		{
			if (FB.IsLoggedIn)
			{
				RemoveChild(btnFacebook);
				total--;
			}
			else
			{
				AddChild(btnFacebook);
			}
		}

		// When a Game Center button exists, it trades places on the page with the leaderboard
		// button depending on authentication.
		if (btnGamecenter != null && Main.Instance.Profile.IsGamecenterAuthenticated)
		{
			RemoveChild (btnGamecenter);
			AddChild (btnleaderboard);
		}
		else if (btnGamecenter != null)
		{
			AddChild (btnGamecenter);
			RemoveChild (btnleaderboard);
		}

		// invnumber counts down from the top slot. Each post-decrement gives the next button the
		// slot below.
		var invnumber = total-1;
		btnback.SetPosition(btnback.GetWidth()/2f+space,Futile.screen.height/total*(invnumber--));
		creategame.SetPosition(btnback.GetWidth()/2f+space,Futile.screen.height/total*(invnumber--));
		btnRefresh.SetPosition(btnRefresh.GetWidth()/2f+space,Futile.screen.height/total*(invnumber--));
		if (Data.facebook && !FB.IsLoggedIn)
		{
			btnFacebook.SetPosition(btnback.GetWidth()/2f+space,Futile.screen.height/total*(invnumber--));
		}
		if (btnGamecenter != null && !Main.Instance.Profile.IsGamecenterAuthenticated && !GameCenterManager.Instance.IsAuthenticated) 
		{
			btnGamecenter.SetPosition (btnback.GetWidth()/2f+space,Futile.screen.height/total*(invnumber--));
		}
		// The leaderboard button gets a slot whenever either the profile or the Game Center
		// manager reports authentication.
		if (Main.Instance.Profile.IsGamecenterAuthenticated || GameCenterManager.Instance.IsAuthenticated)
		{
			btnleaderboard.SetPosition(btnleaderboard.GetWidth()/2f+space,Futile.screen.height/total*(invnumber--));
		}

		if (Data.loginpopup)
		{
			btnLogin.SetPosition(btnLogin.GetWidth()/2f+space,Futile.screen.height/total*(invnumber--));
		}
	}
	
	void OnProfileLoaded() 
	{ 
	}
	
	void BtnCreateGame()
	{
		ConsoleLog.Log("BtnCreateGame");
		// The count covers local games, fetched online games and ids not yet fetched, since all of
		// them are kept in gamelist.
		if (gamelist.Count >= 15)
		{
			Main.Instance.MessageBox.Show("simplemessage",600,300);
			Main.Instance.MessageBox.SetText("txt","You cannot create more than 15 games");
			Main.Instance.MessageBox.SetActionOnButton("btnok", "Ok", () => Main.Instance.MessageBox.Close());
			return;
		}
		Main.Instance.GoToPage(Main.Instance.Gametypeselectpage,PageTransitionType.Immediate);
		// Set after navigating. The game-type page calls it with the chosen friend and game type,
		// which continues into map selection.
		Main.Instance.Gametypeselectpage.OnFriendSelected = OnFriendSelected;
	}
	
	void OnBtnBack()
	{
		Main.Instance.GoToPage(Main.Instance.Mainmenupage,PageTransitionType.Immediate);
	}
	
	void OnBtnRefresh()
	{
		RefreshGameList();
	}
	
	/// <summary>
	/// Chains on to map selection. Back returns to the game-type page, and picking a map creates
	/// the game with the friend and type captured here.
	/// </summary>
	void OnFriendSelected (string friendid, GameType gt)
	{
		Main.Instance.Mapselectpage.OnBack = ()=>Main.Instance.GoToPage(Main.Instance.Gametypeselectpage,PageTransitionType.Immediate);
		
		Main.Instance.Mapselectpage.OnMapSelected = (mapname) => 
		{
			Game.CreateGame(friendid,mapname,gt);
		};
		Main.Instance.GoToPage(Main.Instance.Mapselectpage,PageTransitionType.Immediate);
	}
	
	/// <summary>
	/// Runs when the profile's message fetch, started by RefreshGameList, completes. "Message"
	/// entries are shown in the message box. Every other entry's value is parsed as JSON, and each
	/// "GameID" entry adds its game id to gamelist once.
	/// </summary>
	void OnReceiveMessages()
	{
		ConsoleLog.Log("===OnReceiveMessages===");
		if (Main.Instance.Profile.Messages.Count > 0)
		{
			foreach(Dictionary<string,object> message in Main.Instance.Profile.Messages)
			{
				var type = message["type"].ToString();
				if (type == "Message")
				{
					Main.Instance.MessageBox.Show("simplemessage",600,300);
					Main.Instance.MessageBox.SetText("txt",message["value"].ToString());
					Main.Instance.MessageBox.SetActionOnButton("btnok", "Ok", () => Main.Instance.MessageBox.Close());
				}
				else
				{
					var dico = message["value"].ToString().dictionaryFromJson();
					if (type == "GameID")
					{
						var gameid = dico["gameid"].ToString();
						if (!gamelist.ContainsKey(gameid))
							gamelist.Add(gameid,null);
					}
				}
			}
		}
		// The key list holds every id in gamelist, including the local games that
		// RefreshLocalGames has already added. It is copied into a List<object> to match
		// RequestGamesFromKeys.
		var gamekeys = new List<string>(gamelist.Keys);
		var keys = new List<object>(gamekeys.ToArray());
		// With no ids, no request is sent, so the loading screen shown by RefreshGameList is
		// closed here.
		if (keys.Count > 0)
			RequestGamesFromKeys(keys);
		else
			Main.Instance.Loadingscreen.Close();
	}
	
	/// <summary>
	/// Refreshes each row, then swaps every row whose current player is the user (matched by email
	/// or Facebook id) into position top, which then advances. Example: [A other, B me, C me] → i=1
	/// swaps with 0 → [B, A, C]; i=2 swaps with 1 → [B, C, A]. The user's rows keep their relative
	/// order, but the other rows may be reordered.
	/// </summary>
	protected void SortGames()
	{
		bool foundFbGame = false;
		int top = 0;
		for(int i=0; i<scrolllistgames.Items.Count; i++)
		{
			// CreateGameEntry is what fills the list, and it adds GameItem objects.
			var g = scrolllistgames.Items[i] as GameItem;
			var gi = g.gi;
			RefreshGame(g);
			var info = gi.GetCurrentPlayerInfos();
			var pid = info["id"].ToString();
			if (pid == Main.Instance.Profile.Email || pid == Main.Instance.Profile.Fbid) {
				scrolllistgames.Swap(i, top++);
			}
			// A current player id in Facebook form flags the list as holding Facebook games. If
			// the user is not logged in to Facebook, a prompt offers to connect.
			if (pid.IsFbId())
			{
				foundFbGame = true;
			}
		}

		if (foundFbGame && !FB.IsLoggedIn)
		{
			Main.Instance.MessageBox.Show("stdmessagebox",600,300);
			Main.Instance.MessageBox.SetText("txt","You have facebook games but you are not connected, Do you want to connect to Facebook?");
			Main.Instance.MessageBox.SetActionOnButton("btnok", "Ok", () => { Main.Instance.MessageBox.Close(); 
				FacebookManager.Instance.Init();
			});
			Main.Instance.MessageBox.SetActionOnButton("btncancel", "Cancel", () => { Main.Instance.MessageBox.Close(); 
			});
		}
	}
	
	/// <summary>
	/// Builds one row. The opponent is the last player whose id matches none of the user's email,
	/// Facebook id, user id or Game Center id. The row gets a background, picture, name and turn
	/// labels, a hidden action button and a hidden close button, then touch handlers, and is added
	/// to the list and to focuslist. The turn text and background state are filled in later by
	/// RefreshGame.
	/// </summary>
	protected GameItem CreateGameEntry(GameInfo gameinfos)
	{
		string friendid = string.Empty;
		string name = "Unknown";
		// When several players qualify, the last one in the list wins.
		foreach(var o in gameinfos.players)
		{
			var info = o as Dictionary<string, object>;
			if (!info.ContainsKey("id") || info["id"] == null)
				continue;
			var id = info["id"].ToString();
			if (id != Main.Instance.Profile.Email && id != Main.Instance.Profile.Fbid && id != Main.Instance.Profile.UserID && id != Main.Instance.Profile.GamecenterId)
			{
				friendid = id;
				if (info.ContainsKey("name"))
					name = info["name"].ToString().Clamp(20,"...");
				else
					name = Main.Instance.Profile.GetFriendNameFromId(id,out friendid);
			}
		}
		ConsoleLog.Log("CreateGameEntry "+friendid+" "+name);
		var gameitem = new GameItem();
		gameitem.width = 620*Main.Instance.SpriteScale;
		gameitem.height = 165*Main.Instance.SpriteScale;
		gameitem.playerid = friendid;
		gameitem.gi = gameinfos;
		// A 600×145 sliced background with 50-pixel borders, inset by 10 inside the 620×165 row.
		gameitem.bg = new FSliceSprite("slice4.png",600*Main.Instance.SpriteScale,145*Main.Instance.SpriteScale,50,50,50,50);
		gameitem.bg.x = 10;
		gameitem.bg.y = 10;
		gameitem.bg.anchorX = 0;
		gameitem.bg.anchorY = 0;
		
		gameitem.profilepic = SpriteManager.Instance.CreateSprite<FSprite>("profilepic.png");
		gameitem.profilepic.x = 50;
		gameitem.profilepic.y = gameitem.height/2;
		gameitem.profilepic.anchorY = 0.5f;
		
		// Local game types show no opponent name here. RefreshGame later writes the game type into
		// this label.
		gameitem.labelplayername = new FDFontLabel(Main.Instance.AlternateFont,
		                                           gameinfos.gametype == GameType.PassAndPlay || gameinfos.gametype == GameType.Skirmish ?
		                                           string.Empty :
		                                           name.Clamp(20, "..."),
		                                           24*Main.Instance.FontScale);
		                                                        
		gameitem.labelplayername.anchorX = 0;
		gameitem.labelplayername.anchorY = 0.5f;
		gameitem.labelplayername.x = gameitem.profilepic.x + gameitem.profilepic.width + 50;
		gameitem.labelplayername.y = 2*gameitem.height/3;
		gameitem.labelplayername.alignment = FLabelAlignment.Left;
		
		gameitem.labelturn = new FDFontLabel(Main.Instance.MainFont,string.Empty,32*Main.Instance.FontScale);
		gameitem.labelturn.anchorX = 1;
		gameitem.labelturn.anchorY = 0.5f;
		gameitem.labelturn.x = gameitem.width - 70;
		gameitem.labelturn.y = gameitem.height/3;
		gameitem.labelturn.alignment = FLabelAlignment.Right;
		gameitem.labelturn.color = Color.black;
		
		// Hidden at first. RefreshGame turns it into a Poke button when the opponent has been idle
		// long enough.
		gameitem.btn = new StdButton("Create Game");
		gameitem.btn.x = gameitem.width - gameitem.btn.sprite.width/2 - 50;
		gameitem.btn.y = gameitem.height/2;
		gameitem.btn.isVisible = false;
		
		gameitem.btnclose = new FButton("btnclose.png");
		gameitem.btnclose.x = gameitem.width - 20;
		gameitem.btnclose.y = gameitem.height - 20;
		gameitem.btnclose.anchorX = 1;
		gameitem.btnclose.anchorY = 1;
		gameitem.btnclose.scale = 0.8f;
		gameitem.btnclose.isVisible = false;
		// Enlarges the small close button's touch area by 20.
		gameitem.btnclose.expansionAmount = 20;
		
		gameitem.AddChild(gameitem.bg);
		gameitem.AddChild(gameitem.profilepic);
		gameitem.AddChild(gameitem.labelplayername);
		gameitem.AddChild(gameitem.labelturn);
		gameitem.AddChild(gameitem.btn);
		gameitem.AddChild(gameitem.btnclose);
		// Touch down switches to the pressed background. Touch cancel restores the status look
		// through RefreshGame, and touch up opens the game.
		gameitem.ontouchup = ()=>{
			OnGameClick(gameitem);
		};
		gameitem.ontouchdown = ()=> {
			gameitem.bg.ChangeElement("slice5.png");
		};
		gameitem.ontouchcancel = ()=> {
			RefreshGame(gameitem);
		};
		
		scrolllistgames.AddChild(gameitem);

		// Facebook opponents' pictures are cached in the atlas manager under the friend id. The
		// first row for a friend requests a 200×200 picture from the Facebook Graph API and loads
		// it as an atlas, so later rows reuse it.
		if (friendid != string.Empty && friendid.IsFbId())
		{
			if (Futile.atlasManager.DoesContainAtlas(friendid))
			{
				gameitem.profilepic.ChangeElement(friendid);
				gameitem.profilepic.width = 200*Main.Instance.UIScale;
				gameitem.profilepic.height = 200*Main.Instance.UIScale;
			}
			else 
			{
				Main.Instance.SendImageRequest("http://graph.facebook.com/"+friendid+"/picture?width=200&height=200",texture =>
				{
					Futile.atlasManager.LoadAtlasFromTexture(friendid,texture);
					gameitem.profilepic.ChangeElement(friendid);
					gameitem.profilepic.width = 200*Main.Instance.UIScale;
					gameitem.profilepic.height = 200*Main.Instance.UIScale;
				});
			}
		}		
		// RequestGamesFromKeys removes these bg entries from focuslist before clearing the list.
		focuslist.Add(gameitem.bg);
		return gameitem;
	}

	/// <summary>
	/// Shows the close button and hides the action button. ClearSignalPress comes first, so
	/// repeated calls from RefreshGame do not stack handlers. Local games are removed from gamelist
	/// and from the saved profile, and the list is rebuilt at once. Online games are queued for
	/// server deletion, and the list is rebuilt in the delete request's callback.
	/// </summary>
	protected void EnableRemoveBtn(GameItem gameitem)
	{
		var gi = gameitem.gi;
		gameitem.btn.isVisible = false;
		gameitem.btnclose.isVisible = true;
		gameitem.btnclose.ClearSignalPress();
		gameitem.btnclose.SignalPress += delegate(FButton button) 
		{
			ConsoleLog.Log("Remove Game "+gi.gameid);
			// Cleared so the rebuild that follows is not blocked by the five-second guard.
			refreshing = false;
			if (gi.gametype == GameType.PassAndPlay || gi.gametype == GameType.Skirmish) {
				gamelist.Remove (gi.gameid);
				Main.Instance.Profile.LocalGames.Remove (gi.gameid);
				Main.Instance.Profile.Save(true);
				RefreshGameList ();
			} else {
				gamelist.Remove(gi.gameid);
				Main.Instance.Profile.AddGameToDelete(gi.gameid);
				Main.Instance.Profile.SendGameToDelete(RefreshGameList);
			}
		};
	}
	
	/// <summary>
	/// Sets the name, status text, background and buttons from the row's GameInfo. For local games
	/// it shows the type and the current player's turn, where the player number is currentplayer +
	/// 1, so 0 gives PLAYER1. Online games show the opponent's name, then one of three states:
	/// timed out, finished, or in progress.
	/// </summary>
	protected void RefreshGame(GameItem gameitem)
	{
		var gi = gameitem.gi;
		var friendid = string.Empty;
		if (gi.gametype == GameType.PassAndPlay || gi.gametype == GameType.Skirmish)
		{
			gameitem.labelplayername.text = gi.gametype.ToString();
			gameitem.labelturn.text = Language.Get("Intel's turn").Replace("Intel","PLAYER"+(gi.currentplayer+1));
		    gameitem.bg.ChangeElement ("slice4.png");
			// losingteam equal to Team.NumTeams means no side has lost yet. Any other value means
			// the game has ended.
			if (gi.losingteam != Team.NumTeams)
				EnableRemoveBtn(gameitem);
			return;
		}

		var name = "Unknown";
		foreach(var o in gi.players)
		{
			var info = o as Dictionary<string, object>;
			string id = string.Empty;
			if (info.ContainsKey("id") && info["id"] != null)
				id = info["id"].ToString();
			// When both are present, "userid" overrides "id".
			if (info.ContainsKey("userid") && info["userid"] != null)
				id = info["userid"].ToString();
			if (id != string.Empty && id != Main.Instance.Profile.Email && id != Main.Instance.Profile.Fbid && id != Main.Instance.Profile.UserID && id != Main.Instance.Profile.GamecenterId)
			{
				name = Main.Instance.Profile.GetFriendNameFromId(id,out friendid);
				// When the friend lookup returns the id unchanged, the name stored with the player
				// is used instead.
				if(name == id && info.ContainsKey("name"))
					name = info["name"].ToString().Clamp(20,"...");
			}
		}
		gameitem.labelplayername.text = name;

		// Seconds since the last update, measured by server time. More than 12 days (1,036,800 s)
		// shows Timeout and allows removal.
		int elapsedtimestamp = (int)(serverTime - gi.lastupdatetime).TotalSeconds;
		if (elapsedtimestamp > (86400 * 12))
		{
			gameitem.bg.ChangeElement("slice2.png");
			gameitem.labelturn.text = Language.Get("Timeout");
			EnableRemoveBtn(gameitem);
		}
		else 
		{
			gameitem.btn.isVisible = false;
			var endgame = false;
		    // Finished game. endgame is ANDed in turn with each player's "oc" flag and set back to
		    // true by any player whose id contains "Unknown". The remove button therefore appears
		    // when every player has "oc", or when an "Unknown" player comes after the last player
		    // without it.
		    if (gi.losingteam != Team.NumTeams)
			{
				endgame = true;
				bool fromcurrentplayer = false;
				foreach (Dictionary<string,object> p in gi.players) 
				{
					var onecall = DictionaryExtensions.GetFieldValue<bool>(p,"oc",false);
					endgame &= onecall;
					var playerid = p["id"].ToString();
					if (playerid == Main.Instance.Profile.Email || playerid == Main.Instance.Profile.Fbid || playerid == Main.Instance.Profile.UserID || playerid == Main.Instance.Profile.GamecenterId)
					{
						if (onecall)
						{
							fromcurrentplayer = true;
						}
						// Team defaults to 0 when the player has no "team" field.
						var currentteam = (Team)DictionaryExtensions.GetFieldValue(p,"team",0);
						if (currentteam == gi.losingteam)
						{
							gameitem.labelturn.text = Language.Get("You Lose");
						}
						else
						{
							gameitem.labelturn.text = Language.Get("You Won")+"!";
						}
					}
					else if (playerid.Contains("Unknown"))
					{
						endgame = true;
					}
				}
				if (endgame)
					EnableRemoveBtn(gameitem);
				// The slice2 background marks a finished game in which the user's own player has
				// "oc" set. Otherwise slice4 is used.
				if (fromcurrentplayer)
					gameitem.bg.ChangeElement ("slice2.png");
				else
					gameitem.bg.ChangeElement ("slice4.png");
			}
		    else
			{
				// Game in progress. The current player's "userid" is preferred over "id". If that
				// player is the user, the row shows YOUR TURN on slice4, and otherwise WAITING on
				// slice2.
				var curplayer = gi.GetCurrentPlayerInfos();
				var pid = curplayer["id"].ToString();
				if (curplayer.ContainsKey("userid"))
					pid = curplayer["userid"].ToString();
				if (pid == Main.Instance.Profile.Email || pid == Main.Instance.Profile.Fbid || pid == Main.Instance.Profile.UserID || pid == Main.Instance.Profile.GamecenterId) 
				{
					gameitem.bg.ChangeElement ("slice4.png");
					gameitem.labelturn.text = "YOUR TURN";
				}
				else 				
				{
					gameitem.bg.ChangeElement ("slice2.png");
					gameitem.labelturn.text = "WAITING";
			
					if (gi.turns.Count > 0)
					{
						var lastturn = gi.turns[gi.turns.Count-1];
						// Timestamps are seconds since epochStart. Example: a last turn 90,000 s
						// ago is more than 86,400, so Poke appears.
						int currenttimestamp = (int)(DateTime.UtcNow - Main.Instance.epochStart).TotalSeconds;
						int timesincelastturn = currenttimestamp - lastturn.timestamp;
						if (timesincelastturn > (86400 * 1))
						{
							gameitem.btn.isVisible = true;
							gameitem.btn.label.text = "Poke";
							gameitem.btn.ClearSignalPress();
							gameitem.btn.SignalPress += delegate(FButton button) 
							{
								// Pressing Poke resets the last turn's timestamp locally to now,
								// so the redraw hides the button for another day. A Facebook app
								// request is sent only when an opponent friend id was resolved
								// above.
								lastturn.timestamp = (int)(DateTime.UtcNow - Main.Instance.epochStart).TotalSeconds;
								if (friendid != string.Empty)
								{
									FacebookManager.Instance.SendAppRequest("Hey it's your turn!",friendid,string.Empty);
								}
								RefreshGame(gameitem);
							};
						}
					}
				}
		    }
		}
		
	}

	/// <summary>
	/// Maps a non-Facebook player id to that friend's "fbid" through the profile's friend table.
	/// Returns empty for ids already in Facebook form and for unknown players.
	/// </summary>
	protected string GetFacebookIdFromPlayerId(string pid)
	{
		if (!pid.IsFbId() && Main.Instance.Profile.Friends.ContainsKey(pid))
		{
			var friend = Main.Instance.Profile.Friends[pid] as Dictionary<string,object>;
			return friend["fbid"].ToString();
		}
		return string.Empty;
	}
	
	protected void OnGameClick(GameItem gameitem)
	{
        var gi = gameitem.gi;
		if (gi == null)
		{
			ConsoleLog.Log("GameInfo is null!");
			return;
		}
		
		// loadinggame stays set until the load finishes or fails, so taps in between are ignored.
		if (loadinggame)
		{
			ConsoleLog.Log("A game is already loading!");
			return;
		}
		
		loadinggame = true;
			
		// In debug replay mode the loading screen is shown with 0.5, otherwise with 1.
		Main.Instance.Loadingscreen.Show(Data.debugreplay?0.5f:1f);
		
		// Releases the current game before loading the chosen one.
		Game.Instance.Release();
		
		ConsoleLog.Log("Loading game: "+gi.gameid);
		
		Action cb = ()=>{
			loadinggame = false;
			Main.Instance.GoToPage(Main.Instance.Gamepage,PageTransitionType.Immediate);
			Main.Instance.Loadingscreen.Close();

		};
			
		// A false return means loading failed at once. The flag is cleared, the loading screen
		// closed, removal of the broken game offered and an error shown. On success, cb switches
		// pages later.
		if (!Game.Instance.Load(gi,cb))
		{
			loadinggame = false;
			Main.Instance.Loadingscreen.Close();
			EnableRemoveBtn(gameitem);
			Main.Instance.MessageBox.Show("simplemessage",600,300);
			Main.Instance.MessageBox.SetText("txt","Error loading this game");
			Main.Instance.MessageBox.SetActionOnButton("btnok", "Ok", () => Main.Instance.MessageBox.Close());
		}

		// In debug replay mode the page switches to the game page at once instead of waiting for
		// the load callback.
		if (Data.debugreplay)
			Main.Instance.GoToPage(Main.Instance.Gamepage,PageTransitionType.Immediate);

	}

	/// <summary>
	/// Fetches games by user id. "h" is the lowercase MD5 of the user id with a fixed suffix. Each
	/// non-null game gets a row, but unlike RequestGamesFromKeys this does not clear the list or
	/// record games in gamelist.
	/// </summary>
	protected void RequestGames(string userid)
	{
		var dico = new Dictionary<string,object>();
		dico["userid"] = userid;
		dico.Add("h",Webrequest.md5(userid+"_REQUEST_SALT").ToLower());
		Main.Instance.SendJsonRequest("getgames", dico,
			                            (s,response,d)=>{
			if (s == Webrequest.RequestStatus.RequestSucceeded)
			{
				var dictionary = d as Dictionary<string,object>;
				var games = dictionary["games"] as List<object>;
				foreach(var g in games) 
				{
					if (g == null)
						continue;
					var gi = GameInfo.Deserialize(g as Dictionary<string,object>);
					CreateGameEntry(gi);
				}
			}
			else 
			{
				Main.Instance.MessageBox.Show("simplemessage",600,300);
				Main.Instance.MessageBox.SetText("txt","Error trying refresh game list");
				Main.Instance.MessageBox.SetActionOnButton("btnok", "Ok", () => Main.Instance.MessageBox.Close());
			}
		});
	}

	/// <summary>
	/// Does nothing unless the profile has a "localgames" entry. Each saved game is deserialized
	/// and stored in gamelist under its profile key, and gets a row with removal enabled.
	/// Local-type games on "map2" are deleted from the profile instead.
	/// </summary>
	protected void RefreshLocalGames()
	{
		if (!Main.Instance.Profile.Dictionary.ContainsKey("localgames"))
			return;
		var keystodelete = new List<string>();
		foreach(var kvp in Main.Instance.Profile.LocalGames)
		{
			var gamedata = kvp.Value as Dictionary<string,object>;
			var gi =  GameInfo.Deserialize(gamedata);
			// Drops any entry under the game id before re-adding the game under its profile key.
			gamelist.Remove(gi.gameid);
			if (gi.mapname == "map2" && (gi.gametype == GameType.PassAndPlay || gi.gametype == GameType.Skirmish))
			{
				keystodelete.Add(gi.gameid);
				continue;
			}
			gamelist[kvp.Key] = gi;
			var item = CreateGameEntry(gi);
			EnableRemoveBtn(item);
		}
		// Deletion waits until after the loop, so the collection is not changed while it is
		// enumerated. The profile is saved once.
		if (keystodelete.Count > 0) {
			foreach (var key in keystodelete) {
				Main.Instance.Profile.LocalGames.Remove (key);
			}
			Main.Instance.Profile.Save(true);
		}
	}

	/// <summary>
	/// Sends every key in one getgames request, hashed from the first key with a fixed suffix. On
	/// success it clears the old rows and their focus entries, re-adds local games, updates
	/// serverTime, and builds a row for each returned game. Whatever the outcome, it then sorts
	/// rows, deletes pending messages and closes the loading screen.
	/// </summary>
	protected void RequestGamesFromKeys(List<object> keys) 
	{
		ConsoleLog.Log("=== RequestGamesFromKeys ===");

		// An empty key list sends no request but still clears pending messages and closes the
		// loading screen.
		if (keys.Count == 0)
		{
			Main.Instance.Profile.DeletePendingMessages();
			Main.Instance.Loadingscreen.Close();
			return;
		}
		var userpw = keys[0]+"_REQUEST_SALT";
		var md5h = Webrequest.md5(userpw).ToLower();
		var dico = new Dictionary<string,object>();
		dico["keys"] = keys;
		dico.Add("h",md5h);
		Main.Instance.SendJsonRequest("getgames", dico,
			                            (s,response,d)=>{
				var friendlist = new List<string>();
				var gameremoved = false;
				if (s == Webrequest.RequestStatus.RequestSucceeded)
				{
					var dictionary = d as Dictionary<string,object>;
					var games = dictionary["games"] as List<object>;
					scrolllistgames.ResetScroll();
					foreach(GameItem item in scrolllistgames.Items)
						focuslist.Remove(item.bg);
					scrolllistgames.Clear();
                     				RefreshLocalGames();
					if (dictionary.ContainsKey("datetime"))
					{
						var datetime = dictionary["datetime"].ToString();
						serverTime = datetime.ToDateTime();
						ConsoleLog.Log("Server time is : "+datetime);
					}
					// games[i] is taken to answer keys[i]. This pairing is how a missing game's
					// key is found so that its messages can be deleted.
					for(int i=0; i<games.Count; i++)
					{
						var g = games[i];
						if (g == null) {
							ConsoleLog.Log("No game found for key : "+keys[i]);
							DeleteMessageForGameId(keys[i] as string);
							continue;
						}
						var gameentry = g as Dictionary<string,object>;
						var json = gameentry["value"].ToString();
						var gi =  GameInfo.Deserialize(json.dictionaryFromJson());
						// Each "map2" game is queued for server deletion with its own
						// SendGameToDelete call. A notice is shown after the loop.
						if (gi.mapname == "map2")
						{
							gameremoved = true;
							gamelist.Remove(gi.gameid);
							Main.Instance.Profile.AddGameToDelete(gi.gameid);
							Main.Instance.Profile.SendGameToDelete(RefreshGameList);
							continue;
						}
						// The entry's "lastupdatetime" feeds RefreshGame's timeout check against
						// serverTime.
						if (gameentry.ContainsKey("lastupdatetime"))
						{
							var lastupdate = gameentry["lastupdatetime"].ToString();
							gi.lastupdatetime = lastupdate.ToDateTime();
						}
						gamelist[gi.gameid] = gi;
						CreateGameEntry(gi);
					}
				}
				else 
				{
					Main.Instance.MessageBox.Show("simplemessage",600,300);
					Main.Instance.MessageBox.SetText("txt","Error trying refresh game list");
					Main.Instance.MessageBox.SetActionOnButton("btnok", "Ok", () => Main.Instance.MessageBox.Close());
				}
				if (gameremoved)
				{
					Main.Instance.MessageBox.Show("simplemessage",600,300);
					Main.Instance.MessageBox.SetText("txt","Some games were removed because a map was removed");
					Main.Instance.MessageBox.SetActionOnButton("btnok", "Ok", 
					                                           ()=> 
						{
							Main.Instance.MessageBox.Close();
							RefreshGameList();
						}
					);
				}
				// With no ids in friendlist, sorting runs at once. Otherwise it waits until Game
				// Center has loaded those players.
				if (friendlist.Count > 0)
				{
					GameCenterManager.Instance.LoadPlayers(friendlist.ToArray(), () => 
					                                       {
						SortGames();
					});
				}
				else
				{
					SortGames();
				}
				// Deletes messages marked by DeleteMessageForGameId along with the rest of the
				// profile's pending deletions.
				Main.Instance.Profile.DeletePendingMessages();
				Main.Instance.Loadingscreen.Close();
			});
	}

	/// <summary>
	/// Drops the id from gamelist and marks every "GameID" message naming it, by its "k" key. The
	/// messages are only deleted when DeletePendingMessages runs.
	/// </summary>
	protected void DeleteMessageForGameId(string gameid)
	{
		gamelist.Remove (gameid);
		foreach (Dictionary<string,object> message in Main.Instance.Profile.Messages) {
			var type = message["type"].ToString();
			var info = message["value"].ToString().dictionaryFromJson();
			if (type == "GameID" && info["gameid"].ToString() == gameid)
			{
				Main.Instance.Profile.AddMessageToDelete(message["k"]);
			}
		}
	}

	/// <summary>
	/// Button positions are updated even when the guard returns early. The loading screen shown
	/// here is closed by OnReceiveMessages or RequestGamesFromKeys. Local games are added right
	/// away, then GetMessages leads on to OnReceiveMessages.
	/// </summary>
	protected void RefreshGameList() 
	{		
		RefreshBtnPositions();
        if (refreshing)
            return;
        refreshing = true;
		// The guard clears itself after 5 s even if no response arrives.
		EventManager.Instance.InvokeInTime(5f,()=>{refreshing = false;});
		scrolllistgames.ResetScroll();
		scrolllistgames.Clear();
		gamelist.Clear();
		Main.Instance.Loadingscreen.Show(0.5f);
		// Rebuilding focuslist drops the bg entries of the old rows.
		focuslist.Clear();
		focuslist.Add(creategame);
		focuslist.Add(btnRefresh);
		if (Data.loginpopup)
			focuslist.Add(btnLogin);
		focuslist.Add(btnback);
		RefreshLocalGames();

		ConsoleLog.Log ("RefreshFriendList()");
		Main.Instance.Profile.GetMessages();
	}
	
	
	/// <summary>
	/// Runs only while the page is on stage. The guard is cleared so the refresh runs at once.
	/// </summary>
	protected void OnGameCenterAuthenticated(object sender, EventArgs e) 
	{
		if (_isOnStage)
		{
            refreshing = false;
			RefreshGameList();
		}
	}

    protected void OnGooglePlayAuthenticated() 
    {
        if (_isOnStage)
        {
            refreshing = false;
            RefreshGameList();
        }
    }

	/// <summary>
	/// Non-null while the login popup is open. HasFocus returns false during that time.
	/// </summary>
	private LoginPopup loginpopup;
	/// <summary>
	/// OnOk rejects the placeholder names "localuser" and "Unknown" and stores the name as both
	/// UserID and Username. The email is kept only when it is not "localuser". "h" is the lowercase
	/// MD5 of user, email and MD5 password joined by underscores plus a fixed suffix. On a reply
	/// without "error", the returned "pw" is saved, which skips this popup on later visits. Then cb
	/// runs and the popup closes.
	/// </summary>
	protected void Login(Action cb)
	{
		ConsoleLog.Log("kLogin userid:"+Main.Instance.Profile.UserID+" username:"+Main.Instance.Profile.Username+" email:"+Main.Instance.Profile.Email);
		loginpopup = new LoginPopup();
		loginpopup.OnOk = () => {
			if (loginpopup.User == "localuser" || loginpopup.User == "Unknown")
			{
				Main.Instance.MessageBox.Show("simplemessage",600,300);
				Main.Instance.MessageBox.SetText("txt","Please choose a User name");
				Main.Instance.MessageBox.SetActionOnButton("btnok", Language.Get("Ok"), () => Main.Instance.MessageBox.Close());
				return;
			}
			Main.Instance.Profile.UserID = loginpopup.User;
			Main.Instance.Profile.Username = loginpopup.User;
			var email = string.Empty;
			if (loginpopup.Email != "localuser")
			{
				Main.Instance.Profile.Email = loginpopup.Email;
				email = loginpopup.Email;
			}
			var pass = loginpopup.User + "_" + email + "_" + loginpopup.Md5Password + "_LOGIN_SALT";
			var dico = new Dictionary<string,object>();
			dico.Add("user",loginpopup.User);
			dico.Add("email",email);
			dico.Add("pw",loginpopup.Md5Password);
			dico.Add("h",Webrequest.md5(pass).ToLower());	

			Main.Instance.SendJsonRequest("login", dico,
			                            (s,response,d)=>{
				if (s == Webrequest.RequestStatus.RequestSucceeded)
				{
					var dictionary = d as Dictionary<string,object>;
					if (dictionary.ContainsKey("error"))
					{
						var error = dictionary.GetFieldValue<string>("error");
						Main.Instance.MessageBox.Show("simplemessage",600,300);
						Main.Instance.MessageBox.SetText("txt","Error trying to login: "+error);
						Main.Instance.MessageBox.SetActionOnButton("btnok", Language.Get("Ok"), () => Main.Instance.MessageBox.Close());
					}
					else 
					{
						var pw = dictionary.GetFieldValue<string>("pw");
						Main.Instance.Profile.Dictionary["pw"] = pw;
						Main.Instance.Profile.Save(true);
						cb();
						loginpopup.Close();
						loginpopup = null;
					}
				}
				else 
				{
					Main.Instance.MessageBox.Show("simplemessage",600,300);
					Main.Instance.MessageBox.SetText("txt","Error trying to login");
					Main.Instance.MessageBox.SetActionOnButton("btnok", Language.Get("Ok"), () => Main.Instance.MessageBox.Close());
				}
				Main.Instance.Loadingscreen.Close();
			});
			Main.Instance.Loadingscreen.Show(0.5f);
		};
		// Cancelling login leaves the page for the main menu.
		loginpopup.OnCancel = ()=>
		{
			loginpopup.Close();
		    loginpopup = null;
			Main.Instance.GoToPage(Main.Instance.Mainmenupage,PageTransitionType.Immediate);
		};
		loginpopup.Show();
	}
	

	/// <summary>
	/// One row of the game list. Bounds uses the row's position and its set width and height, not
	/// the size of its children.
	/// </summary>
	protected class GameItem : ScrollItem
	{
		public float width;
        public float height;
		public GameInfo gi;
		public string playerid;
		public FSliceSprite bg;
		public FSprite profilepic;
		public FDFontLabel labelplayername;
		public FDFontLabel labelturn;
		public StdButton btn;
		public FButton btnclose;
		
		public override Bounds2D Bounds
		{
			get
			{
				return new Bounds2D(x, y, x+width, y+height);
			}
		}
	}
	
	public override bool HasFocus
	{
		get
		{
			if (loginpopup != null)
				return false;
			else
				return true;
		}
	}
	
	public override void HandleAddedToStage() 
	{
		base.HandleAddedToStage();
		MusicManager.Instance.PlayMusic(MusicManager.Instance.MenuMusic,0.5f,false);
		// Coming back from a game clears the guard, so the list refreshes immediately.
		if (Main.Instance.PreviousPage == Main.Instance.Gamepage)
		{
			refreshing = false;
		}
		// Without a stored "pw", the login popup runs first and refreshes the list after a
		// successful login.
		if (Data.loginpopup && !Main.Instance.Profile.Dictionary.ContainsKey("pw"))
			Login(RefreshGameList);
		else
			RefreshGameList();
		EventManager.Instance.OnBack+=OnBtnBack;
	}
	
	/// <summary>
	/// Unsubscribes from the back event and closes any open login popup before the base class
	/// handles removal.
	/// </summary>
	public override void HandleRemovedFromStage()
	{
		EventManager.Instance.OnBack-=OnBtnBack;
		if (loginpopup != null)
		{
			loginpopup.Close();
			loginpopup = null;
		}
		base.HandleRemovedFromStage();
	}
	
	/// <summary>
	/// Only logs that the service is not ready.
	/// </summary>
	private void serviceNotReadyHandler(string error)
	{
		ConsoleLog.Log("Service is not ready");
	}
	
	private void serviceReadyHandler()
	{
		ConsoleLog.Log("Service is ready");
	}
}
