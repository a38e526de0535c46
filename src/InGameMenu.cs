/*
 * Builds a pause overlay that freezes game time, slides a column of three buttons down from above,
 * fades in a row of icons, and reverses both when dismissed. Show and Hide start iTween moves and
 * fades: iTween calls UpdateAlpha on each step and, for Hide, dohide at the end. Update copies the
 * tweened GameObject position onto the button container every frame. Continue sets a flag before
 * Hide so that dohide raises OnContinue on the next frame; surrender, restart and main menu leave
 * without it. With a pad controller, OnUpdateInputs moves a focus cursor through focuslist and
 * presses the focused entry by emulating a touch.
 */
using System.Collections.Generic;
using UnityEngine;

public class InGameMenu : MonoBehaviour, FSingleTouchableInterface, FCapturedTouchableInterface
{
	/// <summary>
	/// Root node holding the overlay, the button column and the icon row; hiding it hides the whole
	/// menu.
	/// </summary>
	protected FContainer container = new FContainer();
    public FContainer Container
    {
        get { return container; }
    }

    /// <summary>
    /// menu holds only the three text buttons and is the part Update moves; icons holds the round
    /// buttons and is only faded.
    /// </summary>
    protected FContainer menu = new FContainer();
    protected FContainer icons = new FContainer();

	/// <summary>
	/// Half-transparent black cover anchored at its bottom-left corner at (-5, -5) and sized screen
	/// plus 10, so it overhangs every edge by 5 units.
	/// </summary>
	protected FSprite greyoverlay;

    protected FButton settingsicon;
    protected FButton musicicon;
    /// <summary>
    /// Cross sprites drawn as children of the music and sound buttons; a visible cross means that
    /// channel is muted.
    /// </summary>
    protected FSprite musiciconoff;
    protected FButton soundicon;
    protected FSprite soundiconoff;

    protected StdButton btncontinue;
    protected StdButton btnrestart;
    protected StdButton btnmainmenu;
	/// <summary>
	/// Set only by Continue and cleared by Show; dohide reads it to decide whether to raise
	/// OnContinue.
	/// </summary>
	protected bool bcontinue = false;
    public SimpleDelegate OnContinue;

    /// <summary>
    /// Pad navigation order, holding the three text buttons top to bottom. focusindex is not reset
    /// by Show, so the cursor reopens where it was left.
    /// </summary>
    protected List<object> focuslist = new List<object>();
    protected int focusindex = 0;
    /// <summary>
    /// Stick repeat gate: each move sets cursortimer to 0.15 seconds and OnUpdateInputs counts it
    /// down by dt, so a held stick steps at most once per 0.15 seconds.
    /// </summary>
    protected float scrolldelay = 0.15f;
    protected float cursortimer = 0.0f;

