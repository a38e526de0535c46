/*
 * Builds and runs the game's main menu, a page with a dropping logo, a column of navigation
 * buttons and two rows of small icons along the bottom edge. The constructor creates and places
 * every element, wires each release handler and fills focuslist in navigation order.
 * HandleAddedToStage runs each time the page is shown. It refreshes the mute crosses and the
 * multiplayer lock, replays the logo animation, hooks the back event to quitting and may show a
 * rating prompt. HandleRemovedFromStage unhooks the back event, so each showing subscribes exactly
 * once.
 */
using System;
using UnityEngine;

public class MainMenuPage:MenuPage {
	#region declarations
	protected FButton musicicon,soundicon,feedbackicon,settingsicon;
	protected FSprite musiciconoff,soundiconoff, lockicon;
	protected FDFontLabel versionlabel;
	protected StdButton  btncampaign,btnmultiplayer,btncredits,btnmapeditor;
	protected GameObject gamelogo;
	#endregion

    /// <summary>
    /// Constructor of the Page.
    /// </summary>
	public MainMenuPage():base() {

		gamelogo = EntityFactory.CreateSpriteGameObject(Main.Instance.gameObject,this,"frontwarslogo.png",new Vector2(Futile.screen.halfWidth,Futile.screen.height));

        // The logo's pixel height is the top offset for the button column, so the buttons start
        // just below the logo whatever its size.
        float logoheight = Futile.atlasManager.GetElementWithName("frontwarslogo.png").sourcePixelSize.y;
        float inset = 0;
        // Horizontal inset used when the screen is wider than the splash background, so the bottom
        // icons line up with the background's edges rather than the screen's. Example: screen 1280
        // and background 1024 gives inset = 128.
        if(Futile.screen.width > Main.Instance.Splashbg.width) {
            inset = (Futile.screen.width - Main.Instance.Splashbg.width) / 2;
        }
        lockicon = new FSprite("lockicon.png");
        lockicon.scale = 0.5f;

        btncampaign = new StdButton(Language.Get("Campaign"));
        btnmultiplayer = new StdButton(Language.Get("MultiPlayer"));
        btncredits = new StdButton(Language.Get("Credits"));
        btnmapeditor = new StdButton(Language.Get("Map Editor"));

        btncampaign.SignalRelease += (FButton button) => 
        {
            Main.Instance.GoToPage(Main.Instance.Campaignpage,PageTransitionType.Immediate);
        };

        btnmultiplayer.SignalRelease+=OnMultiplayerClick;


        btncredits.SignalRelease += (FButton button) =>
        {
            Main.Instance.GoToPage(new CreditsPage(), PageTransitionType.Immediate);
        };

        btnmapeditor.SignalRelease += OnMapEditorClick;
       

		// Buttons are spaced by 1.1 times the campaign button's height. For a height of 80 they
		// sit 0, 88, 176 and 264 pixels below the logo.
		btncampaign.SetPosition(Futile.screen.halfWidth,Futile.screen.height-logoheight);
		btnmultiplayer.SetPosition(Futile.screen.halfWidth,Futile.screen.height-logoheight-btncampaign.GetHeight()*1.1f);
		btncredits.SetPosition(Futile.screen.halfWidth,Futile.screen.height-logoheight-btncampaign.GetHeight()*2.2f);
        // The map editor button is positioned even when it is not added below. It appears on
        // screen and in focus navigation only when Data.mapeditor is set.
        btnmapeditor.SetPosition(Futile.screen.halfWidth, Futile.screen.height - logoheight - btncampaign.GetHeight() * 3.3f);


		AddChild(btncampaign);
		AddChild(btnmultiplayer);
		AddChild(btncredits);
        // The focuslist order is the order used for focus navigation: the menu buttons first, then
        // the bottom icons.
        focuslist.Add(btncampaign);
        focuslist.Add(btnmultiplayer);
        focuslist.Add(btncredits);

        if(Data.mapeditor) {
            AddChild(btnmapeditor);
            focuslist.Add(btnmapeditor);
        }

		settingsicon = new FButton("settingsicon.png");
		musicicon = new FButton("musicicon.png");
        // The cross sprites are children of their icons, so they move with them. They are shown
        // while the matching channel is muted.
        musiciconoff = new FSprite("crossicon.png");
        soundicon = new FButton("soundicon.png");
        soundiconoff = new FSprite("crossicon.png");

        musicicon.AddChild(musiciconoff);
        soundicon.AddChild(soundiconoff);

        musicicon.SignalRelease += _b =>
        {
            MusicManager.Instance.isMuted = !MusicManager.Instance.isMuted;
            musiciconoff.isVisible = MusicManager.Instance.isMuted;
        };

        soundicon.SignalRelease += _b =>
        {
            FSoundManager.isMuted = !FSoundManager.isMuted;
            soundiconoff.isVisible = FSoundManager.isMuted;
        };

		settingsicon.SignalRelease += _b => 
		{

            // Each click creates a fresh Settings object, and the OK handler destroys it, so no
            // popup objects build up across repeated openings.
            var settingsgo = Main.Instance.gameObject.CreateChild("Settings");
            var popup = settingsgo.AddComponent<OptionPopup>();
            popup.OnOk = () =>
            {
                popup.Close();
                UnityEngine.Object.Destroy(settingsgo);
            };
            popup.Show();
		};

        FButton facebook = new FButton("facebook-icon.png");
        // The left icons are placed from the left edge, using facebook width w and twitter width
        // t. With w = t = 64 and no inset, facebook, twitter, googleplus and settings land at x
        // 64, 153.6, 243.2 and 332.8.
        facebook.x = inset + facebook.sprite.width;
        facebook.y = facebook.sprite.height;
        AddChild(facebook);
        facebook.SignalRelease += (FButton b) =>
        {
            FSoundManager.PlaySound("Click");
            // The links open through coroutines on Main started by name, so the named methods must
            // exist on that component.
            Main.Instance.StartCoroutine("OpenFacebookPage");
        };
        FButton twitter = new FButton("twitter-icon.png");
        twitter.x = inset + (facebook.sprite.width) * 1.4f + twitter.sprite.width;
        twitter.y = facebook.sprite.height;
        AddChild(twitter);
        twitter.SignalRelease += (FButton b) =>
        {
            FSoundManager.PlaySound("Click");
            Main.Instance.StartCoroutine("OpenTwitterPage");
        };
        FButton googleplus = new FButton("googleplus-icon.png");
        googleplus.x = inset + (facebook.sprite.width) * 2.8f + twitter.sprite.width;
        googleplus.y = facebook.sprite.height;
        AddChild(googleplus);
        googleplus.SignalRelease += (FButton b) =>
        {
            FSoundManager.PlaySound("Click");
            Main.Instance.StartCoroutine("OpenGooglePlusPage");
        };
        settingsicon.x = inset + (facebook.sprite.width) * 4.2f + twitter.sprite.width;
        settingsicon.y = facebook.sprite.height;
        AddChild(settingsicon);

        // The music and sound icons, and the language button further down, are laid out from the
        // right edge, mirroring the left-hand icons and using the same inset.
        musicicon.x = Futile.screen.width - facebook.sprite.width - inset;
        musicicon.y = facebook.sprite.height;
        soundicon.x = Futile.screen.width - (facebook.sprite.width * 1.4f + twitter.sprite.width) - inset;
        soundicon.y = facebook.sprite.height;
        AddChild(musicicon);
        AddChild(soundicon);

        // The label shows the current language's name after a leading space, drawn over the
        // language icon.
        StdButton langbtn = new StdButton(" " + Language.CurrentLanguage().ToString(), "lang-icon.png", "lang-icon.png", Main.Instance.MainFont, new Color(0.96862745f, 0.79607844f, 0.51764706f), 32);
        langbtn.x = Futile.screen.width - (facebook.sprite.width * 3.2f + twitter.sprite.width) - inset;
        langbtn.y = facebook.sprite.height;
        langbtn.label.alignment = FLabelAlignment.Center;
        langbtn.alpha = 0.8f;
        AddChild(langbtn);
        langbtn.SignalRelease += _b =>
        {
            // The dynamic font is loaded before the language page opens.
            FDynamicFont.LoadDynamicFont("tetsubingothic");
            Main.Instance.GoToPage(new LanguagePage(), PageTransitionType.Immediate);
        };

        // The crosses are set here so they start out correct. They are set again on every showing,
        // because the mute state can change while the page is away.
        musiciconoff.isVisible = MusicManager.Instance.isMuted;
        soundiconoff.isVisible = FSoundManager.isMuted;
        focuslist.Add(langbtn);
        
        focuslist.Add(soundicon);
        focuslist.Add(musicicon);
        
        focuslist.Add(facebook);
        focuslist.Add(twitter);
        focuslist.Add(googleplus);
	}

