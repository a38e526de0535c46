/*
 * Builds a fixed credits screen: a doubled background panel centered on screen holding heading and
 * name labels, a back button at the top-left, and a feedback button with a caption at the
 * top-right. Back returns to the main menu immediately, either from the button or from
 * EventManager's OnBack, which is subscribed only while the page is on stage. The feedback button
 * hands off to ConsoleLog when an instance exists, and otherwise opens a prefilled support email.
 */
using UnityEngine;


public class CreditsPage : MenuPage
{
	public CreditsPage()
	{
		// Half of any screen width beyond the splash background, used to keep both top buttons
		// inside the splash area; a 1136-wide screen with a 960-wide splash gives 88 on each side.
		float addedwidth = 0;
		if(Futile.screen.width > Main.Instance.Splashbg.width)
		{
			addedwidth = (Futile.screen.width - Main.Instance.Splashbg.width)/2;
		}

		// fontsize (32) sizes the section headings and titlesize (24) the names under them; both
		// are multiplied by FontScale.
		int fontsize = 32;
		int titlesize = 24;
		FContainer creditpanel = new FContainer();

		FSprite panelbg = new FSprite("minimapbackground.png");
		panelbg.scale = 2;
		creditpanel.AddChild(panelbg);


		// Label positions are offsets from the panel's center, multiplied by SpriteScale, because
		// the panel itself is moved to the screen center below.
		FContainer titles = new FContainer();

		FDFontLabel studiolabel = new FDFontLabel(Main.Instance.MainFont, "PIXELFORGE STUDIO", 50 *Main.Instance.FontScale);
		studiolabel.x = 0;
		studiolabel.y = 220 *Main.Instance.SpriteScale;
		studiolabel.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(studiolabel);

		FDFontLabel codetitle = new FDFontLabel(Main.Instance.MainFont, "CODE", fontsize *Main.Instance.FontScale);
		codetitle.x = 0;
		codetitle.y = 175 *Main.Instance.SpriteScale;
		codetitle.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(codetitle);
		
		FDFontLabel cname = new FDFontLabel(Main.Instance.MainFont, "ALEX MARTIN", titlesize *Main.Instance.FontScale);
		cname.x = 0;
		cname.y = 140 *Main.Instance.SpriteScale;
		cname.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(cname);

		FDFontLabel graphicstitle = new FDFontLabel(Main.Instance.MainFont, "GRAPHICS", fontsize *Main.Instance.FontScale);
		graphicstitle.x = 0;
		graphicstitle.y = 100 *Main.Instance.SpriteScale;
		graphicstitle.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(graphicstitle);

		FDFontLabel gname = new FDFontLabel(Main.Instance.MainFont, "SAM 'BRUSHY' RIVERA", titlesize *Main.Instance.FontScale);
		gname.x = 0;
		gname.y = 60 *Main.Instance.SpriteScale;
		gname.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(gname);

		FDFontLabel designtitle = new FDFontLabel(Main.Instance.MainFont, "GAME DESIGN / LEVEL DESIGN", fontsize *Main.Instance.FontScale);
		designtitle.x = 0;
		designtitle.y = 20 *Main.Instance.SpriteScale;
		designtitle.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(designtitle);

		FDFontLabel gdname = new FDFontLabel(Main.Instance.MainFont, "ALEX MARTIN\nJORDAN LEE", titlesize *Main.Instance.FontScale);
		gdname.x = 0;
		gdname.y = -20 *Main.Instance.SpriteScale;
		gdname.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(gdname);

		FDFontLabel qatitle = new FDFontLabel(Main.Instance.MainFont, "TESTERS & Q.A.", fontsize *Main.Instance.FontScale);
		qatitle.x = 0;
		qatitle.y = -65 *Main.Instance.SpriteScale;
		qatitle.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(qatitle);

		FDFontLabel qname = new FDFontLabel(Main.Instance.MainFont, "CHRIS DUPONT\nDANA MOREAU\nROBIN CLARKE", titlesize *Main.Instance.FontScale);
		qname.x = 0;
		qname.y = -120 *Main.Instance.SpriteScale;
		qname.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(qname);

		FDFontLabel musiclabel = new FDFontLabel(Main.Instance.MainFont, "MUSIC BY:\nTUNESMITH", titlesize *Main.Instance.FontScale);
		musiclabel.x = -200 *Main.Instance.SpriteScale;
		musiclabel.y = -200 *Main.Instance.SpriteScale;

		musiclabel.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(musiclabel);

		FDFontLabel thankslabel = new FDFontLabel(Main.Instance.MainFont, "SPECIAL THANKS:\nTAYLOR GRANT AND FUTILE COMMUNITY\nMORGAN 'BRIGHTSPARK' WELLS\nKAI TANAKA & RIO SATO", titlesize *Main.Instance.FontScale);
		thankslabel.x = 150 *Main.Instance.SpriteScale;
		thankslabel.y = -200 *Main.Instance.SpriteScale;
		thankslabel.color = new Color(.2f ,.2f ,.2f );
		titles.AddChild(thankslabel);
		
		creditpanel.AddChild(titles);

		creditpanel.SetPosition(Futile.screen.halfWidth, Futile.screen.halfHeight);

		
		AddChild(creditpanel);

		StdButton btnback = new StdButton(Language.Get("Back"));
		btnback.SignalRelease += delegate(FButton button) {
			OnBtnBack();
		};

		// Places the button half its size in from the left edge (after addedwidth) and from the
		// top, so its corner touches the top-left of the splash area.
		btnback.SetPosition(addedwidth+btnback.GetWidth()/2,Futile.screen.height - (btnback.GetHeight()/2));
		AddChild(btnback);
		focuslist.Add(btnback);


		FButton btnmail = new FButton("mailicon.png","mailicon.png","Click");
		btnmail.SignalRelease += delegate(FButton b) {

			// When a ConsoleLog instance exists, the log is sent through it and no email is
			// composed here.
			if(ConsoleLog.Instance != null)
			{
				ConsoleLog.Instance.SendLog();
			}
			else
			{
				string deviceinfo = SystemInfo.deviceType.ToString() + " - " + SystemInfo.deviceModel.ToString() + " - " + SystemInfo.deviceName.ToString();
				
				string mailto = "support@studio.example";
				string subject = "[FrontWarsSupport]";
				// The body leaves blank lines for the user's description, then lists the bundle
				// version, the profile's GamecenterId and the device type, model and name below a
				// separator line.
				string mailbody = "Please describe the bug here: \n\n\n----" + BundleVersionBindings.BundleVersion + "\n" + Main.Instance.Profile.GamecenterId + "\n" + deviceinfo + "\n\n";
				
				// Only the body goes through ToEscapeURL; the address and subject are appended as
				// they are.
				Application.OpenURL("mailto:" + mailto + "?subject=" + subject + "&body=" + mailbody.ToEscapeURL());
			}
		};

		// Mirrors the back button at the top-right, using btnback's size so both sit at the same
		// height.
		btnmail.SetPosition(Futile.screen.width -addedwidth - btnback.GetWidth()/2,Futile.screen.height - (btnback.GetHeight()/2));
		AddChild(btnmail);
		focuslist.Add(btnmail);


		FDFontLabel feedbacklabel = new FDFontLabel(Main.Instance.MainFont, Language.Get("Send Feedback"), 24  * Main.Instance.FontScale);
		feedbacklabel.x = btnmail.x;
		// Centered horizontally on the mail icon and placed at the bottom edge of the top button
		// row, since the button centers sit half a button height below the top.
		feedbacklabel.y = Futile.screen.height - btnback.GetHeight();
		feedbacklabel.color = Color.black;
		AddChild(feedbacklabel);
		
	}

	private void OnBtnBack()
	{
		Main.Instance.GoToPage(Main.Instance.Mainmenupage,PageTransitionType.Immediate);
	}

	override public void HandleAddedToStage()
	{
		base.HandleAddedToStage ();

		// Subscribed on entry and removed on exit, so a back event only navigates while this page
		// is shown; without the removal, a later back press would still jump to the main menu.
		EventManager.Instance.OnBack += OnBtnBack;
	}
	
	override public void HandleRemovedFromStage()
	{
		EventManager.Instance.OnBack -= OnBtnBack;

		base.HandleRemovedFromStage ();
	}
}
