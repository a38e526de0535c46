using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


//-------------------------------------------------------------
public class Main : MonoBehaviour, FMultiTouchableInterface {

	//-------------------------------------------------------------
	protected float uiscale = 1f;
	protected float spritescale = 1.0f;
	protected float fontscale = 1.0f;

	public float UIScale { get { return uiscale; }}
	public float SpriteScale { get { return spritescale; }}
	public float FontScale { get { return fontscale; }}

	protected Profile profile;
	public Profile Profile {get{ return profile;} }

	protected FSprite background;
	
	protected bool ishd;
	protected bool isld;
	protected bool isldhd;
	public bool IsHD { get { return ishd; }}
	public bool IsLD { get { return isld; }}
	public bool IsLDHD { get { return isldhd; }}

	protected StdMessageBox messagebox;
	public StdMessageBox MessageBox {get{ return messagebox;} }

	protected GameObject messageboxgo;

	protected LoadingScreen loadingscreen;
	public LoadingScreen Loadingscreen { get { return loadingscreen; }}

	protected TutorialPopup tutorial;
	public TutorialPopup Tutorial { get { return tutorial; }}

	protected FDFontLabel versionlabel;

	//-------------------------------------------------------------
	public bool Paused{ get; set; }
	public bool Backgrounded{ get; set; }
	public bool Verified{ get; set; }
	protected int onbackgroundtime;

	//-------------------------------------------------------------
	//touch handling
	protected Rect bottomleftrect = new Rect(0.0f, 0.0f, 90.0f, 90.0f);
	protected Rect toprightrect = new Rect(Futile.screen.width - 90.0f, Futile.screen.height - 90.0f, 90.0f, 90.0f) ;
	protected bool bottomleft;
	protected bool topright;

	//-------------------------------------------------------------
	//page transition
	protected float timer;

	//-------------------------------------------------------------
	//pages
	protected List<object> words;

	protected FContainer pagecontainer;
	
	protected Page previousPage;
	protected Page currentPage;
	protected Page newPage;
	public Page PreviousPage { get { return previousPage; }}
	
	protected MainMenuPage mainmenupage;
	protected MultiplayerPage multiplayerpage;
	public MultiplayerPage Multiplayerpage { get { return multiplayerpage; }}
	public MainMenuPage Mainmenupage { get { return mainmenupage; }}
	protected GamePage gamepage;
	public GamePage Gamepage { get { return gamepage; }}
	protected MapEditorPage mapeditorpage;
	public MapEditorPage Mapeditorpage { get { return mapeditorpage; } set { mapeditorpage = value;} }
	protected FriendSelectPage friendselectpage;
	public FriendSelectPage Friendselectpage { get { return friendselectpage; }}
	protected GameTypeSelectPage gametypeselectpage;
	public GameTypeSelectPage Gametypeselectpage { get { return gametypeselectpage; }}
	protected MapSelectPage mapselectpage;
	public MapSelectPage Mapselectpage { get { return mapselectpage; }}
	protected UnitFightPage unitfightpage;
	public UnitFightPage Unitfightpage{ get { return unitfightpage;} }
	protected CampaignPage campaignpage;
	public CampaignPage Campaignpage {get{ return campaignpage;}}

	//-------------------------------------------------------------
	public FSprite Splashbg { get; set; }

	//-------------------------------------------------------------
	public float TimeScale { get; set; }

	//-------------------------------------------------------------
	public string MainFont { get; set; }
	public string AlternateFont { get; set; }
	
	//-------------------------------------------------------------
	protected TimeTrigger refreshtimer = new TimeTrigger();
	protected TimeTrigger checkfbconnect = new TimeTrigger();
	
	//-------------------------------------------------------------
	static Main m_instance = null;
	public static Main Instance {
		get{ return m_instance; }
	}

