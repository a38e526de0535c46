/*
 * Runs the campaign screen: a draggable map of Europe with a checkmark on each completed mission
 * and a target on the next one, for either the allied or the axis campaign. HandleAddedToStage
 * reads the profile's "alliedcamp" or "axiscamp" dictionary to place these icons, and
 * HandleRemovedFromStage destroys them. Resetting or switching the campaign rebuilds the page by
 * calling the two, removal first. Touching an icon opens the classified file for that mission,
 * whose buttons call LaunchMission to start a new game or resume a stored one. RestartMission,
 * CompleteCurrentMission and SaveCurrentMission write back to the same dictionaries, relying on
 * the shared currentmission and selectedcampaign fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using FutileParticle;
using MiniJSON;

public class CampaignPage : InGamePage, FSingleTouchableInterface, FCapturedTouchableInterface
{
    /// <summary>
    /// Chooses which mission list, position table and profile dictionary the page works with;
    /// NumCampaigns is the count of the two values, not a campaign.
    /// </summary>
    public enum eCampaign
    {
        AlliedCampaign,
        AxisCampaign,
        NumCampaigns
    }

    /// <summary>
    /// Holds europemap and then the two icon containers, so mission icons move with the map
    /// whenever ScrollMove repositions this container.
    /// </summary>
    protected FContainer mapcontainer = new FContainer();
    /// <summary>
    /// Receives the single target icon for the next mission to play.
    /// </summary>
    protected FContainer targetscontainer = new FContainer();
    /// <summary>
    /// Receives one checkmark per completed mission; it is added after targetscontainer, so
    /// checkmarks draw above the target.
    /// </summary>
    protected FContainer checkedcontainer = new FContainer();
    protected MapHeader europmapheader;
    protected ClassifiedFile classifiedfile;
    /// <summary>
    /// One-based mission index; every lookup uses currentmission - 1 into missions or axismissions,
    /// depending on selectedcampaign.
    /// </summary>
    protected int currentmission;
    /// <summary>
    /// Serves as the loop counter of the migration and unlock scans in HandleAddedToStage.
    /// </summary>
    protected int unlockedmission;
    /// <summary>
    /// Collects every checkmark and target made in HandleAddedToStage, so HandleRemovedFromStage
    /// can destroy them and a rebuild does not stack duplicates.
    /// </summary>
    protected List<GameObject> missionicons = new List<GameObject>();

    /// <summary>
    /// Allied mission keys in play order, 26 of them; index minus one picks both the key here and
    /// its spot in missionpos, so the two must keep the same length. Each key also prefixes the
    /// "stars" and "save" entries in the profile.
    /// </summary>
    protected List<string> missions = new List<string>() {
        "allies_mission_01", "allies_mission_02", "allies_mission_03", "allies_mission_04", "allies_mission_05", "allies_mission_06", "sicile", "italie", "allies_mission_08", "allies_mission_09",
        "allies_mission_10", "crossroads", "allies_mission_12", "allies_mission_13", "allies_mission_14", "overlord", "paris", "provence", "allies_mission_18", "marketgarden",
        "allies_mission_20", "ardens", "allies_mission_22", "allies_mission_23", "eaglesnest", "berlin" };

    /// <summary>
    /// Axis mission keys in play order, 15 of them, paired by index with axismissionpos in the same
    /// way as the allied list.
    /// </summary>
    protected List<string> axismissions = new List<string>() { "axe_mission_01", "axe_mission_02", "axe_mission_03", "axe_mission_04", "axe_mission_05",
            "axe_mission_06", "axe_mission_07", "axe_mission_08", "axe_mission_09", "axe_mission_10",
            "axe_mission_11", "axe_mission_12", "axe_mission_13", "axe_mission_14", "axe_mission_15" };

    /// <summary>
    /// Icon offsets from the map sprite's position, in unscaled units; HandleAddedToStage
    /// multiplies them by Main.Instance.SpriteScale and subtracts EntityFactory.offset. The
    /// constructor derives yoffset from this table alone.
    /// </summary>
    protected Vector2[] missionpos = new Vector2[]
    {
        new Vector2(-220f, 155f),
        new Vector2(-220f, -110f),
        new Vector2(-100f, 145f),
        new Vector2(90f, -204f),
        new Vector2(25f, -234f),
        new Vector2(-170f, -140f),
        new Vector2(170f, -364),
        new Vector2(190, -284),
        new Vector2(150, -244),
        new Vector2(40, 205),
        new Vector2(90, 0),
        new Vector2(120, 28),
        new Vector2(-220, -45),
        new Vector2(-160, -295),
        new Vector2(10, -120),
        new Vector2(-185, 72),
        new Vector2(-121,38),
        new Vector2(-68,-170),
        new Vector2(100, -90),
        new Vector2(-23, 125),
        new Vector2(-180,-10),
        new Vector2(-30, 50),
        new Vector2(30, 30),
        new Vector2(30, 90),
        new Vector2(142, -28),
        new Vector2(122, 123)
    };

    /// <summary>
    /// Axis icon offsets, converted the same way as missionpos but not used when computing yoffset.
    /// </summary>
    protected Vector2[] axismissionpos = new Vector2[]
    {
        new Vector2(250,100),
        new Vector2(-45,75),
        new Vector2(-20,150),
        new Vector2(-75,120),
        new Vector2(122,220),
        new Vector2(-43,25),
        new Vector2(-150,120),
        new Vector2(355,-325),
        new Vector2(300,-335),
        new Vector2(-85,-175),
        new Vector2(-105,-15),
        new Vector2(130,-280),
        new Vector2(-160,-304),
        new Vector2(310,110),
        new Vector2(122f, 123f)
    };

    /// <summary>
    /// Vertical midpoint of the allied mission positions, used to pull the map down so the missions
    /// sit near the screen's vertical centre.
    /// </summary>
    protected float yoffset;

    protected StdButton btnback;
    protected StdButton btntuto;
    protected StdButton btnskirmish;
    protected StdButton btnresetcampaign;
    protected StdButton btnaxiscampaign;
    protected FSprite axislockicon;
    protected FSprite lockicon;
    protected FSprite europemap;
    /// <summary>
    /// Resting position of mapcontainer; ScrollMove clamps every drag to a band around it.
    /// </summary>
    protected Vector2 mappos;
    protected eCampaign selectedcampaign = eCampaign.AlliedCampaign;
    public static int FirstTutorial, AxisFirstTutorial;

    /// <summary>
    /// Screen position where the current drag began, stored by HandleSingleTouchBegan.
    /// </summary>
    private Vector2 touchpos;
    /// <summary>
    /// Container position at the end of the last completed drag; each move adds its travel to this
    /// value.
    /// </summary>
    private Vector2 scroll;

    public CampaignPage()
    {
        // lowesty starts at the screen height and highesty at 0, so highesty can never drop below 0
        // and lowesty can never exceed the screen height. With the allied values (lowest -364,
        // highest 205) the result is yoffset = (-364 + 205) / 2 = -79.5.
        float lowesty = Futile.screen.height;
        float highesty = 0f;
        foreach (Vector2 p in missionpos)
        {
            if (p.y > highesty)
            {
                highesty = p.y;
            }
            if (p.y < lowesty)
            {
                lowesty = p.y;
            }
        }

        yoffset = (lowesty + highesty) / 2f;
        // Two separate lock sprites are needed because each one is parented to a different button.
        lockicon = new FSprite("lockicon.png");
        axislockicon = new FSprite("lockicon.png");
        lockicon.scale = 0.5f;
        lockicon.anchorX = -0.5f;
        lockicon.alpha = .7f;
        axislockicon.scale = 0.5f;
        axislockicon.anchorX = -0.5f;
        axislockicon.alpha = .7f;

        europemap = new FSprite("europemap");
        // Example: with a half screen height of 384 and yoffset -79.5, the second value is 463.5;
        // a map 1200 tall gives 600, so the map centre is placed at y 463.5.
        mappos = new Vector2(Futile.screen.halfWidth, Mathf.Min(europemap.GetHeight() / 2f, Futile.screen.halfHeight - yoffset));
        mapcontainer.SetPosition(mappos);
        scroll = mappos;
        mapcontainer.AddChild(europemap);
        AddChild(mapcontainer);

        europmapheader = new MapHeader();
        // Subtracting the header's own size pins it to the top-right corner of the screen.
        europmapheader.x = Futile.screen.width - europmapheader.Width;
        europmapheader.y = Futile.screen.height - europmapheader.Height;
        AddChild(europmapheader);

        // On screens wider than the splash background, buttons shift right by half the difference
        // to line up with its left edge; for example, 1280 against 1024 gives 128.
        float uiOffset = 0f;
        if (Futile.screen.width > Main.Instance.Splashbg.width)
        {
            uiOffset = (Futile.screen.width - Main.Instance.Splashbg.width) / 2f;
        }

        btnback = new StdButton(Language.Get("Back"));
        btnback.SignalRelease += (button) => { this.OnBtnBack(); };
        btnback.SetPosition(uiOffset + btnback.GetWidth() / 2f, Futile.screen.height - btnback.GetHeight() / 2f);
        AddChild(btnback);

        btntuto = new StdButton(Language.Get("Tutorial"));
        btntuto.SignalRelease += OnBtnTuto;
        // Buttons stack downward from the top by multiples of a button height: 0.5, 2, 3.5, 5 and
        // 6.5.
        btntuto.SetPosition(uiOffset + btnback.GetWidth() / 2f, Futile.screen.height - btnback.GetHeight() * 2f);
        AddChild(btntuto);

        btnskirmish = new StdButton(Language.Get("Skirmish"));
        btnskirmish.SignalRelease += OnBtnSkirmish;
        btnskirmish.SetPosition(uiOffset + btnback.GetWidth() / 2f, Futile.screen.height - btnback.GetHeight() * 3.5f);
        AddChild(btnskirmish);

        btnresetcampaign = new StdButton(Language.Get("Restart"));
        btnresetcampaign.SignalRelease += OnBtnResetCampaign;
        btnresetcampaign.SetPosition(uiOffset + btnresetcampaign.GetWidth() / 2f, Futile.screen.height - btnresetcampaign.GetHeight() * 5f);
        AddChild(btnresetcampaign);

        // The label names the campaign this button switches to; OnBtnAxisCampaign swaps the text
        // on each toggle.
        btnaxiscampaign = new StdButton(Team.Axis.ToString());
        btnaxiscampaign.SignalRelease += OnBtnAxisCampaign;
        btnaxiscampaign.SetPosition(uiOffset + btnresetcampaign.GetWidth() / 2f, Futile.screen.height - btnresetcampaign.GetHeight() * 6.5f);
        AddChild(btnaxiscampaign);

        // Created here but not added to the page; OpenClassifiedFile adds it. Its container being
        // null is how HasFocus and OnBack tell that it is closed.
        classifiedfile = new ClassifiedFile();
        classifiedfile.SetPosition(Futile.screen.halfWidth, Futile.screen.halfHeight);

        // Added after europemap, so mission icons draw on top of the map.
        mapcontainer.AddChild(targetscontainer);
        mapcontainer.AddChild(checkedcontainer);
    }

    public int CurrentMission
    {
        get
        {
            return currentmission;
        }
    }

    public eCampaign SelectedCampaign
    {
        get
        {
            return selectedcampaign;
        }
    }

    public override bool HasFocus
    {
        // Reports no focus while the classified file is on screen.
        get
        {
            return classifiedfile.container == null;
        }
    }

    /// <summary>
    /// Handler for EventManager.OnBack, subscribed only while the page is on stage: the first press
    /// closes an open classified file, and the next one returns to the main menu.
    /// </summary>
    void OnBack()
    {
        if (classifiedfile.container != null)
        {
            classifiedfile.Close();
        }
        else
        {
            OnBtnBack();
        }
    }

    void OnBtnBack()
    {
        Main.Instance.GoToPage(Main.Instance.Mainmenupage, PageTransitionType.Immediate);
    }

    void OnBtnTuto(FButton button)
    {
        LaunchTutorial();
    }

    void OnBtnResetCampaign(FButton button)
    {
        // Asks for confirmation first; only the Ok action deletes anything.
        Main.Instance.MessageBox.Show("stdmessagebox", 600, 300);
        Main.Instance.MessageBox.SetText("txt", Language.Get("You are about to erase your campaign saved games, are you sure?"));
        Main.Instance.MessageBox.SetActionOnButton("btnok", Language.Get("Ok"), () =>
        {
            // Only the "alliedcamp" entry is removed. The rebuild that follows finds it missing,
            // runs the legacy conversion in HandleAddedToStage, and that stores a fresh dictionary
            // under the key.
            Main.Instance.Profile.Dictionary.Remove("alliedcamp");
            Main.Instance.Profile.Save();
            Main.Instance.MessageBox.Close();
            this.HandleRemovedFromStage();
            this.HandleAddedToStage();
        });
        Main.Instance.MessageBox.SetActionOnButton("btncancel", Language.Get("Cancel"), () => { Main.Instance.MessageBox.Close(); });
    }

    void OnBtnAxisCampaign(FButton b)
    {
        // A stored "ula" profile value replaces the Data.axiscampaignunlocked default, and the
        // campaign counts as locked only when both are false.
        bool axisul = Data.axiscampaignunlocked;
        if (Main.Instance.Profile.Dictionary.ContainsKey("ula"))
        {
            axisul = Main.Instance.Profile.Dictionary.GetFieldValue<bool>("ula");
        }

        // While locked, the button only offers the unlock dialog and returns without switching
        // campaigns.
        if (!axisul && !Data.axiscampaignunlocked)
        {
            Main.Instance.MessageBox.Show("stdmessagebox", 700, 480);
            Main.Instance.MessageBox.SetText("txt", Language.Get("newaxiscampaign"));
            Main.Instance.MessageBox.SetActionOnButton("btnok", Language.Get("Unlock"), () =>
            {
                Main.Instance.UnlockAxisCampaign();
                Main.Instance.MessageBox.Close();
            });
            Main.Instance.MessageBox.SetActionOnButton("btncancel", Language.Get("Cancel"), () => { Main.Instance.MessageBox.Close(); });

            return;
        }

        // Toggles between the two campaigns and relabels the button with the team it will switch
        // to next.
        if (selectedcampaign == eCampaign.AlliedCampaign)
        {
            selectedcampaign = eCampaign.AxisCampaign;
            btnaxiscampaign.label.text = Team.Allied.ToString();
        }
        else
        {
            selectedcampaign = eCampaign.AlliedCampaign;
            btnaxiscampaign.label.text = Team.Axis.ToString();
        }

        // Removal must come first: it destroys the old campaign's icons and unsubscribes OnBack,
        // so the following add does not subscribe twice or leave stale icons.
        HandleRemovedFromStage();
        HandleAddedToStage();
    }

    void OnBtnSkirmish(FButton button)
    {
        // When free_limited is set, skirmish is replaced by a premium-unlock offer.
        if (Data.free_limited)
        {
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
            // The map select page's callbacks are set before navigating to it: back returns here,
            // and picking a map starts a skirmish on it.
            Main.Instance.Mapselectpage.OnBack = (() => { Main.Instance.GoToPage(Main.Instance.Campaignpage, PageTransitionType.Immediate); });
            Main.Instance.Mapselectpage.OnMapSelected = ((string mapname) =>
            {
                Game.CreateGame("PlayerAI", mapname, GameType.Skirmish, null);
            });
            Main.Instance.GoToPage(Main.Instance.Mapselectpage, PageTransitionType.Immediate);
        }
    }

    /// <summary>
    /// mindex is one-based. A mission with an unfinished save resumes from it; one whose save is
    /// absent or already decided starts fresh at diff, on the team of the selected campaign.
    /// </summary>
    void LaunchMission(int mindex, Difficulty diff = Difficulty.DifficultyNormal)
    {
        Main.Instance.StartCoroutine(Main.Instance.Tutorial.CheckInvisibleObjects());

        classifiedfile.Close();
        // Set before msave is built, so msave and mname both refer to mindex.
        currentmission = mindex;

        ConsoleLog.Log("Launching mission " + mindex + " Difficuly " + diff);

        // The allied dictionary is created and read first even for the axis campaign; the axis
        // branch then replaces the dictionary and the keys.
        if (!Main.Instance.Profile.Dictionary.ContainsKey("alliedcamp"))
        {
            Main.Instance.Profile.Dictionary["alliedcamp"] = new Dictionary<string, object>();
        }
        Dictionary<string, object> campaignsaves = Main.Instance.Profile.Dictionary.GetFieldValue<Dictionary<string, object>>("alliedcamp");
        string msave = missions[currentmission - 1] + "save";
        string mname = missions[mindex - 1];
        string axis = string.Empty;
        Team t = Team.Allied;

        if (selectedcampaign == eCampaign.AxisCampaign)
        {
            if (!Main.Instance.Profile.Dictionary.ContainsKey("axiscamp"))
            {
                Main.Instance.Profile.Dictionary["axiscamp"] = new Dictionary<string, object>();
            }

            campaignsaves = Main.Instance.Profile.Dictionary.GetFieldValue<Dictionary<string, object>>("axiscamp");
            msave = axismissions[currentmission - 1] + "save";
            mname = axismissions[mindex - 1];
            axis = "axis";
            t = Team.Axis;
        }

        // An entry whose string form is "GameInfo" is not read as a dictionary; it falls through
        // to the fresh-start branches.
        if (campaignsaves.ContainsKey(msave) && campaignsaves[msave].ToString() != "GameInfo")
        {
            Dictionary<string, object> missionsave = campaignsaves.GetFieldValue<Dictionary<string, object>>(msave);
            GameInfo gi = GameInfo.Deserialize(missionsave);

            // A losingteam other than NumTeams means the stored game already has a loser, so a new
            // game is created; NumTeams means it is still in progress and is loaded.
            if (gi.losingteam != Team.NumTeams)
            {
                Game.CreateGame("PlayerAI", mname, GameType.Campaign, null, false, diff, false, t);
                Analytics.Instance.logEvent("startmission" + axis, new Dictionary<string, string> { { "missionindex", mindex.ToString() } });
                Analytics.Instance.logEvent("mission" + axis + mindex.ToString(), new Dictionary<string, string> { { "status", "start" } });

            }
            else
            {
                if (!Data.debugreplay)
                {
                    Main.Instance.Loadingscreen.Show(1f);
                }
                // The load callback navigates to the game page and closes the loading screen;
                // Close is called even when debugreplay skipped Show.
                Game.Instance.Load(gi, () =>
                {
                    Main.Instance.GoToPage(Main.Instance.Gamepage, PageTransitionType.Immediate);
                    Main.Instance.Loadingscreen.Close();
                });
                Analytics.Instance.logEvent("resumemission" + axis, new Dictionary<string, string> { { "missionindex", mindex.ToString() } });
                Analytics.Instance.logEvent("mission" + axis + mindex.ToString(), new Dictionary<string, string> { { "status", "resume" } });
            }
        }
        else if ((selectedcampaign == eCampaign.AlliedCampaign && mindex > missions.Count) || (selectedcampaign == eCampaign.AxisCampaign && mindex > axismissions.Count))
        {
            Main.Instance.MessageBox.Show("simplemessage", 600, 300);
            Main.Instance.MessageBox.SetText("txt", "Mission is missing");
            Main.Instance.MessageBox.SetActionOnButton("btnok", "Ok", () => { Main.Instance.MessageBox.Close(); });
        }
        else
        {
            Game.CreateGame("PlayerAI", mname, GameType.Campaign, null, false, diff, false, t);
            Analytics.Instance.logEvent("startmission" + axis, new Dictionary<string, string> { { "missionindex", mindex.ToString() } });
            Analytics.Instance.logEvent("mission" + axis + mindex.ToString(), new Dictionary<string, string> { { "status", "start" } });
        }
    }

    /// <summary>
    /// Also stores "tuto" = true when the tutorial starts. HandleAddedToStage reads that flag to
    /// choose between showing the map and launching the tutorial, so the flag is set before the
    /// player finishes it.
    /// </summary>
    public void LaunchTutorial()
    {
        Game.CreateGame("PlayerAI", "tuto1", GameType.Tutorial, null);
        Analytics.Instance.logEvent("starttutorial");
        Analytics.Instance.logEvent("tutorial", new Dictionary<string, string> { { "status", "start" } });
        Main.Instance.GoToPage(Main.Instance.Gamepage, PageTransitionType.Immediate);

        Main.Instance.Tutorial.UpdateStep(1);
        Main.Instance.Profile.Dictionary["tuto"] = true;
        Main.Instance.Profile.Save();
    }

    public void QuitTutorial()
    {
        // Releases the tutorial and logs the stop; it does not change page.
        Main.Instance.Tutorial.Release();
        Analytics.Instance.logEvent("quittutorial");
        Analytics.Instance.logEvent("tutorial", new Dictionary<string, string> { { "status", "stop" } });

    }

    public void RestartMission()
    {
        // Replays currentmission in the current campaign, reusing the running game's difficulty
        // and the campaign's team.
        string axis = string.Empty;
        string mname = missions[currentmission - 1];
        if (selectedcampaign == eCampaign.AxisCampaign)
        {
            axis = "axis";
            mname = axismissions[currentmission - 1];
        }

        // Difficulty is read before Game.Instance.Release is called, so the new game keeps the
        // same setting.
        Difficulty d = Game.Instance.Gameinfos.difficulty;
        Team t = selectedcampaign == eCampaign.AlliedCampaign ? Team.Allied : Team.Axis;
        Game.Instance.Release();
        // The creation callback logs a restart and saves at once, so the new game overwrites the
        // mission's previous "save" entry.
        Game.CreateGame("PlayerAI", mname, GameType.Campaign, () =>
        {
            Analytics.Instance.logEvent("startmission" + axis, new Dictionary<string, string> { { "missionindex", currentmission.ToString() } });
            Analytics.Instance.logEvent("mission" + axis + currentmission.ToString(), new Dictionary<string, string> { { "status", "restart" } });
            Main.Instance.Campaignpage.SaveCurrentMission();
        }, false, d, false, t);
    }

    /// <summary>
    /// Records the result of currentmission and persists the profile. stars is stored as an int,
    /// as the reads (GetFieldValue&lt;int&gt; with a default of 0) expect.
    /// </summary>
    public void CompleteCurrentMission(bool completed, int stars)
    {
        string axis = string.Empty;
        if (selectedcampaign == eCampaign.AxisCampaign)
        {
            axis = "axis";
        }

        // Only a completed mission changes the campaign dictionary; a failure is just logged, then
        // saved like any other case.
        if (completed)
        {
            Analytics.Instance.logEvent("mission" + axis + currentmission.ToString(), new Dictionary<string, string>
            {
                { "status", "complete" },
                { "turns", Game.Instance.Turnindex.ToString() },
                { "unitlost", Game.Instance.GetLocalPlayer().unitlost.ToString() },
                { "difficulty", Game.Instance.Gameinfos.difficulty.ToString() }
            });
            if (!Main.Instance.Profile.Dictionary.ContainsKey("alliedcamp"))
            {
                Main.Instance.Profile.Dictionary["alliedcamp"] = new Dictionary<string, object>();
            }

            Dictionary<string, object> campaignsaves = Main.Instance.Profile.Dictionary.GetFieldValue<Dictionary<string, object>>("alliedcamp");
            string dkey = missions[currentmission - 1];

            string skey = dkey + "stars";
            string savekey = dkey + "save";

            if (selectedcampaign == eCampaign.AxisCampaign)
            {
                if (!Main.Instance.Profile.Dictionary.ContainsKey("axiscamp"))
                {
                    Main.Instance.Profile.Dictionary["axiscamp"] = new Dictionary<string, object>();
                }

                campaignsaves = Main.Instance.Profile.Dictionary.GetFieldValue<Dictionary<string, object>>("axiscamp");
                dkey = axismissions[currentmission - 1];

                skey = dkey + "stars";
            }

            // Example: completing allied mission 7 writes "sicile" = true and "sicilestars" =
            // stars. The true value lets the unlock scan in HandleAddedToStage move past this
            // mission.
            campaignsaves[dkey] = true;
            campaignsaves[skey] = stars;
            campaignsaves.Remove(savekey);
        }
        else
        {
            Analytics.Instance.logEvent("mission" + axis + currentmission.ToString(), new Dictionary<string, string>
            {
                { "status", "failed" },
                { "turns", Game.Instance.Turnindex.ToString() },
                { "unitlost", Game.Instance.GetLocalPlayer().unitlost.ToString() },
                { "difficulty", Game.Instance.Gameinfos.difficulty.ToString() }
            });
        }
        // Runs in both cases. It writes Game.Instance.Save() back under the mission's "save" key;
        // when that stored game has a losingteam other than NumTeams, LaunchMission and
        // OpenClassifiedFile treat it as finished and start fresh.
        Main.Instance.Campaignpage.SaveCurrentMission();
    }

    /// <summary>
    /// Stores the running game under the current mission's "save" key in the selected campaign's
    /// dictionary; immediate is passed on to Profile.Save.
    /// </summary>
    public void SaveCurrentMission(bool immediate = true)
    {
        if (!Main.Instance.Profile.Dictionary.ContainsKey("alliedcamp"))
        {
            Main.Instance.Profile.Dictionary["alliedcamp"] = new Dictionary<string, object>();
        }

        Dictionary<string, object> campaignsaves = Main.Instance.Profile.Dictionary.GetFieldValue<Dictionary<string, object>>("alliedcamp");
        string msave = missions[currentmission - 1] + "save";

        if (selectedcampaign == eCampaign.AxisCampaign)
        {
            if (!Main.Instance.Profile.Dictionary.ContainsKey("axiscamp"))
            {
                Main.Instance.Profile.Dictionary["axiscamp"] = new Dictionary<string, object>();
            }

            campaignsaves = Main.Instance.Profile.Dictionary.GetFieldValue<Dictionary<string, object>>("axiscamp");
            msave = axismissions[currentmission - 1] + "save";
        }

        // Replaces any earlier save for this mission.
        campaignsaves[msave] = Game.Instance.Save();
        Main.Instance.Profile.Save(immediate);
    }

    /// <summary>
    /// Sets up the classified file for mission mindex (title, start or continue mode, button
    /// actions), then may show an unlock dialog in place of opening it.
    /// </summary>
    public void OpenClassifiedFile(int mindex)
    {
        FSoundManager.PlaySound("Click");

        if (!Main.Instance.Profile.Dictionary.ContainsKey("alliedcamp"))
        {
            Main.Instance.Profile.Dictionary["alliedcamp"] = new Dictionary<string, object>();
        }

        Dictionary<string, object> campaignsaves = Main.Instance.Profile.Dictionary.GetFieldValue<Dictionary<string, object>>("alliedcamp");
        string msave = missions[mindex - 1] + "save";
        string axis = string.Empty;

        if (selectedcampaign == eCampaign.AxisCampaign)
        {
            if (!Main.Instance.Profile.Dictionary.ContainsKey("axiscamp"))
            {
                Main.Instance.Profile.Dictionary["axiscamp"] = new Dictionary<string, object>();
            }

            campaignsaves = Main.Instance.Profile.Dictionary.GetFieldValue<Dictionary<string, object>>("axiscamp");
            msave = axismissions[mindex - 1] + "save";
            axis = "Axis";
        }

        // Handlers are cleared first so each opening leaves only this mission's actions; otherwise
        // earlier openings would launch their missions too.
        classifiedfile.easybtn.ClearSignalRelease();
        classifiedfile.normalbtn.ClearSignalRelease();
        classifiedfile.hardbtn.ClearSignalRelease();
        classifiedfile.restartbtn.ClearSignalRelease();
        classifiedfile.continuebtn.ClearSignalRelease();

        classifiedfile.easybtn.SignalRelease += (FButton button) => { LaunchMission(mindex, Difficulty.DifficultyEasy); };
        classifiedfile.normalbtn.SignalRelease += (FButton button) => { LaunchMission(mindex, Difficulty.DifficultyNormal); };
        classifiedfile.hardbtn.SignalRelease += (FButton button) => { LaunchMission(mindex, Difficulty.DifficultyHard); };

        // Restart removes the save only from the in-memory dictionary and switches to start mode;
        // the change is persisted by the next profile save.
        classifiedfile.restartbtn.SignalRelease += (FButton button) =>
        {
            campaignsaves.Remove(msave);
            classifiedfile.StartMode();
        };

        // The title key becomes, for example, "Mission3Title" for allied mission 3 or
        // "MissionAxis3Title" for axis mission 3.
        classifiedfile.labeloperation.text = Language.Get("Mission" + axis + mindex.ToString() + "Title");
        classifiedfile.labeldate.text = string.Empty;

        if (campaignsaves.ContainsKey(msave) && campaignsaves[msave].ToString() != "GameInfo")
        {
            Dictionary<string, object> missionsave = campaignsaves.GetFieldValue<Dictionary<string, object>>(msave);
            GameInfo missioninfo = GameInfo.Deserialize(missionsave);

            // An unfinished save enables continue, which relaunches the mission at the difficulty
            // stored in that save.
            if (missioninfo.losingteam == Team.NumTeams)
            {
                classifiedfile.ContinueMode();
                classifiedfile.continuebtn.SignalRelease += (FButton button) => { LaunchMission(mindex, missioninfo.difficulty); };
            }
            else
            {
                classifiedfile.StartMode();
            }
        }
        else
        {
            classifiedfile.StartMode();
        }

        // Only the presence of these keys is checked; their values are ignored.
        bool step1unlocked = Main.Instance.Profile.Dictionary.ContainsKey("step1unlock");
        bool step2unlocked = Main.Instance.Profile.Dictionary.ContainsKey("step2unlock");
        // In limited or unverified mode, missions 5 and up need "step1unlock" and missions 7 and
        // up also need "step2unlock". A mission 7 lacking both shows only this first dialog,
        // because it returns.
        if (Data.free_limited || !Main.Instance.Verified)
        {
            if (mindex > 4 && !step1unlocked)
            {
                Main.Instance.MessageBox.Show("stdmessagebox", 600, 300);
                Main.Instance.MessageBox.SetText("txt", Language.Get("unlockpremiumcontent1"));
                Main.Instance.MessageBox.SetActionOnButton("btnok", Language.Get("Invite Friends"), () =>
                {
                    // Without a Facebook login this only starts initialisation and returns,
                    // leaving the message box open.
                    if (!FB.IsLoggedIn)
                    {
                        FacebookManager.Instance.Init();
                        return;
                    }

                    FacebookManager.Instance.AppRequestDialog(Language.Get("unlockrequestmessage").Clamp(47), string.Empty, (Dictionary<string, object> response) =>
                    {
                        // The response is handled on the next frame, and the box is closed before
                        // the result is checked.
                        EventManager.Instance.InvokeNextFrame(() =>
                        {
                            Main.Instance.MessageBox.Close();
                            if (response.ContainsKey("to"))
                            {
                                List<object> to = response.GetFieldValue<List<object>>("to");
                                // Three or more invited recipients store "step1unlock", save the
                                // profile and open the file prepared above; fewer show a notice
                                // instead.
                                if (to.Count >= 3)
                                {
                                    Main.Instance.Profile.Dictionary["step1unlock"] = true;
                                    Main.Instance.Profile.Save();
                                    AddChild(this.classifiedfile);
                                }
                                else
                                {
                                    Main.Instance.MessageBox.Show("simplemessage", 600f, 300f);
                                    Main.Instance.MessageBox.SetText("txt", Language.Get("atleast3invite"));
                                    Main.Instance.MessageBox.SetActionOnButton("btnok", Language.Get("Ok"), () => Main.Instance.MessageBox.Close());
                                }
                            }
                        });
                    });
                });
                // The cancel slot is relabelled Unlock and offers the premium purchase in place of
                // the invites.
                Main.Instance.MessageBox.SetActionOnButton("btncancel", Language.Get("Unlock"), () =>
                {
                    EventManager.Instance.InvokeNextFrame(() =>
                    {
                        Main.Instance.UnlockPremiumContent();
                        Main.Instance.MessageBox.Close();
                    });
                });
                return;
            }
        }

        if (Data.free_limited || !Main.Instance.Verified)
        {
            // Missions 7 and up also require "step2unlock"; without it, a premium offer replaces
            // the file.
            if (mindex > 6 && !step2unlocked)
            {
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
                return;
            }
        }

        // Reached only when neither gate returned, so the file appears with the mode and handlers
        // set above.
        AddChild(this.classifiedfile);
    }

    /// <summary>
    /// Rebuilds the whole page from the profile each time it is shown, including the rebuilds done
    /// by reset and campaign switch.
    /// </summary>
    public override void HandleAddedToStage()
    {
        string profilejson = MiniJsonExtensions.toJson(Main.Instance.Profile.Dictionary);
        ConsoleLog.Log("Profile = " + profilejson);
        bool axisul = Data.axiscampaignunlocked;
        if (Main.Instance.Profile.Dictionary.ContainsKey("ula"))
        {
            axisul = Main.Instance.Profile.Dictionary.GetFieldValue<bool>("ula");
        }

        // The lock icon is always removed first and added back only while locked, so repeated
        // rebuilds never attach it twice.
        btnaxiscampaign.isVisible = Data.axiscampaign;

        btnaxiscampaign.RemoveChild(axislockicon);
        if (!axisul && !Data.axiscampaignunlocked)
        {
            btnaxiscampaign.AddChild(axislockicon);
        }

        // The focus list is rebuilt from scratch: the fixed buttons first, then mission icons as
        // they are created.
        focuslist.Clear();
        focuslist.Add(btnback);
        focuslist.Add(btntuto);
        focuslist.Add(btnskirmish);
        focuslist.Add(btnresetcampaign);

        if (Data.axiscampaign)
        {
            focuslist.Add(btnaxiscampaign);
        }

        MusicManager.Instance.PlayMusic(MusicManager.Instance.MenuMusic, 0.5f, false);

        // When "alliedcamp" is missing, legacy keys m1 to m10 are moved into a new dictionary
        // under the names in dkeys; for example, "m3stars" becomes "overlordstars". After a reset
        // the old keys are gone, so this stores an empty dictionary.
        if (!Main.Instance.Profile.Dictionary.ContainsKey("alliedcamp"))
        {
            ConsoleLog.Log("Converting campaign saves");
            Dictionary<string, object> newsaves = new Dictionary<string, object>();
            string[] dkeys = new string[] { "sicile", "italie", "overlord", "paris", "provence", "marketgarden", "berlin", "eaglesnest", "crossroads", "ardens" };
            unlockedmission = 1;

            while (unlockedmission < (dkeys.Length + 1))
            {
                string oldprefix = "m" + unlockedmission;
                string oldskey = oldprefix + "stars";
                string oldsavekey = oldprefix + "save";
                string missionn = dkeys[unlockedmission - 1];

                if (Main.Instance.Profile.Dictionary.ContainsKey(oldprefix))
                {
                    newsaves[missionn] = Main.Instance.Profile.Dictionary.GetFieldValue<bool>(oldprefix);
                    Main.Instance.Profile.Dictionary.Remove(oldprefix);
                }
                if (Main.Instance.Profile.Dictionary.ContainsKey(oldskey))
                {
                    // A missing or unreadable star count becomes 0.
                    newsaves[missionn + "stars"] = Main.Instance.Profile.Dictionary.GetFieldValue(oldskey, 0);
                    Main.Instance.Profile.Dictionary.Remove(oldskey);
                }
                if (Main.Instance.Profile.Dictionary.ContainsKey(oldsavekey))
                {
                    newsaves[missionn + "save"] = Main.Instance.Profile.Dictionary[oldsavekey];
                    Main.Instance.Profile.Dictionary.Remove(oldsavekey);
                }
                unlockedmission++;
            }
            Main.Instance.Profile.Dictionary["alliedcamp"] = newsaves;
            ConsoleLog.Log(MiniJsonExtensions.toJson(newsaves));
        }

        // Anything other than true sends the player to the tutorial in place of the map.
        bool tutocompleted = Main.Instance.Profile.Dictionary.GetFieldValue<bool>("tuto");

        if (tutocompleted == true)
        {
            // alliedcamp
            if (selectedcampaign == eCampaign.AlliedCampaign)
            {
                if (!Main.Instance.Profile.Dictionary.ContainsKey("alliedcamp"))
                {
                    Main.Instance.Profile.Dictionary["alliedcamp"] = new Dictionary<string, object>();
                }

                Dictionary<string, object> alliedcampsave = Main.Instance.Profile.Dictionary.GetFieldValue<Dictionary<string, object>>("alliedcamp");
                // Counts completed missions from the first one until the first missing or false
                // entry. Example: missions 1 to 3 true and 4 absent give nextmission 4; all 26
                // true give 27.
                int nextmission = 1;
                unlockedmission = 1;

                while (unlockedmission < (missions.Count + 1))
                {
                    string missionn = missions[unlockedmission - 1];

                    if (!alliedcampsave.ContainsKey(missionn))
                    {
                        break;
                    }

                    bool unlocked = alliedcampsave.GetFieldValue<bool>(missionn);

                    if (!unlocked)
                    {
                        break;
                    }

                    nextmission++;
                    unlockedmission++;
                }

                int stars = 0;
                unlockedmission = 1;

                // Unlike the scan above, this pass marks every completed mission, even ones after
                // a gap, and totals their stars.
                for (; unlockedmission < (missions.Count + 1); unlockedmission++)
                {
                    string missionn = missions[unlockedmission - 1];
                    string skey = missionn + "stars";
                    string savekey = missionn + "save";

                    // check if mission checked
                    if (!alliedcampsave.ContainsKey(missionn))
                    {
                        continue;
                    }

                    bool completed = alliedcampsave.GetFieldValue<bool>(missionn);

                    if (!completed)
                    {
                        continue;
                    }

                    int missionstars = alliedcampsave.GetFieldValue<int>(skey, 0);
                    stars += missionstars;
                    // A local copy is captured by the callback, because the unlockedmission field
                    // keeps changing after the loop.
                    int mindex = unlockedmission;

                    // add mission checked
                    Vector2 pos = this.europemap.GetPosition() + missionpos[mindex - 1] * Main.Instance.SpriteScale - EntityFactory.offset;
                    // Touch callbacks defer OpenClassifiedFile to the next frame through
                    // EventManager.
                    GameObject checkmark = EntityFactory.CreateMissionChecked(checkedcontainer, pos, () =>
                    {
                        ConsoleLog.Log("Mission checked touched " + mindex);
                        EventManager.Instance.InvokeNextFrame(() => { OpenClassifiedFile(mindex); });
                    }, missionstars);

                    ToucheableComponent tc = checkmark.GetComponent<ToucheableComponent>();
                    tc.expansionAmount = 10f;
                    missionicons.Add(checkmark);
                    focuslist.Add(checkmark);

                    // remove saved game of a finished mission
                    if (alliedcampsave.ContainsKey(savekey))
                    {
                        Dictionary<string, object> missionsave = alliedcampsave.GetFieldValue<Dictionary<string, object>>(savekey);
                        GameInfo gi = GameInfo.Deserialize(missionsave);

                        if (gi.losingteam != Team.NumTeams)
                        {
                            alliedcampsave.Remove(savekey);
                        }
                    }
                }

                // Each mission counts for three stars, so the header reads, for example, "12/78"
                // for the 26 allied missions.
                int total = missions.Count * 3;
                europmapheader.txtstars.text = stars + "/" + total;

                // add current mission target
                if (nextmission <= missions.Count)
                {
                    Vector2 pos = this.europemap.GetPosition() + missionpos[nextmission - 1] * Main.Instance.SpriteScale - EntityFactory.offset;
                    GameObject target = EntityFactory.CreateTarget(targetscontainer, pos, () =>
                    {
                        ConsoleLog.Log("Mission target touched " + nextmission);
                        EventManager.Instance.InvokeNextFrame(() => { OpenClassifiedFile(nextmission); });
                    });
                    missionicons.Add(target);
                    ToucheableComponent tc = target.GetComponent<ToucheableComponent>();
                    // The target gets twice the checkmark's expansionAmount of 10.
                    tc.expansionAmount = 20f;
                    focuslist.Add(target);
                }

            }
            // axiscamp
            else
            {
                if (!Main.Instance.Profile.Dictionary.ContainsKey("axiscamp"))
                {
                    Main.Instance.Profile.Dictionary["axiscamp"] = new Dictionary<string, object>();
                }

                Dictionary<string, object> axiscampsave = Main.Instance.Profile.Dictionary.GetFieldValue<Dictionary<string, object>>("axiscamp");
                int nextmission = 1;
                unlockedmission = 1;

                while (unlockedmission < (axismissions.Count + 1))
                {
                    string missionn = axismissions[unlockedmission - 1];

                    if (!axiscampsave.ContainsKey(missionn))
                    {
                        break;
                    }

                    bool unlocked = axiscampsave.GetFieldValue<bool>(missionn);

                    if (!unlocked)
                    {
                        break;
                    }

                    nextmission++;
                    unlockedmission++;
                }

                int stars = 0;
                unlockedmission = 1;

                // Same marking pass for the axis campaign, without the removal of finished saves.
                for (; unlockedmission < (axismissions.Count + 1); unlockedmission++)
                {
                    string missionn = axismissions[unlockedmission - 1];
                    string skey = missionn + "stars";

                    // check if mission checked
                    if (!axiscampsave.ContainsKey(missionn))
                    {
                        continue;
                    }

                    bool completed = axiscampsave.GetFieldValue<bool>(missionn);

                    if (!completed)
                    {
                        continue;
                    }

                    int missionstars = axiscampsave.GetFieldValue<int>(skey, 0);
                    stars += missionstars;
                    int mindex = unlockedmission;

                    // add mission checked
                    Vector2 pos = this.europemap.GetPosition() + axismissionpos[mindex - 1] * Main.Instance.SpriteScale - EntityFactory.offset;
                    GameObject checkmark = EntityFactory.CreateMissionChecked(checkedcontainer, pos, () =>
                    {
                        ConsoleLog.Log("Mission checked touched " + mindex);
                        EventManager.Instance.InvokeNextFrame(() => { OpenClassifiedFile(mindex); });
                    }, missionstars);

                    ToucheableComponent tc = checkmark.GetComponent<ToucheableComponent>();
                    tc.expansionAmount = 10f;
                    missionicons.Add(checkmark);
                    focuslist.Add(checkmark);
                }

                // Fifteen axis missions give a total of 45 stars.
                int total = axismissions.Count * 3;
                europmapheader.txtstars.text = stars + "/" + total;

                // add current mission target
                if (nextmission <= axismissions.Count)
                {
                    Vector2 pos = this.europemap.GetPosition() + axismissionpos[nextmission - 1] * Main.Instance.SpriteScale - EntityFactory.offset;
                    GameObject target = EntityFactory.CreateTarget(targetscontainer, pos, () =>
                    {
                        ConsoleLog.Log("Mission target touched " + nextmission);
                        EventManager.Instance.InvokeNextFrame(() => { OpenClassifiedFile(nextmission); });
                    });
                    missionicons.Add(target);
                    ToucheableComponent tc = target.GetComponent<ToucheableComponent>();
                    tc.expansionAmount = 20f;
                    focuslist.Add(target);
                }

            }
        }
        else
        {
            // Launched on the next frame, after this page has finished being added.
            EventManager.Instance.InvokeNextFrame(LaunchTutorial);
        }

        // Paired with the unsubscription in HandleRemovedFromStage, which keeps exactly one
        // handler per time on stage.
        EventManager.Instance.OnBack += OnBack;

        // Same remove-then-add pattern as the axis lock, tied to free_limited.
        btnskirmish.RemoveChild(lockicon);
        if (Data.free_limited)
        {
            btnskirmish.AddChild(lockicon);
        }

        base.HandleAddedToStage();
        // Registered last so touches reach the map only once the page is fully built.
        Futile.touchManager.AddSingleTouchTarget(this);
    }

    public override void HandleRemovedFromStage()
    {
        // Undoes HandleAddedToStage: stops touches and the back handler, then destroys every
        // mission icon.
        Futile.touchManager.RemoveSingleTouchTarget(this);
        EventManager.Instance.OnBack -= OnBack;

        base.HandleRemovedFromStage();

        foreach (var v in missionicons)
        {
            UnityEngine.Object.Destroy(v);
        }
        missionicons.Clear();
    }

    #region FTouch stuff

    /// <summary>
    /// Accepts a touch only while the page is visible, the map is on stage and the touch falls
    /// inside the map's texture rect in local coordinates; returning true claims the touch for the
    /// move and end handlers.
    /// </summary>
    public bool HandleSingleTouchBegan(FTouch touch)
    {
        if (!isVisible || this.europemap.stage == null)
        {
            return false;
        }

        Vector2 tLocal = this.europemap.StageToLocal(touch.position);

        if (!this.europemap.textureRect.Contains(tLocal))
        {
            return false;
        }

        this.touchpos = touch.position;

        return true;
    }

    /// <summary>
    /// Limits the container to half of the map's excess size on each axis. Example: map 2048 wide
    /// on a 1024-wide screen gives a maxoffsetx of 512, so x stays within mappos.x ± 512; a map
    /// smaller than the screen stays at mappos.
    /// </summary>
    protected void ScrollMove(Vector2 scroll)
    {
        float maxoffsetx = (europemap.GetWidth() - Futile.screen.width) / 2;
        float maxoffsety = (europemap.GetHeight() - Futile.screen.height) / 2;

        if (maxoffsetx < 0)
        {
            mapcontainer.x = mappos.x;
        }
        else
        {
            mapcontainer.x = Mathf.Floor(Mathf.Clamp(scroll.x, mappos.x - maxoffsetx, mappos.x + maxoffsetx));
        }

        if (maxoffsety < 0)
        {
            mapcontainer.y = mappos.y;
        }
        else
        {
            mapcontainer.y = Mathf.Floor(Mathf.Clamp(scroll.y, mappos.y - maxoffsety, mappos.y + maxoffsety));
        }

        mapcontainer.x = Mathf.Floor(mapcontainer.x);
        mapcontainer.y = Mathf.Floor(mapcontainer.y);
    }

    public void HandleSingleTouchMoved(FTouch touch)
    {
        // Travel is measured from the drag's start and added to scroll, which changes only when a
        // drag ends, so moves do not accumulate.
        Vector2 travel = touch.position - this.touchpos;
        ScrollMove(scroll + travel);
    }

    public void HandleSingleTouchEnded(FTouch touch)
    {
        // Commits the clamped position, so the next drag starts from where the map actually is.
        scroll.x = mapcontainer.x;
        scroll.y = mapcontainer.y;
    }

    /// <summary>
    /// Does nothing; scroll keeps the value stored at the end of the last completed drag.
    /// </summary>
    public void HandleSingleTouchCanceled(FTouch touch)
    {
    }

    public override int touchPriority
    {
        get
        {
            // Touch priority follows this node's depth.
            return this._depth;
        }
    }

    #endregion
}
