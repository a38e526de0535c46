using UnityEngine;


public class CreditsPage : MenuPage
{
	public CreditsPage()
	{
		float addedwidth = 0;
		if(Futile.screen.width > Main.Instance.Splashbg.width)
		{
			// Half the extra width on each side, keeping buttons over the splash image; a screen
			// 200 wider than the image gives 100.
			addedwidth = (Futile.screen.width - Main.Instance.Splashbg.width)/2;
		}

		int fontsize = 32;
		int titlesize = 24;
		FContainer creditpanel = new FContainer();

		FSprite panelbg = new FSprite("minimapbackground.png");
		panelbg.scale = 2;
		creditpanel.AddChild(panelbg);


		FContainer titles = new FContainer();

		// Vertical positions are multiplied by SpriteScale and font sizes by FontScale so the
		// layout keeps its proportions at every resolution.
		FDFontLabel l = new FDFontLabel(Main.Instance.MainFont, "PIXELFORGE STUDIO", 50 *Main.Instance.FontScale);
		l.x = 0;
		l.y = 220 *Main.Instance.SpriteScale;
		l.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(l);

		FDFontLabel c = new FDFontLabel(Main.Instance.MainFont, "CODE", fontsize *Main.Instance.FontScale);
		c.x = 0;
		c.y = 175 *Main.Instance.SpriteScale;
		c.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(c);
		
		FDFontLabel cname = new FDFontLabel(Main.Instance.MainFont, "ALEX MARTIN", titlesize *Main.Instance.FontScale);
		cname.x = 0;
		cname.y = 140 *Main.Instance.SpriteScale;
		cname.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(cname);

		FDFontLabel g = new FDFontLabel(Main.Instance.MainFont, "GRAPHICS", fontsize *Main.Instance.FontScale);
		g.x = 0;
		g.y = 100 *Main.Instance.SpriteScale;
		g.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(g);

		FDFontLabel gname = new FDFontLabel(Main.Instance.MainFont, "SAM 'BRUSHY' RIVERA", titlesize *Main.Instance.FontScale);
		gname.x = 0;
		gname.y = 60 *Main.Instance.SpriteScale;
		gname.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(gname);

		FDFontLabel gd = new FDFontLabel(Main.Instance.MainFont, "GAME DESIGN / LEVEL DESIGN", fontsize *Main.Instance.FontScale);
		gd.x = 0;
		gd.y = 20 *Main.Instance.SpriteScale;
		gd.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(gd);

		FDFontLabel gdname = new FDFontLabel(Main.Instance.MainFont, "ALEX MARTIN\nJORDAN LEE", titlesize *Main.Instance.FontScale);
		gdname.x = 0;
		gdname.y = -20 *Main.Instance.SpriteScale;
		gdname.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(gdname);

		FDFontLabel q = new FDFontLabel(Main.Instance.MainFont, "TESTERS & Q.A.", fontsize *Main.Instance.FontScale);
		q.x = 0;
		q.y = -65 *Main.Instance.SpriteScale;
		q.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(q);

		FDFontLabel qname = new FDFontLabel(Main.Instance.MainFont, "CHRIS DUPONT\nDANA MOREAU\nROBIN CLARKE", titlesize *Main.Instance.FontScale);
		qname.x = 0;
		qname.y = -120 *Main.Instance.SpriteScale;
		qname.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(qname);

		FDFontLabel mm = new FDFontLabel(Main.Instance.MainFont, "MUSIC BY:\nTUNESMITH", titlesize *Main.Instance.FontScale);
		mm.x = -200 *Main.Instance.SpriteScale;
		mm.y = -200 *Main.Instance.SpriteScale;

		mm.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(mm);

		FDFontLabel thx = new FDFontLabel(Main.Instance.MainFont, "SPECIAL THANKS:\nTAYLOR GRANT AND FUTILE COMMUNITY\nMORGAN 'BRIGHTSPARK' WELLS\nKAI TANAKA & RIO SATO", titlesize *Main.Instance.FontScale);
		thx.x = 150 *Main.Instance.SpriteScale;
		thx.y = -200 *Main.Instance.SpriteScale;
		thx.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(thx);
		
		creditpanel.AddChild(titles);

		// The panel is centred, so every offset inside it is measured from the screen centre.
		creditpanel.SetPosition(Futile.screen.halfWidth, Futile.screen.halfHeight);

		
		AddChild(creditpanel);

		StdButton b1 = new StdButton(Language.Get("Back"));
		b1.SignalRelease += delegate(FButton button) {
			OnBtnBack();
		};

		// Pinned to the top-left corner of the splash area, inset by addedwidth.
		b1.SetPosition(addedwidth+b1.GetWidth()/2,Futile.screen.height - (b1.GetHeight()/2));
		AddChild(b1);
		// Buttons go into focuslist so the page can move focus between them.
		focuslist.Add(b1);


		FButton b2 = new FButton("mailicon.png","mailicon.png","Click");
		b2.SignalRelease += delegate(FButton b) {

			// When a console log exists it handles the report itself; the e-mail fallback is used
			// only without one.
			if(ConsoleLog.Instance != null)
			{
				ConsoleLog.Instance.SendLog();
			}
			else
			{
				string body = SystemInfo.deviceType.ToString() + " - " + SystemInfo.deviceModel.ToString() + " - " + SystemInfo.deviceName.ToString();
				
				string mailto = "support@studio.example";
				string subject = "[FrontWarsSupport]";
				// The body carries the bundle version, the profile's Game Center id and the device
				// description so the report identifies the build, player and device.
				string body2 = "Please describe the bug here: \n\n\n----" + BundleVersionBindings.BundleVersion + "\n" + Main.Instance.Profile.GamecenterId + "\n" + body + "\n\n";
				
				// Only the body is URL-escaped; the address and subject are inserted as they are.
				Application.OpenURL("mailto:" + mailto + "?subject=" + subject + "&body=" + body2.ToEscapeURL());
			}
		};

		// Mirrors the back button at the top-right, using b1's size so both sit at the same
		// height.
		b2.SetPosition(Futile.screen.width -addedwidth - b1.GetWidth()/2,Futile.screen.height - (b1.GetHeight()/2));
		AddChild(b2);
		focuslist.Add(b2);


		FDFontLabel t2 = new FDFontLabel(Main.Instance.MainFont, Language.Get("Send Feedback"), 24  * Main.Instance.FontScale);
		t2.x = b2.x;
		// Placed one button height below the top, just under the mail icon.
		t2.y = Futile.screen.height - b1.GetHeight();
		t2.color = Color.black;
		AddChild(t2);
		
	}

	private void OnBtnBack()
	{
		Main.Instance.GoToPage(Main.Instance.Mainmenupage,PageTransitionType.Immediate);
	}

	override public void HandleAddedToStage()
	{
		base.HandleAddedToStage ();

		// Back events are subscribed only while the page is on stage and removed when it leaves,
		// so a hidden page never reacts to them.
		EventManager.Instance.OnBack += OnBtnBack;
	}
	
	override public void HandleRemovedFromStage()
	{
		EventManager.Instance.OnBack -= OnBtnBack;

		base.HandleRemovedFromStage ();
	}
}