	//-------------------------------------------------------------
	public DateTime epochStart = new System.DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc);

	//-------------------------------------------------------------
	public void SendJsonRequest(string action, Dictionary<string,object> parametersdic, Action<Webrequest.RequestStatus, string, object> d)
	{
		parametersdic.Add("v", BundleVersionBindings.BundleVersion);
		
		if (Application.platform == RuntimePlatform.Android) parametersdic.Add("s", "android");
		else if (Application.platform == RuntimePlatform.IPhonePlayer) parametersdic.Add("s", "ios");
		else if (Application.platform == RuntimePlatform.WP8Player) parametersdic.Add("s", "wp8");
		else parametersdic.Add("s", "pc");

		string parameters = MiniJsonExtensions.toJson(parametersdic);

		if (Application.internetReachability == NetworkReachability.NotReachable && action != "verify")
		{
			Loadingscreen.Close();
			MessageBox.Show("simplemessage", 600, 300);
			MessageBox.SetText("txt", "Could not connect...");
			MessageBox.SetActionOnButton(
			              	"btnok", Language.Get("Ok"),
			              () => { Instance.MessageBox.Close(); });
			
			return;
		}
		
		if (Verified == false && action != "verify" && Data.denyifnoreceipt && Data.distribution)
		{
			Loadingscreen.Close();
			MessageBox.Show("simplemessage", 600, 300);
			MessageBox.SetText("txt", "Could not verify your game");
			MessageBox.SetActionOnButton(
			              	"btnok", Language.Get("Ok"),
			              () => { 
				
				if (Application.platform == RuntimePlatform.IPhonePlayer) { Application.OpenURL("https://itunes.apple.com/us/app/front-wars/idAPP_STORE_ID?ls=1&mt=8"); }
				else if (Application.platform == RuntimePlatform.Android) {Application.OpenURL("market://details?id=com.lordenex.frontwars"); }
			});
			return;
		}
		
		Webrequest w = gameObject.AddComponent<Webrequest>();
		
		if (action == "verifyiap")
		{
			w.SendJsonRequest(action, Data.distribution ? "http://live.iapcheck.example/" : "http://dev.iapcheck.example/", parameters, d);
		}
		else
		{
			w.SendJsonRequest(action, parameters, d);
		}
	}

	//-------------------------------------------------------------
	public void SendImageRequest(string url, Action<Texture2D> response)
	{
		gameObject.AddComponent<Webrequest>().RequestImage(url, response);
	}

	public bool amazon = false;

	//-------------------------------------------------------------
	// Use this for initialization
	void Start () {

		MainFont = "BangersFW";
		AlternateFont = "VAGRoundedBT";

		BundleVersionBindings.GetVersionInfo();
	
		TimeScale = 1.0f;

		GameCenterManager.Create();
		
		Social.localUser.Authenticate(success => { });

		if (Data.distribution)
		{
			Data.console = false;
		}

		if (Data.console)
		{
			GameObject go = new GameObject("InGameLog");
			go.AddComponent<InGameLog>();
		}

		Application.RegisterLogCallback(ConsoleLog.HandleLog);

		Backgrounded = false;
		Verified = true;

		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			FlurryAgent.Instance.onStartSession("FLURRY_IOS_API_KEY");
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			FlurryAgent.Instance.onStartSession("FLURRY_ANDROID_API_KEY");
		}

		Analytics.Instance.logEvent("init");
	
		m_instance = this;
		
		Data.Load();

		profile = new Profile();

#if FUTILE202
		FutileParams myParams = new FutileParams(true, true, false, false);
#else
		FutileParams myParams = new FutileParams(true, true, false);
