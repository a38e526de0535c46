/*
 * A pause menu for the map editor that slides a column of buttons down over a half-dark overlay
 * and freezes the game clock while it is open. Show starts the slide-in and fade tweens, takes
 * touches and binds Back to Continue; Hide reverses the tweens, and their completion callback
 * dohide restores the clock and, only after Continue, fires OnContinue a frame later. Try and Main
 * Menu both save the map, unload it and call dohide directly. Try then asks for a faction and
 * hands the map name to a DifficultyMenu, whose buttons start a skirmish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using UnityEngine;


public class MapEditorMenu:MonoBehaviour,FSingleTouchableInterface,FCapturedTouchableInterface{

	protected FContainer container = new FContainer ();
	protected FContainer menu = new FContainer ();
    protected FContainer icons = new FContainer();

	protected FSprite greyoverlay;
	
    protected FButton musicicon;
    protected FSprite musiciconoff;
    protected FButton soundicon;
    protected FSprite soundiconoff;
	
	protected StdButton btncontinue;
	protected StdButton btntry;
	protected StdButton btnmainmenu;

	public MapEditorMenu(){
		
		// The overlay is anchored at its corner and is 10 units larger than the screen, offset by
		// -5, so it covers the whole screen with a 5-unit margin on every side.
		greyoverlay = new FSprite ("bgblack.png");
		greyoverlay.anchorX = 0;
		greyoverlay.anchorY = 0;
		greyoverlay.x = -5;
		greyoverlay.y = -5;
		greyoverlay.width = Futile.screen.width+10;
		greyoverlay.height = Futile.screen.height+10;
		greyoverlay.alpha = 0.5f;
		container.AddChild (greyoverlay);

		btncontinue = new StdButton(Language.Get("Continue"));		
		btntry = new StdButton(Language.Get("Try"));		
		btnmainmenu = new StdButton(Language.Get("Main Menu"));
        
					
		btncontinue.SignalRelease += Continue;
		btntry.SignalRelease += OnTry;
        btnmainmenu.SignalRelease += OnMainMenu;
		
		// Buttons are stacked 1.1 button heights apart around the screen centre, with Try exactly
		// at the centre.
		btncontinue.SetPosition (Futile.screen.halfWidth, Futile.screen.halfHeight+btncontinue.GetHeight()*1.1f);
		btntry.SetPosition (Futile.screen.halfWidth, Futile.screen.halfHeight);
		btnmainmenu.SetPosition (Futile.screen.halfWidth, Futile.screen.halfHeight-btncontinue.GetHeight()*1.1f);
		
		menu.AddChild (btncontinue);
		menu.AddChild (btntry);
		menu.AddChild (btnmainmenu);
		
		
		container.AddChild (menu);
        

        musicicon = new FButton("musicicon.png");
        musiciconoff = new FSprite("crossicon.png");
        soundicon = new FButton("soundicon.png");
        soundiconoff = new FSprite("crossicon.png");

        musicicon.AddChild(musiciconoff);
        soundicon.AddChild(soundiconoff);

        musicicon.SignalRelease += (b) =>
        {
            MusicManager.Instance.isMuted=!MusicManager.Instance.isMuted;
            musiciconoff.isVisible = MusicManager.Instance.isMuted;
        };

        soundicon.SignalRelease += (b) =>
        {
            FSoundManager.isMuted = !FSoundManager.isMuted;
            soundiconoff.isVisible = FSoundManager.isMuted;
        };





        FButton twittericon = new FButton("twitter-icon.png");
        // Icons sit in a row halfway between the bottom button and the bottom edge and mirror each
        // other about the centre: with every icon 50 wide, the x offsets are -190, -120 and -50 on
        // the left and +50 and +120 on the right.
        twittericon.x = Futile.screen.halfWidth - (twittericon.sprite.width * 1.4f + twittericon.sprite.width);
        twittericon.y = btnmainmenu.y/2;
        icons.AddChild(twittericon);

        twittericon.SignalRelease += (b) =>
        {
            FSoundManager.PlaySound("Click");
            Main.Instance.StartCoroutine("OpenTwitterPage");
        };



        FButton fbicon = new FButton("facebook-icon.png");
        fbicon.x = Futile.screen.halfWidth - (fbicon.sprite.width * 2.8f + twittericon.sprite.width);
        fbicon.y = btnmainmenu.y/2;
        icons.AddChild(fbicon);

        fbicon.SignalRelease += (b) =>
        {
            FSoundManager.PlaySound("Click");
            Main.Instance.StartCoroutine("OpenFacebookPage");
        };


        FButton plusicon = new FButton("googleplus-icon.png");
        plusicon.x = Futile.screen.halfWidth - (plusicon.sprite.width);
        plusicon.y = btnmainmenu.y/2;
        icons.AddChild(plusicon);

        plusicon.SignalRelease += (b) =>
        {
            FSoundManager.PlaySound("Click");
            Main.Instance.StartCoroutine("OpenGooglePlusPage");
        };



        musicicon.x = Futile.screen.halfWidth + (fbicon.sprite.width*1.4f+twittericon.sprite.width);
        musicicon.y = btnmainmenu.y/2;
        soundicon.x = Futile.screen.halfWidth + (fbicon.sprite.width);
        soundicon.y = btnmainmenu.y/2;
        icons.AddChild(musicicon);
        icons.AddChild(soundicon);


        container.AddChild(icons);

        // The menu stays hidden until Show is called.
        Container.isVisible = false;
	}

    public FContainer Container
    {
        get { return container; }
    }

    protected bool bcontinue = false;

    public SimpleDelegate OnContinue;

	public void Show(){      
        bcontinue = false;
        Main.Instance.TimeScale = 0f;

        icons.alpha = 0;
        icons.isVisible = true;
        musiciconoff.isVisible = MusicManager.Instance.isMuted;
        soundiconoff.isVisible = FSoundManager.isMuted;

        greyoverlay.alpha=0;
        Container.isVisible = true;

		// The GameObject starts one screen height above its rest position and bounces down to the
		// origin. Update copies that position onto the button container, so only the buttons move;
		// the overlay and icons fade instead.
		transform.position = new Vector3 (0, Futile.screen.height);
		
        // Stopping any running tween first keeps a half-finished Hide from firing dohide after the
        // menu has reopened.
        iTween.Stop(gameObject);
		iTween.MoveTo(gameObject,iTween.Hash("position",new Vector3(0,0,0),"easetype",iTween.EaseType.easeOutBounce));
		iTween.ValueTo(gameObject,iTween.Hash("from",0,"to",0.5f,"time",0.5f,"easetype",iTween.EaseType.easeOutSine,"onupdate","UpdateAlpha"));
		Futile.touchManager.AddSingleTouchTarget (this);

		// Removing the handler before adding it keeps a repeated Show from binding Continue to
		// Back twice.
		EventManager.Instance.OnBack -= Continue;
		EventManager.Instance.OnBack += Continue;
	}
	
	public void Continue(FButton b=null){
        bcontinue = true;
		Hide();
		
	}

	/// <summary>
	/// This parameterless overload lets Continue be added to and removed from OnBack, which takes
	/// handlers without arguments.
	/// </summary>
	public void Continue(){
		Continue(null);
	}
	
	public void Hide(){
		
		EventManager.Instance.OnBack -= Continue;
		
        icons.isVisible = false;


        // Touches are released as soon as the slide-out starts rather than when it finishes.
        Futile.touchManager.RemoveSingleTouchTarget(this);
        iTween.Stop(gameObject);
		// The oncomplete callback calls dohide by name once the menu has left the screen.
		iTween.MoveTo(gameObject,iTween.Hash("position",new Vector3(0,Futile.screen.height,0),"easetype",iTween.EaseType.easeInCubic,"oncomplete","dohide"));
		iTween.ValueTo(gameObject,iTween.Hash("from",0.5f,"to",0f,"time",0.5f,"easetype",iTween.EaseType.easeOutSine,"onupdate","UpdateAlpha"));
	}
    /// <summary>
    /// Runs when the hide tween ends, or directly from Try and Main Menu. OnContinue runs only when
    /// Continue set bcontinue; Show clears the flag, so the other paths never trigger it. The
    /// callback is deferred to the next frame rather than run inside the tween callback.
    /// </summary>
    protected void dohide()
    {
        EventManager.Instance.OnBack -= Continue;
        Main.Instance.TimeScale = 1f;
        Main.Instance.Paused = false;

        Container.isVisible = false;

        if (bcontinue)
        {
            ConsoleLog.Log("dohide continue");
            EventManager.Instance.InvokeNextFrame(()=>{if (OnContinue != null)OnContinue();});

        }
    }



    protected void OnMainMenu(FButton b)
    {

		ConsoleLog.Log("Main Menu");
        // The map is saved before it is unloaded, and dohide runs immediately with no slide-out.
        OnSave(b);
		
		Main.Instance.Mapeditorpage.UnloadMap();
		
        dohide();
		
		Futile.touchManager.RemoveSingleTouchTarget(this);
        
        
            Main.Instance.GoToPage(Main.Instance.Mainmenupage, PageTransitionType.Immediate);
        
        
    }

    protected void OnTry(FButton b)
    {
        OnSave(b);
        Main.Instance.Mapeditorpage.Toolselector.isVisible = false;
        // The name is read before the map is unloaded and is captured by both faction callbacks.
        string mapname = Main.Instance.Mapeditorpage.MapName;
		Main.Instance.Mapeditorpage.UnloadMap();
        // The page stays on stage until the game starts: Back must not reopen this menu over the unloaded map.
        EventManager.Instance.OnBack -= Show;

        dohide();
		
		
		Futile.touchManager.RemoveSingleTouchTarget(this);
        Main.Instance.MessageBox.Show("stdmessagebox",600,300);
		Main.Instance.MessageBox.SetText("txt","Choose your Faction");
		// The OK button is relabelled as the Allied faction and Cancel as Axis. Either choice
		// closes the box and puts a DifficultyMenu for that team and map on the stage.
		Main.Instance.MessageBox.SetActionOnButton("btnok",Team.Allied.ToString(),()=>{
			
			Main.Instance.MessageBox.Close();
			
			var difficultymenu = new DifficultyMenu();
		
		difficultymenu.selectedteam = Team.Allied;
		difficultymenu.mapname = mapname;
		Futile.stage.AddChild(difficultymenu);
		});
		
		Main.Instance.MessageBox.SetActionOnButton("btncancel",Team.Axis.ToString(),()=>{
			
			Main.Instance.MessageBox.Close();
			
			var difficultymenu = new DifficultyMenu();
		
		difficultymenu.selectedteam = Team.Axis;
		difficultymenu.mapname = mapname;
		Futile.stage.AddChild(difficultymenu);
		});
    }
    /// <summary>
    /// The map is stored under its "name" entry in lower case, so names differing only in case
    /// share one slot. A dictionary without that key throws KeyNotFoundException, and a non-string
    /// value gives null and then a NullReferenceException on ToLower.
    /// </summary>
    protected void OnSave(FButton b)
    {
        Dictionary<string, object> data = Main.Instance.Mapeditorpage.SaveMap();
		var name = data["name"] as string;
        CustomMaps.Instance.SaveMap(name.ToLower(), data);
    }
    

    /// <summary>
    /// The tween goes from 0 to 0.5, which sets the overlay to half opacity and the icons, at twice
    /// the value, to fully opaque.
    /// </summary>
    private void UpdateAlpha(float a)
    {
        greyoverlay.alpha = a;
        icons.alpha = a*2;
    }
    private void Update()
    {
		menu.SetPosition (gameObject.transform.position.x, gameObject.transform.position.y);
    }
	
	
	
	
	#region FSingleTouchableInterface implementation

	
    /// <summary>
    /// Returning true for every touch lets the menu take each touch that begins while it is
    /// registered.
    /// </summary>
    public bool HandleSingleTouchBegan (FTouch touch)
	{
        
        
            return true;
		
	}

    public void HandleSingleTouchMoved (FTouch touch)
	{
	}

    public void HandleSingleTouchEnded (FTouch touch)
	{
		
	}

    public void HandleSingleTouchCanceled (FTouch touch)
	{
	}

    public int touchPriority
    {
        get
        {
            // The touch priority follows the container's display depth.
            return container.depth;
        }
    }
	#endregion
}

/// <summary>
/// A centred column of three difficulty buttons. Each starts a skirmish on mapname for
/// selectedteam, and the team stays Neutral if the caller never sets it.
/// </summary>
public class DifficultyMenu : FContainer
{
	public string mapname;
	public Team selectedteam = Team.Neutral;
	public DifficultyMenu(){
		
		SetPosition (Futile.screen.halfWidth, Futile.screen.halfHeight);
        StdButton easy = new StdButton(Language.Get("Easy"));
		// Button offsets scale with the sprite scale: at 0.5 the buttons sit at +75, 0 and -75.
		easy.SetPosition(0,150*Main.Instance.SpriteScale);
        this.AddChild(easy);
        StdButton medium = new StdButton(Language.Get("Normal"));
        medium.SetPosition(0, 0 * Main.Instance.SpriteScale);
        this.AddChild(medium);
        StdButton hard = new StdButton(Language.Get("Hard"));
        hard.SetPosition(0, -150 * Main.Instance.SpriteScale);
        this.AddChild(hard);

        easy.SignalRelease += (FButton button) =>
        {
            // Each handler removes the menu from its parent before creating the game, and the
            // three handlers differ only in the difficulty passed.
            RemoveFromContainer();
			Game.CreateGame("PlayerAI", mapname, GameType.Skirmish, null, true, Difficulty.DifficultyEasy, false, selectedteam);
        };
        medium.SignalRelease += (FButton button) =>
        {
            RemoveFromContainer();
			Game.CreateGame("PlayerAI", mapname, GameType.Skirmish, null, true, Difficulty.DifficultyNormal, false, selectedteam);
        };
        hard.SignalRelease += (FButton button) =>
        {
            RemoveFromContainer();
			Game.CreateGame("PlayerAI", mapname, GameType.Skirmish, null, true, Difficulty.DifficultyHard, false, selectedteam);
        };
	}
}