    public InGameMenu()
    {
        greyoverlay = new FSprite("bgblack.png");
        greyoverlay.anchorX = 0.0f;
        greyoverlay.anchorY = 0.0f;
        greyoverlay.x = -5.0f;
        greyoverlay.y = -5.0f;
        greyoverlay.width = Futile.screen.width + 10.0f;
        greyoverlay.height = Futile.screen.height + 10.0f;
        greyoverlay.alpha = 0.5f;
		container.AddChild(greyoverlay);
        
        btncontinue = new StdButton(Language.Get("Continue"));
        btnrestart = new StdButton(Language.Get("Surrender"));
        btnmainmenu = new StdButton(Language.Get("Main Menu"));
        
        btncontinue.SignalRelease += Continue;
        btnrestart.SignalRelease += OnSurrender;
        btnmainmenu.SignalRelease += OnMainMenu;

        // Buttons sit 1.1 button heights apart around the screen centre, using the continue
        // button's height for both offsets.
        btncontinue.SetPosition(Futile.screen.halfWidth, Futile.screen.halfHeight + btncontinue.GetHeight() * 1.1f);
        btnrestart.SetPosition(Futile.screen.halfWidth, Futile.screen.halfHeight);
        btnmainmenu.SetPosition(Futile.screen.halfWidth, Futile.screen.halfHeight - btncontinue.GetHeight() * 1.1f);
		
        menu.AddChild(btncontinue);
        menu.AddChild(btnrestart);
        menu.AddChild(btnmainmenu);
        container.AddChild(menu);
        
        // The middle button restarts in campaign and tutorial games and surrenders in any other;
        // Show repeats this check each time it opens.
        if (Game.Instance != null
            && Game.Instance.Gameinfos != null
            && (Game.Instance.Gameinfos.gametype == GameType.Campaign || Game.Instance.Gameinfos.gametype == GameType.Tutorial))
        {
            btnrestart.label.text = Language.Get("Restart");
        }
        else
        {
            btnrestart.label.text = Language.Get("Surrender");
        }


        settingsicon = new FButton("settingsicon.png");
        musicicon = new FButton("musicicon.png");
        musiciconoff = new FSprite("crossicon.png");
        soundicon = new FButton("soundicon.png");
        soundiconoff = new FSprite("crossicon.png");

        musicicon.AddChild(musiciconoff);
        soundicon.AddChild(soundiconoff);

        // Each toggle flips the manager's mute flag and keeps its cross in step; Show also resyncs
        // both crosses from the managers' current state.
        musicicon.SignalRelease += delegate(FButton b) {
            MusicManager.Instance.isMuted = !MusicManager.Instance.isMuted;
            musiciconoff.isVisible = MusicManager.Instance.isMuted;
        };
        soundicon.SignalRelease += delegate(FButton b) {
            FSoundManager.isMuted = !FSoundManager.isMuted;
            soundiconoff.isVisible = FSoundManager.isMuted;
        };
        // Each press creates a new child object of Main with its own options popup; the OK handler
        // closes that popup and destroys the object.
        settingsicon.SignalRelease += delegate(FButton b) {
            GameObject settingsgo = Main.Instance.gameObject.CreateChild("Settings");
            OptionPopup popup = settingsgo.AddComponent<OptionPopup>();
            popup.OnOk = () => {
                popup.Close();
                GameObject.Destroy(settingsgo);
            };
            popup.Show();
        };

        // With icon width w, the three left icons sit at halfWidth - 2.4w (this one), halfWidth -
        // 3.8w and halfWidth - w, all at half the main menu button's y. Each opens its page
        // through a coroutine started by name on Main.
        FButton twitterbutton = new FButton("twitter-icon.png");

        twitterbutton.x = Futile.screen.halfWidth - (twitterbutton.sprite.width * 1.4f + twitterbutton.sprite.width);
        twitterbutton.y = btnmainmenu.y / 2.0f;
        icons.AddChild(twitterbutton);

        twitterbutton.SignalRelease += delegate(FButton b)
        {
            FSoundManager.PlaySound("Click");
            Main.Instance.StartCoroutine("OpenTwitterPage");
        };


        FButton facebookbutton = new FButton("facebook-icon.png");

        facebookbutton.x = Futile.screen.halfWidth - (facebookbutton.sprite.width * 2.8f + twitterbutton.sprite.width);
        facebookbutton.y = btnmainmenu.y / 2.0f;

        icons.AddChild(facebookbutton);
        facebookbutton.SignalRelease += delegate(FButton b)
        {
            FSoundManager.PlaySound("Click");
            Main.Instance.StartCoroutine("OpenFacebookPage");
        };


        FButton googleplusbutton = new FButton("googleplus-icon.png");

        googleplusbutton.x = Futile.screen.halfWidth - (twitterbutton.sprite.width);
        googleplusbutton.y = btnmainmenu.y / 2.0f; ;

        icons.AddChild(googleplusbutton);

        googleplusbutton.SignalRelease += delegate(FButton b)
        {
            FSoundManager.PlaySound("Click");
            Main.Instance.StartCoroutine("OpenGooglePlusPage");
        };

        // Mirrors the left row on the right: music at halfWidth + 3.8w, sound at + 2.4w and
        // settings at + w.
        musicicon.x = Futile.screen.halfWidth + (facebookbutton.sprite.width * 2.8f + twitterbutton.sprite.width);
        musicicon.y = btnmainmenu.y / 2.0f;

        soundicon.x = Futile.screen.halfWidth + (facebookbutton.sprite.width * 1.4f + twitterbutton.sprite.width);
        soundicon.y = btnmainmenu.y / 2.0f;

        settingsicon.x = Futile.screen.halfWidth + (facebookbutton.sprite.width);;
        settingsicon.y = btnmainmenu.y / 2.0f;
        icons.AddChild(settingsicon);
        icons.AddChild(musicicon);
        icons.AddChild(soundicon);

        container.AddChild(icons);
		// The menu stays hidden until Show, and focuslist is filled only after every button
		// exists.
		container.isVisible = false;
        
        focuslist.Clear();
        focuslist.Add(btncontinue);
        focuslist.Add(btnrestart);
        focuslist.Add(btnmainmenu);
    }