#endif


		myParams.AddResolutionLevel (960.0f,	1.0f,	1.0f,	"LD"	);

		myParams.origin = new Vector2(0.0f, 0.0f);
		myParams.backgroundColor = Color.black;
		myParams.shouldLerpToNearestResolutionLevel = true;

		Futile.shouldRemoveAtlasElementFileExtensions = false;
		Futile.instance.shouldTrackNodesInRXProfiler = false;

		Futile.instance.Init (myParams);

		Camera cam = Futile.instance.CameraHolder.GetComponent<Camera> ();
		cam.nearClipPlane = -1200;
		cam.farClipPlane = 1000;

		PreloadAllFX ();

		Language.Get(string.Empty);

		string currentlanguage = Language.CurrentLanguage ().ToString ();
		ConsoleLog.Log ("Current Language : " + currentlanguage);
		if (currentlanguage == LanguageCode.RU.ToString ()) {
			MainFont = "Arial Narrow";
			AlternateFont = "Arial Narrow";
		} else if (currentlanguage == LanguageCode.JA.ToString () || currentlanguage == LanguageCode.ZH.ToString () || currentlanguage == LanguageCode.ZH_TW.ToString ()) {
			MainFont = "tetsubingothic";
			AlternateFont = "tetsubingothic";
			FDynamicFont.LoadDynamicFont("tetsubingothic"); 
		}

		FDynamicFont.LoadDynamicFont("Arial Narrow");
		FDynamicFont.LoadDynamicFont("VAGRoundedBT"); 
		FDynamicFont.LoadDynamicFont("BangersFW"); 

        Futile.atlasManager.LoadAtlas("Atlases/main");
		Futile.atlasManager.LoadAtlas("Atlases/mainUI");
		Futile.atlasManager.LoadAtlas("Atlases/mainUI2");

		Futile.atlasManager.LoadAtlas("Atlases/combatview");

		if (Futile.resourceSuffix == "HD" || Futile.resourceSuffix == "LDHD") {
			Futile.atlasManager.LoadAtlas ("Atlases/combatview2"); 
		}

		Futile.atlasManager.LoadImage("fightbackground");
		Futile.atlasManager.LoadImage("skybackground");
		Futile.atlasManager.LoadImage("seabackground");

		Futile.atlasManager.LoadImage("splashscreen");
		Futile.atlasManager.LoadImage("europemap");
		
		foreach (FAtlas atlas in Futile.atlasManager.Atlases)
		{
			atlas.texture.filterMode = FilterMode.Point;
		}

		SpriteManager.Instance.LoadHotSpotFile();

		bottomleftrect = new Rect(0.0f, 0.0f, 90.0f, 90.0f);
		toprightrect = new Rect(Futile.screen.width - 90.0f, Futile.screen.height - 90.0f, 90.0f, 90.0f) ;

		Futile.touchManager.AddMultiTouchTarget (this);

		FAnimatedSpriteManager.Get();
		
		pagecontainer = new FContainer();
        Futile.stage.AddChild(pagecontainer);

		Splashbg = new FSprite("splashscreen");
		Splashbg.SetPosition(Futile.screen.halfWidth, Futile.screen.halfHeight);


		ishd = Futile.resourceSuffix == "HD";
		isld = Futile.resourceSuffix == "LD";
		isldhd = Futile.resourceSuffix == "LDHD";
		if (ishd == true)
		{
			uiscale = 1.0f;
			spritescale = 2.0f;
			fontscale = 2.0f;
		}
		else if (isld == true)
		{
			fontscale = 0.75f;
			spritescale = 0.75f;
			uiscale = 0.5f * 0.75f;
		}
		else if (isldhd == true)
		{
			uiscale =  0.75f;
			spritescale = 1.5f;
			fontscale = 1.5f;
		}
		else
		{
			fontscale = 1.0f;
			spritescale = 1.0f;
			uiscale = 0.5f;
		}

		//Smaller font for localized language
		if(Language.CurrentLanguage() == LanguageCode.RU || Language.CurrentLanguage() == LanguageCode.JA)
		{
			fontscale *= 0.8f;
		}

		ConsoleLog.Log("Font Scale is " + fontscale);
		
		versionlabel = new FDFontLabel(Instance.AlternateFont, BundleVersionBindings.BundleVersion.ToString(), 15.0f * Instance.FontScale);
		versionlabel.anchorX= 0.0f;
		versionlabel.anchorY= 0.0f;
		Futile.stage.AddChild(versionlabel);

		{
			if (Data.consolelog)
			{
				ConsoleLog.InitInstance();

				if (Data.console)
				{
					Console.Instance.AddCommand("Toggle Log", () => { 
						ConsoleLog.Instance.Active = !ConsoleLog.Instance.Active;
					});
					
					Console.Instance.AddCommand("Send Log", () => { 
						ConsoleLog.Instance.SendLog();
					});
					
					Console.Instance.AddCommand("Get Coins", () => { 
						FWPlayer player = Game.Instance.GetCurrentPlayer(); if (player != null) player.credits += 50000;
					});
					
					Console.Instance.AddCommand("End mission", () => { 
						
						if (Game.Instance.Gameinfos.gametype == GameType.Campaign || Game.Instance.Gameinfos.gametype == GameType.Tutorial)
						{
							if (campaignpage.SelectedCampaign == CampaignPage.eCampaign.AlliedCampaign)
								Game.Instance.EndGame(Team.Axis, false);
							else
								Game.Instance.EndGame(Team.Allied, false);
						}
						
					});
					
					Console.Instance.AddCommand("Rate App", () => { 
						ConsoleLog.Log("Rate App"); UniRate.Instance.PromptIfNetworkAvailable();
					});
					
					Console.Instance.AddCommand("Toggle Combat Number", () => {
						Data.usetenunitsincombat = !Data.usetenunitsincombat;
					});

					Console.Instance.AddCommand("Test Exception", () => {
						bool[] outofrange = new bool[1];
						outofrange[2] = false;
					});
				}
				
			}
		}

		StartCoroutine(Data.WebLoad());

		if (Data.mapeditor)
		{
			CustomMaps.Instance.Load();
		}

		messageboxgo = gameObject.CreateChild("MessageBox");
		messagebox = messageboxgo.AddComponent<StdMessageBox>();

		loadingscreen = new LoadingScreen();

		tutorial = new TutorialPopup();
		
		multiplayerpage = new MultiplayerPage();

		mainmenupage = new MainMenuPage();
		
		gamepage = new GamePage();

		friendselectpage = new FriendSelectPage();
		gametypeselectpage = new GameTypeSelectPage();
		unitfightpage = new UnitFightPage();
		mapselectpage = new MapSelectPage();
		campaignpage = new CampaignPage();

		OnProfileChanged();

		//profile events
		EventManager.Instance.OnProfileChanged += OnProfileChanged;
		EventManager.Instance.OnProfileLoaded += OnProfileLoaded;

		profile.Load();
		int launch = PlayerPrefs.GetInt("launch", 0);
		if (launch >= 0)
		{
			launch+=1;
			PlayerPrefs.SetInt("launch", launch);
		}
	
		if (GamePage.LAUNCHPROMOTUTORIAL == 1 && launch == 1)
		{
			GamePage.LAUNCHPROMOTUTORIAL = 2;
			if (CampaignPage.FirstTutorial == 2)
			{
				CampaignPage.FirstTutorial = 0;
				GoToPage(unitfightpage, PageTransitionType.Immediate);
				campaignpage.LaunchTutorial();
				return;	
			}
			else if (CampaignPage.AxisFirstTutorial == 2)
			{
				CampaignPage.AxisFirstTutorial = 0;
				GoToPage(unitfightpage, PageTransitionType.Immediate);
				campaignpage.LaunchTutorial();
				return;
			}
		}
		
		GoToPage(mainmenupage, PageTransitionType.Immediate);

		Analytics.Instance.logEvent("gamestart");

		if (Application.platform == RuntimePlatform.IPhonePlayer) {
		
			RegisteriOSSystemNotifications ();
		}

		EventManager.Instance.InvokeInTime(3, CheckReceipt);
	}
	
	//-------------------------------------------------------------
	public void CheckReceipt()
	{
		if (Data.free_limited) return;

		//Check version
		string version = PlayerPrefs.GetString("lastversion", BundleVersionBindings.BundleVersion);
		version = version.Replace("\"", string.Empty);
		string[] versionsplit = version.Split('.');
		int lastversion = Convert.ToInt32(versionsplit[2]);
		
		ConsoleLog.Log("curversion: " + BundleVersionBindings.m_bundleVersionCode + " lastversion:" + lastversion);
		
		if (BundleVersionBindings.m_bundleVersionCode < lastversion)
		{
			MessageBox.Show("stdmessagebox", 600, 300); 
			MessageBox.SetText("txt", "A new version has been released, you need to update");
			MessageBox.SetActionOnButton(
			              	"btnok", Language.Get("Ok"),
			              () => { 
							MessageBox.Close();
							if (Application.platform == RuntimePlatform.IPhonePlayer) { Application.OpenURL("https://itunes.apple.com/us/app/front-wars/idAPP_STORE_ID?ls=1&mt=8"); }
							else if (Application.platform == RuntimePlatform.Android) {Application.OpenURL("market://details?id=com.lordenex.frontwars"); }
			});
			MessageBox.SetActionOnButton(
				"btncancel", Language.Get("Cancel"),
				() => { 
							MessageBox.Close();
			});
		}
		
		if (PlayerPrefs.GetInt("verif", 0) == 1)
		{
			return;
		}
		
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			string storereceipt = BundleVersionBindings.GetStoreReceipt();
			if (storereceipt == string.Empty)
				return;
			
			byte[] codebytes = new byte[4];
			new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(codebytes);
			int code = BitConverter.ToInt32(codebytes, 0) & int.MaxValue;
			
			Dictionary<string, object> pagrametersdic1 = new Dictionary<string, object>();
			{
				Dictionary<string, object> pagrametersdic2 = new Dictionary<string, object>();
				
				pagrametersdic2.Add("receipt-data", storereceipt);
				
				pagrametersdic1.Add("data", pagrametersdic2);
				pagrametersdic1.Add("code", code);
				pagrametersdic1.Add("u", Instance.Profile.UserID);
				pagrametersdic1.Add("h", Webrequest.md5(code.ToString() + "_" + Instance.Profile.UserID + "_" + "VERIFY_SECRET").ToLower());
				
				Instance.SendJsonRequest("verify", pagrametersdic1, (Webrequest.RequestStatus status, string response, object dico) => {
					
					 if (status == Webrequest.RequestStatus.RequestSucceeded)
					{
						Dictionary<string, object> objects = dico as Dictionary<string, object>;
						
						if (code != DictionaryExtensions.GetFieldValue(objects, "code", 0))
						{
							ConsoleLog.Log("Receipt Incorrect");
							Verified = false;
							PlayerPrefs.SetInt("verif", 0);
						}
						else
						{
							ConsoleLog.Log("Receipt Verified successfully");
							Verified = true;
							PlayerPrefs.SetInt("verif", 1);
						}
					}
				});
			}
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
		}
		else
		{
			Verified = true;
		}
	}

	//-------------------------------------------------------------
	public void LanguageChanged () {

		if (ishd == true)
		{
			uiscale = 1.0f;
			spritescale = 2.0f;
			fontscale = 2.0f;
		}
		else if (isld == true)
		{
			fontscale = 0.75f;
			spritescale = 0.75f;
			uiscale = 0.5f * 0.75f;
		}
		else if (isldhd == true)
		{
			uiscale =  0.75f;
			spritescale = 1.5f;
			fontscale = 1.5f;
		}
		else
		{
			fontscale = 1.0f;
			spritescale = 1.0f;
			uiscale = 0.5f;
		}
		
		//Smaller font for localized language
		if(Language.CurrentLanguage() == LanguageCode.RU || Language.CurrentLanguage() == LanguageCode.JA)
		{
			fontscale *= 0.8f;
		}
		
		ConsoleLog.Log("Font Scale is " + fontscale);
		
		//Refresh pages to use new font scale
		Destroy(messageboxgo);
		
		messageboxgo = gameObject.CreateChild("MessageBox");
		messagebox = messageboxgo.AddComponent<StdMessageBox>();
		
		loadingscreen = new LoadingScreen();
		
		tutorial = new TutorialPopup();
		
		multiplayerpage = new MultiplayerPage();
		
		mainmenupage = new MainMenuPage();
		
		gamepage = new GamePage();
		
		friendselectpage = new FriendSelectPage();
		gametypeselectpage = new GameTypeSelectPage();
		unitfightpage = new UnitFightPage();
		mapselectpage = new MapSelectPage();
		campaignpage = new CampaignPage();
	}
	
	//-------------------------------------------------------------
	public void GoToPage(Page page, PageTransitionType transition = PageTransitionType.Immediate) {
		if (currentPage == page)
		{
			return;
		}

    	ConsoleLog.Log ("goto " + page);

		Analytics.Instance.logScreen(page.ToString());
		
    	if (currentPage == null) {
        	currentPage = page;
       		pagecontainer.AddChild(currentPage);
    	} else {
        	// Default case includes PageTransitionType.Immediate
        	switch(transition) {
        	case PageTransitionType.Immediate:
       		default: {
           		newPage = page;
				newPage.x = 0.0f;
            	previousPage = currentPage;
            	pagecontainer.AddChild(newPage);
            	pagecontainer.RemoveChild(currentPage);
            	currentPage = newPage;
          		break;
			}
			case PageTransitionType.SlideX: {
			
				newPage = page;
				newPage.x = Futile.screen.width;
            	pagecontainer.AddChild(newPage);
            	timer = 0.0f;
      
				EventManager.Instance.Update += GoToPageUpdate;
          		break;
			}
        	}
    	}
	}

	//-------------------------------------------------------------
	public void UnlockPremiumContent()
	{
		IAP.Instance.Buy("com.lordenex.frontwars.premium", UnlockPremiumContentCallback);
	}

	//-------------------------------------------------------------
	public void UnlockAxisCampaign()
	{
		IAP.Instance.Buy("com.lordenex.frontwars.axiscampaign", UnlockAxisCampaignCallback);
	}
		
	//-------------------------------------------------------------
	public void UnlockPremiumContentCallback(IAP.eTransactionResult tr)
	{
		if (tr == IAP.eTransactionResult.Succeeded)
		{
			ConsoleLog.Log("Unlock premium content");
			
			Instance.Profile.Dictionary["step1unlock"] = true;
			Instance.Profile.Dictionary["step2unlock"] = true;
			
			Instance.Profile.Save(true);
			Data.free_limited = false;
			currentPage.HandleAddedToStage();
		}
		else
		{
			EventManager.Instance.InvokeNextFrame(() => {
				
				Instance.MessageBox.Show("stdmessagebox", 600, 300);
				Instance.MessageBox.SetText("txt", "Purchase Failed, Try again?");
				Instance.MessageBox.SetActionOnButton(
				              	"btnok", "Ok",
				              () => { 
									Instance.MessageBox.Close(); UnlockPremiumContent();
								});
				Instance.MessageBox.SetActionOnButton(
				              	"btncancel", "Cancel",
				              () => { 
									
									Instance.MessageBox.Close();
								});
			});
		}
	}
	
	//-------------------------------------------------------------
	public void UnlockAxisCampaignCallback(IAP.eTransactionResult tr)
	{
		if (tr == IAP.eTransactionResult.Succeeded)
		{
			ConsoleLog.Log("Unlock Axis Campaign succeeded");
			
			Instance.Profile.Dictionary["ula"] = true;
			
			Instance.Profile.Save(true);
			currentPage.HandleAddedToStage();
		}
		else
		{
			EventManager.Instance.InvokeNextFrame(() => {
				Instance.MessageBox.Show("stdmessagebox", 600, 300);
				Instance.MessageBox.SetText("txt", "Purchase Failed, Try again?");
				Instance.MessageBox.SetActionOnButton(
				              	"btnok", "Ok",
				              () => { 
					Instance.MessageBox.Close(); UnlockAxisCampaign();
				});
				Instance.MessageBox.SetActionOnButton(
				              	"btncancel", "Cancel",
				              () => { 
					
					Instance.MessageBox.Close();
				});
			});
		}
	}

	//-------------------------------------------------------------
	//slide left
	protected void GoToPageUpdate (float _fDelta) {
        timer += _fDelta;
        

        currentPage.x = Mathf.Lerp(0.0f, -Futile.screen.width, timer);
		
        newPage.x = currentPage.x + Futile.screen.width;
		
        if (timer >= 1.0f) {
						
			pagecontainer.RemoveChild(currentPage);
			
            previousPage = currentPage;
            currentPage = newPage;
            EventManager.Instance.Update -= GoToPageUpdate;
        }
	}


	//-------------------------------------------------------------
	void OnApplicationPause(bool paused) {

		ConsoleLog.Log("OnApplicationPause: " + paused);
		
		if (paused){
			Backgrounded = true;
			EventManager.Instance.EnterBackGround();
			onbackgroundtime = (int)((DateTime.UtcNow - epochStart).TotalSeconds) + 600;
			profile.Save(true);

			Analytics.Instance.logEvent("gameexit");

		} else{
			Backgrounded = false;
			
			if (Verified == false &&Data.free_limited == false)
			{
				CheckReceipt();
			}
			EventManager.Instance.EnterForeGround();

			Analytics.Instance.logEvent("gameresume");

			if (currentPage != null) {
				currentPage.HandleAddedToStage();
			}
		}
	}
	
	//-------------------------------------------------------------
	private void RegisteriOSSystemNotifications ()
	{
	}
	
	//-------------------------------------------------------------
	private void PreloadFX(string particles)
	{
		Resources.Load("Prefabs/FX/" + particles);
	}
	
	//-------------------------------------------------------------
	private void PreloadAllFX()
	{
		PreloadFX("CFXM_GroundHit" + Futile.resourceSuffix);
		PreloadFX("CFX_Explosion+Text" + Futile.resourceSuffix);
		PreloadFX("FX Comic MuzzleFlash Pistol BANG" + Futile.resourceSuffix);
		PreloadFX("FX Comic MuzzleFlash Machine Gun BANG" + Futile.resourceSuffix);
		PreloadFX("FX Comic MuzzleFlash WOOSH" + Futile.resourceSuffix);
		PreloadFX("FX Comic MuzzleFlash POW" + Futile.resourceSuffix);
		PreloadFX("CFXM_ExplosionOnMap" + Futile.resourceSuffix);
	}
	
	//-------------------------------------------------------------
	public IEnumerator OpenFacebookPage()
	{
		if (Application.platform == RuntimePlatform.Android) yield break;

		Application.OpenURL("fb://profile/FACEBOOK_PAGE_ID");	
		yield return new WaitForSeconds(1.0f);
		
		if (Backgrounded == false)
			Application.OpenURL("https://www.facebook.com/frontwars");
		
	}
	
	//-------------------------------------------------------------
	public IEnumerator OpenTwitterPage()
	{
		if (Application.platform == RuntimePlatform.Android) yield break;
		
		Application.OpenURL("twitter:///user?screen_name=FrontWars");
		yield return new WaitForSeconds(1.0f);
		
		if (Backgrounded == false)
			Application.OpenURL("https://twitter.com/FrontWars");
		
	}
	
	//-------------------------------------------------------------
	public IEnumerator OpenGooglePlusPage()
	{
		if (Application.platform == RuntimePlatform.Android) yield break;
		
		Application.OpenURL("gplus://plus.google.com/+Lordenex");
		yield return new WaitForSeconds(1.0f);
		
		if (Backgrounded == false)
			Application.OpenURL("https://plus.google.com/+Lordenex");
	}
	
	//-------------------------------------------------------------
	public IEnumerator OpenPSMPage()
	{
		if (Application.platform == RuntimePlatform.PSP2)
		{
			yield return new WaitForSeconds(1.0f);

			Application.OpenURL("http://p0.dl.playstation.net/p0/psns/psnschk.htm?a=psns%3Abrowse%3Fproduct%3DPSM_PRODUCT_ID&type=psm");
		}
	}

	//-------------------------------------------------------------
	void OnProfileLoaded() {
	}
	
	//-------------------------------------------------------------
	void OnProfileChanged() {
	}

	//-------------------------------------------------------------
	//console handling
	public void HandleMultiTouch(FTouch[] touches) {
		if (Data.console == false) return;

		bool wastopright = topright;
		bool wasbottomleft = bottomleft;

		topright = false;
		bottomleft = false;

		foreach (FTouch touch in touches)
		{
			if (toprightrect.Contains(touch.position))
				topright = true;
			
			if (bottomleftrect.Contains(touch.position))
				bottomleft = true;
			
		}

		if (wastopright == false || wasbottomleft == false)
		{
			if (bottomleft == true && topright == true)
			{
				Console.Instance.Toggle();
				ConsoleLog.Log("Toggle");
			}
		}
	}
	
	//-------------------------------------------------------------
	void applicationDidEnterBackground(){
	}
	
	//-------------------------------------------------------------
	void applicationDidBecomeActive(){
	}

	//-------------------------------------------------------------
	void applicationDidReceiveMemoryWarning(){
	}
	
	//-------------------------------------------------------------
	void applicationWillResignActive(){
	}
	
	//-------------------------------------------------------------
	void applicationWillTerminate(){
	}
	
	//-------------------------------------------------------------
	void Update () {
		
		float deltatime = Time.smoothDeltaTime;

		if (Data.console)
		{
			if (Input.GetKeyDown(KeyCode.BackQuote) || Input.GetKeyDown(KeyCode.Quote) || Input.GetKeyDown(KeyCode.DoubleQuote) || Input.GetKeyDown(KeyCode.Q))
			{
				Console.Instance.Toggle();
			}
			else if (UnityEngine.Input.GetKeyDown(KeyCode.KeypadPlus))
			{
				Time.timeScale *= 2.0f;
				Time.timeScale = Mathf.Clamp(Time.timeScale, 0.1f, 2.0f);
				ConsoleLog.Log("Time Scale = "+ Time.timeScale);
			}
			else if (UnityEngine.Input.GetKeyDown(KeyCode.KeypadMinus))
			{
				Time.timeScale *= 0.5f;
				Time.timeScale = Mathf.Clamp(Time.timeScale, 0.1f, 2.0f);
				ConsoleLog.Log("Time Scale = "+ Time.timeScale);
			}
			else if (Console.Instance.Container.stage != null)
			{
				Console.Instance.HandleKeyEvent();
			}
		}
		
		if (Input.GetKeyDown(KeyCode.R) && gamepage.stage != null)
		{
			gamepage.ZoomIn();
		}
		if (Input.GetKeyDown(KeyCode.F) && gamepage.stage != null)
		{
			gamepage.ZoomOut(false);
		}
		if (Input.GetKeyDown(KeyCode.G) && gamepage.stage != null)
		{
			if (TileMap.Instance.SelectedSector != null)
				gamepage.ScrollTo(TileMap.Instance.SelectedSector.MapX, TileMap.Instance.SelectedSector.MapY, true);
			else
				gamepage.ResetScroll();
		}

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			EventManager.Instance.Back();
		}

		EventManager.Instance.DoUpdate(TimeScale * deltatime);
		
		if (Paused == false)
			EventManager.Instance.DoStepLogic(deltatime);
	}
}