    /// <summary>
    /// Called when map editor button clicked
    /// </summary>
    /// <param name="b"></param>
    void OnMapEditorClick(FButton b)
    {
        Main.Instance.GoToPage(new CustomMapPage(), PageTransitionType.Immediate);
    }

    /// <summary>
    /// called when multiplayer button is clicked
    /// </summary>
    /// <param name="b">the Multiplayer button</param>
    void OnMultiplayerClick(FButton b)
    {
        if (Data.free_limited)
        {
            // In the limited free mode the multiplayer button never navigates. It only offers an
            // unlock dialog, whose OK button calls UnlockPremiumContent and then closes the box.
            Main.Instance.MessageBox.Show("stdmessagebox", 700, 480);
            Main.Instance.MessageBox.SetText("txt", Language.Get("unlockpremiumcontent2"));
            Main.Instance.MessageBox.SetActionOnButton("btnok", Language.Get("Unlock"), () =>
            {
                Main.Instance.UnlockPremiumContent();
                Main.Instance.MessageBox.Close();
            });
            Main.Instance.MessageBox.SetActionOnButton("btncancel", Language.Get("Cancel"), () =>
            {
                Main.Instance.MessageBox.Close();
            });
        }
        else
        {
            if (!Main.Instance.Verified && ! Data.free_limited) {
                    // A receipt check runs when the purchase is not yet verified. Navigation then
                    // happens only if Verified is true once that call returns.
                    Main.Instance.CheckReceipt();
            }
            if (Main.Instance.Verified) {
                // Multiplayer and campaign reuse page instances held by Main, while credits, map
                // editor and language pages are created anew on each click.
                Main.Instance.GoToPage(Main.Instance.Multiplayerpage, PageTransitionType.Immediate);
            }
        }
    }

