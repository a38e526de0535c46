/*
 * Builds the menu where the player chooses how to start a multiplayer game: Facebook friend,
 * online matchmaking, pass-and-play or against the AI, plus a back button. Pass-and-play and AI
 * report the choice through OnFriendSelected with a fixed opponent id and game type. The Facebook
 * path does the same once a friend is picked on the friend selection page. Online matchmaking asks
 * the server for a waiting game and either loads it or sends the player to map selection.
 */
using System;
using IFacebook;
using System.Collections.Generic;

public class GameTypeSelectPage : MenuPage
{
	/// <summary>
	/// Must be assigned by the owner before the Facebook, pass-and-play or AI buttons are used; it
	/// receives the opponent id and the game type.
	/// </summary>
	public Action<string, GameType> OnFriendSelected;
	
	public GameTypeSelectPage()
	{
		float leftmargin = 0;

		// Places the back button at the left edge of the splash background when the screen is
		// wider than it; for example, a screen 1136 wide and a splash 960 wide give a margin of
		// 88.
		if( Futile.screen.width > Main.Instance.Splashbg.width )
			leftmargin = (Futile.screen.width - Main.Instance.Splashbg.width) / 2;
		
		StdButton btn_back = new StdButton( Language.Get("Back") );
		btn_back.SignalRelease += delegate(FButton b) 
		{
			OnBtnBack();
		};
		btn_back.SetPosition(leftmargin + btn_back.GetWidth()/2, Futile.screen.height - btn_back.GetHeight() / 2);
		
		this.AddChild(btn_back);
		
		
		// The screen height is split into five rows, and buttons take rows 4, 3, 2 and 1 from the
		// top down, with each post-decrement moving to the next row. With height 1000 they land at
		// 800, 600, 400 and 200. Without Facebook, online match takes the top row and the lowest
		// row stays empty.
		int n_btn = 5;
		int btnindex = 4;
		
		if( Data.facebook )
		{
			FButton btn_facebook = new FButton("btnFbNormal.png", "btnFbClicked.png", "Click");
			btn_facebook.SignalRelease += delegate(FButton b) 
			{
				OnBtnFacebook();
			};
			btn_facebook.SetPosition(Futile.screen.halfWidth, (btnindex--)*Futile.screen.height/n_btn);
			this.AddChild(btn_facebook);
			
			focuslist.Add(btn_facebook);
		}
		
		FButton btn_onlinematch = new StdButton( Language.Get("Online Match") );
		btn_onlinematch.SignalRelease += delegate(FButton b) 
		{
			OnBtnOnlineMatchMaking();
		};
		btn_onlinematch.SetPosition( Futile.screen.halfWidth, (btnindex--) * Futile.screen.height / n_btn);
		this.AddChild(btn_onlinematch);
		
		focuslist.Add(btn_onlinematch);
		
		StdButton btn_passPlay = new StdButton(Language.Get("Pass and Play"));
		btn_passPlay.SignalRelease += delegate(FButton b) 
		{
			OnBtnPassAndPlay();
		};
		btn_passPlay.SetPosition(Futile.screen.halfWidth, (btnindex--)*Futile.screen.height/n_btn);
		this.AddChild(btn_passPlay);
		
		focuslist.Add(btn_passPlay);
		
		StdButton btn_AI = new StdButton(Language.Get("AI"));
		btn_AI.SignalRelease += delegate(FButton b) 
		{
			OnBtnAI();
		};
		btn_AI.SetPosition(Futile.screen.halfWidth, (btnindex--)*Futile.screen.height/n_btn);
		this.AddChild(btn_AI);
		
		focuslist.Add(btn_AI);
		
		// Focus order follows the screen order from top to bottom, with back last.
		focuslist.Add(btn_back);
	}
	
	// EVENTS
	void OnBtnBack()
	{
		Main.Instance.GoToPage(Main.Instance.Multiplayerpage, PageTransitionType.Immediate);
	}
	
	void OnBtnFacebook()
	{
		// When the player is not logged in, the friend page is shown later, once the Facebook
		// loaded event fires.
		if(!FB.IsLoggedIn)
		{
			FacebookManager.Instance.Init();
			EventManager.Instance.OnFacebookLoaded += DisplaySelectFriendPage;
		}
		else
		{
			DisplaySelectFriendPage();
		}
	}
	
	void DisplaySelectFriendPage()
	{
		Main.Instance.Friendselectpage.DisplayPlayingFriends();
		Main.Instance.Friendselectpage.OnFriendSelected = (friendid)=>
		{
			OnFriendSelected(friendid, GameType.MultiPlayer);
		};
		Main.Instance.GoToPage(Main.Instance.Friendselectpage, PageTransitionType.Immediate);
		
		// The subscription is dropped on the next frame rather than now, so it is removed after
		// the current OnFacebookLoaded dispatch; in the logged-in path there is nothing to remove.
		EventManager.Instance.InvokeNextFrame( ()=> 
		{
			EventManager.Instance.OnFacebookLoaded -= DisplaySelectFriendPage;
		});
	}
	
