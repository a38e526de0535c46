/*
 * Builds and runs the popup shown when a game ends. It has a dimmed full-screen overlay and a
 * sliced background panel. On top sits a window with a victory or defeat title, turn and unit-loss
 * labels, three stars, a two-row ranking table, an Ok button and a Game Center challenge button.
 * The constructor lays everything out once; Show fills it for one game, picks the
 * campaign/tutorial star view or the multiplayer ranking view, and schedules star reveals and the
 * buttons through EventManager.InvokeInTime. Being added to the stage hooks touches, back events
 * and, with Data.padcontroller set, per-frame gamepad polling over focuslist; removal unhooks
 * them, and Close detaches the menu and runs the stored close action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// <summary>
/// Represents the User Interface (UI) for the end of a game. 
/// </summary>
public class EndGameMenu : FContainer, FSingleTouchableInterface, FCapturedTouchableInterface
{
	/// <summary>
	/// Groups all content except the overlay and background, and is added after them at the end of
	/// the constructor so it sits above them.
	/// </summary>
	protected FContainer window = new FContainer();
    /// <summary>
    /// Holds the ranking header and per-player rows; Show hides it for campaign and tutorial games
    /// and shows it otherwise.
    /// </summary>
    protected FContainer rankswindow = new FContainer();
    protected FSliceSprite background;
	protected FDFontLabel banklabel;
	protected StdButton btnok;
    protected FButton btnGamecenter;
	protected FSprite overlay;

	/// <summary>
	/// Set by each Show call and cleared by Close right after invoking it, so one Show leads to at
	/// most one callback.
	/// </summary>
	protected Action onclose;

	protected FDFontLabel labelvictory;
	protected FDFontLabel turnstaken;
	protected FDFontLabel unitslost;
	/// <summary>
	/// Exactly three stars are built in the constructor, and Show indexes them 0 to 2.
	/// </summary>
	protected List<FSprite> stars = new List<FSprite>();
    /// <summary>
    /// playernames, playerpoints and playerranks are parallel lists with two entries each, where
    /// index i is one table row.
    /// </summary>
    protected List<FDFontLabel> playernames = new List<FDFontLabel>();
    protected List<FDFontLabel> playerpoints = new List<FDFontLabel>();
    protected List<FDFontLabel> playerranks = new List<FDFontLabel>();

	/// <summary>
	/// Index into focuslist of the element the gamepad highlights; Show does not reset it.
	/// </summary>
	protected int focusindex;
	/// <summary>
	/// Entries are StdButton, FButton or GameObject; FocusOn, FocusOff and TriggerFocusedObject
	/// branch on the exact runtime type.
	/// </summary>
	protected List<object> focuslist = new List<object>();
    protected float cursortimer; //timer for gamepad control scrolling
    /// <summary>
    /// Seconds between repeated moves while a stick is held past 0.8; arrow keys and joystick d-pad
    /// buttons ignore this delay.
    /// </summary>
    protected float scrolldelay = 0.15f;

    public EndGameMenu()
	{
		// Sized 20 units larger than the screen in each dimension and drawn at half alpha to dim
		// whatever lies behind the menu.
		overlay = new FSprite("bgblack.png");
		overlay.x = -10; overlay.y = -10;
		overlay.width = Futile.screen.width + 20;
		overlay.height = Futile.screen.height + 20;
		overlay.alpha = 0.5f;
		AddChild(overlay);

        // Upper bound for vertical offsets: Mathf.Min pulls the ribbon, title and buttons inward
        // on short screens. With halfHeight 300 and SpriteScale 1, top is 260, so the ribbon lands
        // at min(280, 260) = 260.
        var top = Futile.screen.halfHeight - 40 * Main.Instance.SpriteScale;

		// Height is capped at the screen height; at scale 1 on a 540-high screen it is 540 instead
		// of 620. The four 50s are the slice insets.
		background = new FSliceSprite("slice1.png", 800 * Main.Instance.SpriteScale, Mathf.Min(620 * Main.Instance.SpriteScale, Futile.screen.height), 50, 50, 50, 50);
		AddChild(background);

		FSprite ribbon = new FSprite("ribbon.png");
		ribbon.x = 0;
		ribbon.y = Mathf.Min(280 * Main.Instance.SpriteScale, top);
		window.AddChild(ribbon);

		//Init buttons...
		btnok = new StdButton("Ok");
		btnok.x = -150 * Main.Instance.SpriteScale;
		// Mirrors the ribbon's capped offset below the centre.
		btnok.y = -Mathf.Min(250 * Main.Instance.SpriteScale, top);
		window.AddChild(btnok);
		btnok.SignalRelease += delegate(FButton button)
		{
			Close();
		};

		btnGamecenter = new FButton("btnGcNormal.png", "btnGcClicked.png", "Click");
        btnGamecenter.x = 150 * Main.Instance.SpriteScale;
		btnGamecenter.y = -Mathf.Min(250 * Main.Instance.SpriteScale, top);
        window.AddChild(btnGamecenter);
        btnGamecenter.SignalRelease += Challenge;

		// The text set here is replaced by Show with the victory or defeat wording.
		labelvictory = new FDFontLabel(Main.Instance.MainFont, Language.Get("Victory").ToUpper() + "!", 64 * Main.Instance.FontScale);
		labelvictory.SetPosition(0, Mathf.Min(275 * Main.Instance.SpriteScale, top)); 
		window.AddChild(labelvictory);

        turnstaken = new FDFontLabel(Main.Instance.MainFont, Language.Get("Turns taken").ToUpper() + ":", 32*Main.Instance.FontScale);
		turnstaken.SetPosition(0, 180 * Main.Instance.SpriteScale);
		window.AddChild(turnstaken);
        unitslost = new FDFontLabel(Main.Instance.MainFont, Language.Get("Units lost").ToUpper() + ":", 32*Main.Instance.FontScale);
		unitslost.SetPosition(0, 140 * Main.Instance.SpriteScale);
		window.AddChild(unitslost);

        //SCORES
        for (int i = 0; i < 3; i++)
        {
            // Star i sits at x = (-150 + 150i) scaled, so -150, 0 and 150 at scale 1, and every
            // star starts empty.
            FSprite star = new FSprite("armystarempty.png");
            star.x = (-150 + i * 150) * Main.Instance.SpriteScale;
            star.y = -50 * Main.Instance.SpriteScale;
            stars.Add(star);
            window.AddChild(star);
        }

        //RANKS
        //Header
        FDFontLabel namelegend = new FDFontLabel(Main.Instance.MainFont, Language.Get("PLAYER NAME"), 32 * Main.Instance.FontScale);
        namelegend.alignment = FLabelAlignment.Center;
        namelegend.x = -250 * Main.Instance.SpriteScale;
        namelegend.y = 40 * Main.Instance.SpriteScale;
        FDFontLabel scorelegend = new FDFontLabel(Main.Instance.MainFont, Language.Get("POINTS"), 32 * Main.Instance.FontScale);
        scorelegend.alignment = FLabelAlignment.Left;
        scorelegend.x = 50 * Main.Instance.SpriteScale;
        scorelegend.y = namelegend.y;
        FDFontLabel ranklegend = new FDFontLabel(Main.Instance.MainFont, Language.Get("RANK"), 32 * Main.Instance.FontScale);
        ranklegend.alignment = FLabelAlignment.Left;
        ranklegend.x = 150 * Main.Instance.SpriteScale;
        ranklegend.y = namelegend.y;
        rankswindow.AddChild(namelegend);
        rankswindow.AddChild(scorelegend);
        rankswindow.AddChild(ranklegend);

        for (int i = 0; i < 2; i++)
        {
            // Row i sits at y = 40 - (i + 1) * 40 scaled, so 0 and -40, below the header at 40.
            // The placeholder texts are overwritten by Show.
            FDFontLabel playerlegend = new FDFontLabel(Main.Instance.MainFont, "PLAYER NAME", 32 * Main.Instance.FontScale);
            playerlegend.alignment = FLabelAlignment.Center;
            playerlegend.x = -250 * Main.Instance.SpriteScale;
            playerlegend.y = (40 - (i + 1) * 40) * Main.Instance.SpriteScale;
            FDFontLabel points = new FDFontLabel(Main.Instance.MainFont, "POINTS", 32 * Main.Instance.FontScale);
            points.alignment = FLabelAlignment.Left;
            points.x = 50 * Main.Instance.SpriteScale;
            points.y = playerlegend.y;
            FDFontLabel rank = new FDFontLabel(Main.Instance.MainFont, "RANK", 32 * Main.Instance.FontScale);
            rank.alignment = FLabelAlignment.Left;
            rank.x = 150 * Main.Instance.SpriteScale;
            rank.y = playerlegend.y;
            rankswindow.AddChild(playerlegend);
            rankswindow.AddChild(points);
            rankswindow.AddChild(rank);
            playernames.Add(playerlegend);
            playerpoints.Add(points);
            playerranks.Add(rank);
        }
        
        //Add rank element to window
        window.AddChild(rankswindow);



		AddChild(window);
	}

	/// <summary>
	/// Close the menu.
	/// </summary>
	void Close()
	{
		// Detaches before invoking the callback, so the removal handler has unhooked input before
		// the close action runs.
		RemoveFromContainer();
		if(onclose != null)
		{
			onclose.Invoke();
			onclose=null;
		}
	}

	void Challenge(FButton b)
	{
		// Without an authenticated profile the button release does nothing.
		if(Main.Instance.Profile.IsGamecenterAuthenticated)
		{
			GameCenterManager.Instance.IssueChallengeWithLastScore();
		}
	}
    /// <summary>
    /// Shows the window
    /// </summary>
    public void Show(GameInfo gameinfos, bool defeat, Action closeaction)
    {
        this.onclose = closeaction;

        MusicManager.Instance.StopMusic();
		// Delay in seconds before the buttons appear. It starts at 1 and grows by 0.5 per filled
		// star; a won Normal campaign fills stars at 1.0 and 1.5 and shows the buttons at 2.0.
		float timetoshowbtnok = 1;

        // Turn count and unit losses come from Game.Instance, not from the gameinfos argument;
        // losses are those of the current player.
        turnstaken.text = Language.Get("Turns taken") + ": " + Game.Instance.Gameinfos.turns.Count;

        unitslost.text = Language.Get("Units lost") + ": " + Game.Instance.GetCurrentPlayer().unitlost;

        if(gameinfos.gametype == GameType.Campaign || gameinfos.gametype == GameType.Tutorial)
        { //Campaign Screen

            int nbstarvisible = 0;
            // Both labels are set to white through one FLabel variable.
            FLabel lblsrc = turnstaken; lblsrc.color = Color.white;
            lblsrc = unitslost; lblsrc.color = Color.white;
            if (gameinfos.gametype == GameType.Campaign)
            {
                if (!defeat)
                {
                    // On a win the star count follows difficulty, with Normal and any unlisted
                    // value giving 2. On a defeat it stays 0 and the mission is reported as not
                    // won.
                    nbstarvisible = 1;
                    switch (gameinfos.difficulty)
                    {
                        case Difficulty.DifficultyEasy:
                            nbstarvisible = 1;
                            break;
                        case Difficulty.DifficultyNormal:
                        default:
                            nbstarvisible = 2;
                            break;
                        case Difficulty.DifficultyHard:
                            nbstarvisible = 3;
                            break;
                    }
                }
                // The mission result and star count are reported immediately, before the star
                // animation plays.
                Main.Instance.Campaignpage.CompleteCurrentMission(!defeat, nbstarvisible);
            }
            else nbstarvisible = 3;
            // Tutorials skip the difficulty logic and always fill all three stars. Stars beyond
            // the count are reset to the empty image, so a reused menu does not keep earlier
            // fills.
            for (int i = 0; i < 3; i++)
            {
                FSprite star = stars[i];
                star.isVisible = true;
                if (i < nbstarvisible)
                {
                    // Copies the loop counter, because the delayed delegate would otherwise
                    // capture the single shared variable and see 3 when it runs.
                    int index = i;
                    EventManager.Instance.InvokeInTime(timetoshowbtnok, delegate()
                    {
                        FSoundManager.PlaySound("star" + (index + 1));
                        star.ChangeElement("armystarfull.png");
                    });
                    timetoshowbtnok += 0.5f;
                    
                }
                else star.ChangeElement("armystarempty.png");
            }
            rankswindow.isVisible = false;
        }
        else
        { //Multiplayer games
            //Stars
            for (int i = 0; i < 3; i++)
            {
                stars[i].isVisible = false;
            }
            //Ranks
            rankswindow.isVisible = true;
            //Players
            for (int i = 0; i < Game.Instance.Players.Count; i++)
            {
                // Each players entry is read as a string-keyed dictionary, taking the score from
                // "newscore" and the rank from "rank", with 0 passed as the default.
                Dictionary<string, object> player = gameinfos.players[i] as Dictionary<string, object>;
                playernames[i].text = Game.Instance.Players[i].name.Clamp(20, "...");
                playerpoints[i].text = player.GetFieldValue("newscore", 0).ToString();
                playerranks[i].text = player.GetFieldValue("rank", 0).ToString();
            }
        }
        if(defeat) labelvictory.text = Language.Get("Defeat") + "...";
        else labelvictory.text = Language.Get("Victory") + "!";
		// Both buttons stay hidden until the delayed callback below fires.
		btnok.isVisible = false;
        btnGamecenter.isVisible = false;
		EventManager.Instance.InvokeInTime(timetoshowbtnok, delegate()
		{
			FSoundManager.PlaySound("wardrums2");
			btnok.isVisible = true;
			// The challenge button appears only on iPhone for campaign games; Ok shifts left to
			// make room, and otherwise it is centred.
			if(Application.platform == RuntimePlatform.IPhonePlayer && gameinfos.gametype==GameType.Campaign)
			{//Show Challenge Button				
				btnok.x = -150 * Main.Instance.SpriteScale;
                btnGamecenter.isVisible = true;
                // This runs after Show has returned, so the button joins focuslist later than Ok.
                focuslist.Add(btnGamecenter);
			}
			else 
			{
				btnok.x = 0;
			}
		});

		// The focus list is rebuilt when Show is called, but btnGamecenter was just hidden above
		// and is only shown by the delayed callback, which adds it to the list. So at this point
		// the check below is false and only btnok goes into the list.
		focuslist.Clear();
		focuslist.Add(btnok);
        if (btnGamecenter.isVisible)
        {
            focuslist.Add(btnGamecenter);
        }
    }

    #region Inputs
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
            // Registers for single touches; HandleSingleTouchBegan returns true, so the menu
            // claims every touch it receives.
            Futile.touchManager.AddSingleTouchTarget(this);
            EventManager.Instance.OnBack += Close;
            if (Data.padcontroller)
            {

                EventManager.Instance.Update += OnUpdateInputs;
                // Requires Show to have filled focuslist before the menu reaches the stage; an
                // empty list has no entry at focusindex.
                FocusOn(focuslist[focusindex]);
            }
    }

    public override void HandleRemovedFromStage()
    {
        // Unsubscribing is harmless when OnUpdateInputs was never added, because removing an
        // absent delegate does nothing.
        EventManager.Instance.Update -= OnUpdateInputs;
        EventManager.Instance.OnBack -= Close;
        base.HandleRemovedFromStage();
        Futile.touchManager.RemoveSingleTouchTarget(this);
    }
    public bool HandleSingleTouchBegan(FTouch touch)
    {
        return true;
    }
    public void HandleSingleTouchMoved(FTouch touch)
    {
        return;
    }
    public void HandleSingleTouchEnded(FTouch touch)
    {
        return;
    }
    public void HandleSingleTouchCanceled(FTouch touch)
    {
        return;
    }
    /// <summary>
    /// Touch priority follows the display depth.
    /// </summary>
    public override int touchPriority { get { return _depth; } }

    protected void OnUpdateInputs(float dt)
    {
        if (focuslist.Count == 0) return;
        // cursortimer counts down by dt each frame. An axis move needs it at or below 0 and then
        // resets it to scrolldelay, so a held stick moves about once every 0.15 s.
        if (cursortimer > 0) cursortimer -= dt;
        #region Gamepad axis checking
        float axisH = Input.GetAxis("Horizontal");
        float axisV = Input.GetAxis("Vertical");

        //For vertical/horizontal, the timer is used to provide a scrolling effect without being too fast

        if(axisH > 0.8f && cursortimer <= 0 || Input.GetKeyDown(KeyCode.JoystickButton9) || Input.GetKeyDown(KeyCode.RightArrow))
        {//Right
            cursortimer = scrolldelay;
            FSoundManager.PlaySound("Click");
            FocusOff(focuslist[focusindex]);
            // Right steps to the previous entry, wrapping from 0 to the last; with two entries,
            // index 0 becomes 1.
            focusindex = ((focusindex - 1 < 0) ? focuslist.Count - 1 : focusindex - 1) % focuslist.Count;
            FocusOn(focuslist[focusindex]);
        }
        else if (axisH < -0.8f && cursortimer <= 0 || Input.GetKeyDown(KeyCode.JoystickButton11) || Input.GetKeyDown(KeyCode.LeftArrow))
        {//Left
            cursortimer = scrolldelay;
            FSoundManager.PlaySound("Click");
            FocusOff(focuslist[focusindex]);
            // Left steps forward and wraps with the modulo, so with two entries index 1 becomes (1
            // + 1) % 2 = 0.
            focusindex = (focusindex + 1) % focuslist.Count;
            FocusOn(focuslist[focusindex]);
        }
        // This check runs independently of the horizontal one. After a horizontal axis move resets
        // cursortimer, the vertical axis test fails in that frame, but arrow keys can still move
        // focus a second time.
        if (axisV > 0.8f && cursortimer <= 0 || Input.GetKeyDown(KeyCode.JoystickButton8) || Input.GetKeyDown(KeyCode.UpArrow))
        {//Up
            cursortimer = scrolldelay;
            FSoundManager.PlaySound("Click");
            FocusOff(focuslist[focusindex]);
            focusindex = ((focusindex - 1 < 0) ? focuslist.Count - 1 : focusindex - 1) % focuslist.Count;
            FocusOn(focuslist[focusindex]);
        }
        else if (axisV < -0.8f && cursortimer <= 0 || Input.GetKeyDown(KeyCode.JoystickButton10) || Input.GetKeyDown(KeyCode.DownArrow))
        {//Down
            cursortimer = scrolldelay;
            FSoundManager.PlaySound("Click");
            FocusOff(focuslist[focusindex]);
            focusindex = (focusindex + 1) % focuslist.Count;
            FocusOn(focuslist[focusindex]);
        }
        #endregion
        #region buttons
        // Joystick buttons 0, 2 and 3, or the Y key, activate the focused element.
        if (Input.GetKeyDown(KeyCode.JoystickButton0) || Input.GetKeyDown(KeyCode.JoystickButton2) || Input.GetKeyDown(KeyCode.JoystickButton3) || Input.GetKeyDown(KeyCode.Y))
        {
            TriggerFocusedObject(focuslist[focusindex]);
        }
        if (Input.GetKeyDown(KeyCode.JoystickButton1))
        {
            // Goes through EventManager, which reaches Close via the OnBack subscription made when
            // the menu was added.
            EventManager.Instance.Back();
        }


        #endregion

    }
    private void FocusOn(object o)
    {
        // Uses exact type equality, so subclasses of these types match none of the branches.
        if(o.GetType() == typeof(StdButton))
        {
            StdButton s = o as StdButton;
            s.scale = 1.1f;
        }
        else if(o.GetType() == typeof(FButton))
        {
            FButton b = o as FButton;
            // Focusing an FButton emulates a touch at its centre instead of scaling it.
            Futile.touchManager.EmulateTouch(b.LocalToScreen(Vector2.zero));
            
        }
        else if (o.GetType() == typeof(GameObject))
        {
            GameObject go = o as GameObject;
            FSpriteComponent spr = go.GetComponent<FSpriteComponent>();
            if (spr == null)
            {
                // A GameObject without an FSpriteComponent is expected to carry an
                // FAnimatedSpriteComponent.
                FAnimatedSpriteComponent spran = go.GetComponent<FAnimatedSpriteComponent>();
                spran.Sprite.scale = 1.1f;
            }
            else
            {
                spr.Sprite.scale = 1.1f;
            }
        }
    }
    private void FocusOff(object o)
    {
        if (o.GetType() == typeof(StdButton))
        {
            StdButton s = o as StdButton;
            s.scale = 1f;
        }
        else if (o.GetType() == typeof(FButton))
        {
            FButton b = o as FButton;
            b.scale = 1f;
        }
        else if (o.GetType() == typeof(GameObject))
        {
            GameObject go = o as GameObject;
            FSpriteComponent spr = go.GetComponent<FSpriteComponent>();
            if(spr == null)
            {
                FAnimatedSpriteComponent spran = go.GetComponent<FAnimatedSpriteComponent>();
                spran.Sprite.scale = 1f;
            }
            else{spr.Sprite.scale = 1f;}
        }
    }
    /// <summary>
    /// Activates the element by emulating a touch at its position: the converted screen point for
    /// buttons and transform.position for GameObjects.
    /// </summary>
    private void TriggerFocusedObject(object o)
    {
        if (o.GetType() == typeof(StdButton))
        {
            StdButton s = o as StdButton;
            Futile.touchManager.EmulateTouch(s.LocalToScreen(Vector2.zero));
        }
        else if (o.GetType() == typeof(FButton))
        {
            FButton b = o as FButton;
            Futile.touchManager.EmulateTouch(b.LocalToScreen(Vector2.zero));
        }
        else if (o.GetType() == typeof(GameObject))
        {
            GameObject go = o as GameObject;
            Futile.touchManager.EmulateTouch(go.transform.position);
        }
    }
    #endregion
}