    /// <summary>
    /// Called when application is requested to quit
    /// </summary>
    protected void ApplicationQuit() 
    {
        Application.Quit();
    }

    /// <summary>
    /// Called when Page is added to the stage.
    /// </summary>
    public override void HandleAddedToStage()
    {
        musiciconoff.isVisible = MusicManager.Instance.isMuted;
        soundiconoff.isVisible = FSoundManager.isMuted;
        base.HandleAddedToStage();
        MusicManager.Instance.PlayMusic(MusicManager.Instance.MenuMusic, 0.5f, true);

        // The logo is moved above the screen, and any running tween on it is stopped, so every
        // showing replays the bounce drop from the top.
        gamelogo.transform.position = new Vector3(Futile.screen.halfWidth, Futile.screen.height * 2, 0);
        iTween.Stop(gamelogo);
        iTween.MoveTo(gamelogo, iTween.Hash("position", new Vector3(Futile.screen.halfWidth, Futile.screen.height - 120f*Main.Instance.SpriteScale, 0), "easetype", iTween.EaseType.easeOutBounce));

        // Back quits the application only while this page is on stage. The matching removal in
        // HandleRemovedFromStage keeps repeated showings from stacking handlers.
        EventManager.Instance.OnBack += this.ApplicationQuit;

        // The lock is removed first so that re-showing the page never adds it twice. It is then
        // re-added only in the limited free mode.
        btnmultiplayer.RemoveChild(lockicon);
        if (Data.free_limited)
        {
            btnmultiplayer.AddChild(lockicon);
        }

        int ratecount = PlayerPrefs.GetInt("ratecount", 1);
        // The rating prompt appears once the "launch" value reaches five times "ratecount". With
        // ratecount 1 it shows at 5. Showing resets launch to 0, and Cancel raises ratecount to 2,
        // so the next prompt needs 10. OK sets launch to -1 and ratecount to 99, which pushes any
        // further prompt to 495.
        if(PlayerPrefs.GetInt("launch", 0) >= ratecount * 5) {
            PlayerPrefs.SetInt("launch", 0);
            PlayerPrefs.Save();
            Main.Instance.MessageBox.Show("stdmessagebox", 600, 400);
            Main.Instance.MessageBox.SetText("txt", Language.Get("ratetext"));
            Main.Instance.MessageBox.SetActionOnButton("btnok", Language.Get("Ok"),()=>
            {
                Main.Instance.MessageBox.Close();
                Main.Instance.StartCoroutine("OpenPSMPage");
                PlayerPrefs.SetInt("launch", -1);
                PlayerPrefs.SetInt("ratecount", 99);
                PlayerPrefs.Save();
            });
            Main.Instance.MessageBox.SetActionOnButton("btncancel", Language.Get("Cancel"), () =>
            {
                PlayerPrefs.SetInt("ratecount", ratecount + 1);
                PlayerPrefs.Save();
                Main.Instance.MessageBox.Close();
            });
        }

    }

    /// <summary>
    /// Called when Page is removed from Stage.
    /// </summary>
    public override void HandleRemovedFromStage()
    {

        EventManager.Instance.OnBack -= this.ApplicationQuit;

        base.HandleRemovedFromStage();
    }
}