    /// <summary>
    /// Matches the SignalRelease signature so a button can open the menu directly.
    /// </summary>
    public void Show(FButton b)
    {
        Show();
    }

    public void Show()
    {
		bcontinue = false;
        Main.Instance.TimeScale = 0.0f;
        // Overlay and icons start transparent; over 0.5 seconds UpdateAlpha takes the overlay to
        // 0.5 and the icons to 1.
        icons.alpha = 0.0f;
        icons.isVisible = true;
        musiciconoff.isVisible = MusicManager.Instance.isMuted;
        soundiconoff.isVisible = FSoundManager.isMuted;
        Main.Instance.Paused = true;
        if (Game.Instance.Gameinfos.gametype == GameType.Campaign || Game.Instance.Gameinfos.gametype == GameType.Tutorial)
        {
            btnrestart.label.text = Language.Get("Restart");
        }
        else
        {
            btnrestart.label.text = Language.Get("Surrender");
        }
        
        greyoverlay.alpha = 0.0f;
		container.isVisible = true;
        // Starts the object one screen height up and eases it to the origin; through Update the
        // buttons drop in from above. Stop first cancels any exit tween still running from Hide.
        gameObject.transform.position = new Vector3(0.0f, Futile.screen.height, 0.0f);
        iTween.Stop(gameObject);
        iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3(0.0f, 0.0f, 0.0f), "time", 0.5f, "easetype", iTween.EaseType.easeOutExpo));
        iTween.ValueTo(gameObject, iTween.Hash("from", 0.0f, "to", 0.5f, "time", 0.5f, "easetype", iTween.EaseType.easeOutSine, "onupdate", "UpdateAlpha"));
        
		// While registered, the menu claims every touch that begins, and the back event is routed
		// to Continue.
		Futile.touchManager.AddSingleTouchTarget(this);
		EventManager.Instance.OnBack += Continue;

        if (Data.padcontroller)
        {
            // Removing before adding keeps a single subscription if Show runs twice without a Hide
            // between.
            EventManager.Instance.Update -= OnUpdateInputs;
            EventManager.Instance.Update += OnUpdateInputs;
            FocusOn(focuslist[focusindex]);
        }
    }

    public void Continue(FButton b)
    {
        Continue();
    }

    public void Continue()
    {
		bcontinue = true;
        Hide();
    }

    public void Hide()
    {
        // Back, pad and touch handling are detached at once, so none of them reach the menu during
        // the 0.5-second exit. The upward slide names dohide as its completion callback, and the
        // fade runs from 0.5 back to 0.
        EventManager.Instance.OnBack -= Continue;
        EventManager.Instance.Update -= OnUpdateInputs;
        icons.isVisible = false;
        Futile.touchManager.RemoveSingleTouchTarget(this);
        
        iTween.Stop(gameObject);
        iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3(0.0f, Futile.screen.height, 0.0f), "time", 0.5f, "easetype", iTween.EaseType.easeInCubic, "oncomplete", "dohide"));
        iTween.ValueTo(gameObject, iTween.Hash("from", 0.5f, "to", 0.0f, "time", 0.5f, "easetype", iTween.EaseType.easeOutSine, "onupdate", "UpdateAlpha"));
    }

    protected void dohide()
    {
        // Runs at the end of the exit slide or directly from OnMainMenu: it resumes the game and
        // hides the container.
        Main.Instance.TimeScale = 1.0f;
        Main.Instance.Paused = false;

        container.isVisible = false;

		if(bcontinue)
		{
            ConsoleLog.Log("dohide continue");
			// OnContinue is raised only after Continue, and one frame later rather than inside the
			// tween callback.
			EventManager.Instance.InvokeNextFrame(delegate {
                if (OnContinue != null)
                {
                    OnContinue();
                }
			});
		}
    }

    protected void OnMainMenu(FButton b)
    {
        ConsoleLog.Log("Main Menu");
        
        // Leaves the game, then calls dohide directly rather than Hide, so the menu vanishes
        // without the exit tween. The handler cleanup that Hide would do is repeated below.
        Main.Instance.Gamepage.LeaveGame(false);

        dohide();

        Futile.touchManager.RemoveSingleTouchTarget(this);
        EventManager.Instance.OnBack -= Continue;
        EventManager.Instance.Update -= OnUpdateInputs;
    }

    protected void OnSurrender(FButton b)
    {
        // Asks for confirmation in the shared message box first; Cancel only closes the box and
        // the menu stays open.
        Main.Instance.MessageBox.Show("stdmessagebox", 600, 300);
        Main.Instance.MessageBox.SetText("txt", "Are you sure?");

        Main.Instance.MessageBox.SetActionOnButton("btnok", "Ok", delegate() {
            // Campaign and tutorial games restart: a tutorial is launched again, and a campaign
            // restarts its mission. Other games end with the local player's team, or with
            // Team.Allied if there is no local player. Either way the menu exits through Hide, and
            // bcontinue stays as Show left it, so OnContinue is not raised.
            if (Game.Instance.Gameinfos.gametype == GameType.Campaign || Game.Instance.Gameinfos.gametype == GameType.Tutorial)
            {
                ConsoleLog.Log("Restart");
                if (Game.Instance.Gameinfos.gametype == GameType.Tutorial)
                {
                    Main.Instance.Campaignpage.LaunchTutorial();
                }
                else
                {
                    Main.Instance.Campaignpage.RestartMission();
                }
                Hide();

            }
            else
            {
                ConsoleLog.Log("OnSurrender");
                if (Game.Instance != null) {
                    LocalPlayer localplayer = Game.Instance.GetLocalPlayer();
                    if (localplayer != null) {
                        Game.Instance.EndGame(localplayer.team, false);
                    } else {
                        Game.Instance.EndGame(Team.Allied, false);
                    }
                }
                
                Hide();
            }

            Main.Instance.MessageBox.Close();
        });
        Main.Instance.MessageBox.SetActionOnButton("btncancel", "Cancel", delegate()
        {
            Main.Instance.MessageBox.Close();

        });
    }

    /// <summary>
    /// iTween callback: the overlay takes a directly and the icons take twice it, so a = 0.5 gives
    /// overlay 0.5 and fully opaque icons.
    /// </summary>
    private void UpdateAlpha(float a)
    {
		greyoverlay.alpha = a;
        icons.alpha = a * 2;
    }

	private void Update()
	{
        // Only the buttons follow the tweened transform; the overlay and icons stay in place and
        // only fade.
        menu.SetPosition(gameObject.transform.position.x, gameObject.transform.position.y);
	}

	/*
	 * 		Touches
	 */

	public bool HandleSingleTouchBegan(FTouch touch)
	{
		// Returning true claims every touch begun while the menu is registered, so it does not
		// reach what lies underneath.
		return true;
	}


    public void HandleSingleTouchMoved(FTouch touch) { }

    public void HandleSingleTouchEnded(FTouch touch) { }

	public void HandleSingleTouchCanceled (FTouch touch)
	{

	}

	public int touchPriority
	{
		get
		{
			// The menu's touch priority follows the container's depth.
			return container.depth;
		}
	}

    #region InputController

    /// <summary>
    /// Subscribed in Show and detached in Hide. A stick past 0.8 moves focus only once the repeat
    /// timer has run out, while arrow keys and the listed joystick buttons act on each press. The
    /// horizontal and vertical checks are independent, so one frame can move focus twice.
    /// </summary>
    protected void OnUpdateInputs(float dt)
    {
        if (focuslist.Count == 0)
        {
            return;
        }

        if (cursortimer > 0.0f)
        {
            cursortimer -= dt;
        }

        float x = Input.GetAxis("Horizontal");
        float y = Input.GetAxis("Vertical");

        if ((x > 0.8f && cursortimer <= 0.0f) 
            || Input.GetKeyDown(KeyCode.JoystickButton9) 
            || Input.GetKeyDown(KeyCode.RightArrow))
        {
            cursortimer = scrolldelay;
            FSoundManager.PlaySound("Click");
            FocusOff(focuslist[focusindex]);
            // Right moves focus forwards, wrapping from the last item to the first, e.g. index 2
            // becomes 0.
            focusindex = (focusindex + 1) % focuslist.Count;
            FocusOn(focuslist[focusindex]);
        }
        else if ((x < -0.8f && cursortimer <= 0.0f) 
            || Input.GetKeyDown(KeyCode.JoystickButton11) 
            || Input.GetKeyDown(KeyCode.LeftArrow))
        {
            cursortimer = scrolldelay;
            FSoundManager.PlaySound("Click");
            FocusOff(focuslist[focusindex]);
            // Left moves focus backwards, wrapping from the first item to the last, e.g. with
            // three items index 0 becomes 2.
            focusindex = (focusindex - 1 < 0 ? focuslist.Count - 1 : focusindex - 1) % focuslist.Count;
            FocusOn(focuslist[focusindex]);
        }

        if ((y > 0.8f && cursortimer <= 0.0f) 
            || Input.GetKeyDown(KeyCode.JoystickButton8) 
            || Input.GetKeyDown(KeyCode.UpArrow))
        {
            cursortimer = scrolldelay;
            FSoundManager.PlaySound("Click");
            FocusOff(focuslist[focusindex]);
            // Up mirrors left and down mirrors right, matching the top-to-bottom order of
            // focuslist.
            focusindex = (focusindex - 1 < 0 ? focuslist.Count - 1 : focusindex - 1) % focuslist.Count;
            FocusOn(focuslist[focusindex]);
        }
        else if ((y < -0.8f && cursortimer <= 0.0f) 
            || Input.GetKeyDown(KeyCode.JoystickButton10)
            || Input.GetKeyDown(KeyCode.DownArrow))
        {
            cursortimer = scrolldelay;
            FSoundManager.PlaySound("Click");
            FocusOff(focuslist[focusindex]);
            focusindex = (focusindex + 1) % focuslist.Count;
            FocusOn(focuslist[focusindex]);
        }

        // Any of the confirm buttons or the Y key presses the focused entry; joystick button 1
        // raises the back event, which Show routes to Continue.
        if (Input.GetKeyDown(KeyCode.JoystickButton0) || Input.GetKeyDown(KeyCode.JoystickButton2) || Input.GetKeyDown(KeyCode.JoystickButton3) || Input.GetKeyDown(KeyCode.Y))
        {
            TriggerFocusedObject(focuslist[focusindex]);
        }

        if (Input.GetKeyDown(KeyCode.JoystickButton1))
        {
            EventManager.Instance.Back();
        }

    }

    private void FocusOn(object o)
    {
        // Compares exact runtime types, so a subclass of a listed type matches no branch.
        // StdButtons and sprite GameObjects grow to scale 1.1; a plain FButton instead gets an
        // emulated touch at its origin. A GameObject without a plain sprite component uses its
        // animated sprite component.
        if (o.GetType() == typeof(StdButton))
        {
            StdButton button = o as StdButton;
            button.scale = 1.1f;
        }
        else if (o.GetType() == typeof(FButton))
        {
            FButton button = o as FButton;
            Futile.touchManager.EmulateTouch(button.LocalToScreen(Vector2.zero));
        }
        else if (o.GetType() == typeof(GameObject))
        {
            GameObject go = o as GameObject;
            FSpriteComponent spritecomponent = go.GetComponent<FSpriteComponent>();
            if (spritecomponent == null)
            {
                FAnimatedSpriteComponent animatedcomponent = go.GetComponent<FAnimatedSpriteComponent>();
                animatedcomponent.Sprite.scale = 1.1f;
            }
            else
            {
                spritecomponent.Sprite.scale = 1.1f;
            }
        }
    }

    private void FocusOff(object o)
    {
        // Restores scale 1.0 using the same exact type checks as FocusOn.
        if (o.GetType() == typeof(StdButton))
        {
            StdButton button = o as StdButton;
            button.scale = 1.0f;
        }
        else if (o.GetType() == typeof(FButton))
        {
            FButton button = o as FButton;
            button.scale = 1.0f;
        }
        else if (o.GetType() == typeof(GameObject))
        {
            GameObject go = o as GameObject;
            FSpriteComponent spritecomponent = go.GetComponent<FSpriteComponent>();
            if (spritecomponent == null)
            {
                FAnimatedSpriteComponent animatedcomponent = go.GetComponent<FAnimatedSpriteComponent>();
                animatedcomponent.Sprite.scale = 1.0f;
            }
            else
            {
                spritecomponent.Sprite.scale = 1.0f;
            }
        }
    }

    private void TriggerFocusedObject(object o)
    {
        // Presses the entry by emulating a touch: at the node's local origin converted to screen
        // space for buttons, and at the transform position for GameObjects.
        if (o.GetType() == typeof(StdButton))
        {
            StdButton button = o as StdButton;
            Futile.touchManager.EmulateTouch(button.LocalToScreen(Vector2.zero));
        }
        else if (o.GetType() == typeof(FButton))
        {
            FButton button = o as FButton;
            Futile.touchManager.EmulateTouch(button.LocalToScreen(Vector2.zero));
        }
        else if (o.GetType() == typeof(GameObject))
        {
            GameObject go = o as GameObject;
            Futile.touchManager.EmulateTouch(go.transform.position);
        }
    }

    #endregion
}