	void OnBtnGameCenter()
	{
		ConsoleLog.Log("OnBtnGameCenter");
	}
	
	void OnBtnGameCenterAutoMatch()
	{
		ConsoleLog.Log("OnBtnGameCenterAutoMatch");
	}
	
	void OnBtnOnlineMatchMaking()
	{
		ConsoleLog.Log("OnBtnOnlineMatchMaking");
		
		Dictionary<string, object> dico = new Dictionary<string, object>();
		dico.Add("player1", Main.Instance.Profile.UserID);
		dico.Add("player1name", Main.Instance.Profile.Username.Clamp(20, "..."));
		// The request carries the user id, the name clamped to 20 characters, and "h", which is
		// the lowercase MD5 of the id followed by a fixed suffix.
		dico.Add("h", ("" + dico["player1"]+"_REQUEST_SALT").md5().ToLower());;
		
		Main.Instance.Loadingscreen.Show(0.5f);
		Main.Instance.SendJsonRequest("findgamerequest", dico, (status, response, data)=>
		{
			Main.Instance.Loadingscreen.Close();
			
			if(status == Webrequest.RequestStatus.RequestSucceeded)
			{	
				ConsoleLog.Log( "findgamerequest response: " + response );
				
				Dictionary<string, object> loadedData = data as Dictionary<string, object>;	
				
				// A "gameid" in the response means a waiting game was matched; the game's state
				// arrives as a JSON string under "game" and is parsed separately.
				if(loadedData.ContainsKey("gameid")) // found game !
				{
					string gameid = loadedData.GetFieldValue<string>("gameid");
					
					ConsoleLog.Log("Game found! : " + gameid);
					
					string gamejson = loadedData.GetFieldValue<string>("game");
					
					var gamedata = MiniJsonExtensions.dictionaryFromJson(gamejson);
					
					GameInfo gameInfo = GameInfo.Deserialize(gamedata);
					
					// The current game is released before the matched one is loaded. If Load
					// returns false, an error box is shown and the player returns to the
					// multiplayer page.
					Game.Instance.Release();
					Main.Instance.Loadingscreen.Show(1f);
					
					Action onFinishLoading = ()=>
					{
						Main.Instance.GoToPage(Main.Instance.Gamepage, PageTransitionType.Immediate);
						Main.Instance.Loadingscreen.Close();
					};

					if( !Game.Instance.Load(gameInfo, onFinishLoading ) )
					{
						Main.Instance.Loadingscreen.Close();
						
						Main.Instance.MessageBox.Show("simplemessage", 600, 300);
						Main.Instance.MessageBox.SetText("txt", "Error loading this game");
						Main.Instance.MessageBox.SetActionOnButton("btnok", "Ok", ()=>
						{
							Main.Instance.MessageBox.Close();
						});
						
						Main.Instance.GoToPage(Main.Instance.Multiplayerpage, PageTransitionType.Immediate);
					}
				}
				else
				{
					// With no match, the player picks a map, and a new game is created with the
					// opponent "Unknown" and the MultiPlayerGameCenter type.
					Main.Instance.Mapselectpage.OnBack = ()=>
					{
						Main.Instance.GoToPage(Main.Instance.Gametypeselectpage, PageTransitionType.Immediate);
					};
					Main.Instance.Mapselectpage.OnMapSelected = (mapname)=>
					{
						Game.CreateGame("Unknown", mapname, GameType.MultiPlayerGameCenter);
					};
					
					Main.Instance.GoToPage(Main.Instance.Mapselectpage, PageTransitionType.Immediate);
				}
			}
			else
			{	
				Main.Instance.MessageBox.Show("stdmessagebox", 600, 300);
				Main.Instance.MessageBox.SetText("txt", "Error Finding Game, try again later");
				Main.Instance.MessageBox.SetActionOnButton("btnok", Language.Get("Retry"), ()=>
				{
					Main.Instance.MessageBox.Close();
					// Retry sends the whole matchmaking request again, including a new loading
					// screen.
					OnBtnOnlineMatchMaking();
				});
				Main.Instance.MessageBox.SetActionOnButton("btncancel", Language.Get("Cancel"), ()=>
				{
					Main.Instance.MessageBox.Close();
				});
			}
			
		});
	}
	
	
	void OnBtnPassAndPlay()
	{
		OnFriendSelected("Player2", GameType.PassAndPlay);
	}
	
	void OnBtnAI()
	{
		OnFriendSelected("PlayerAI", GameType.Skirmish);
	}
	
	/// <summary>
	/// Back handling is bound only while the page is on stage, so the page does not react when
	/// hidden; HandleRemovedFromStage undoes it.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		EventManager.Instance.OnBack += OnBtnBack;
	}
	
	public override void HandleRemovedFromStage()
	{
		EventManager.Instance.OnBack -= OnBtnBack;
		base.HandleRemovedFromStage();
	}
}
