/*
 * Runs a modal shop panel where the local player picks a unit from a building's roster and pays
 * for it to appear on a tile sector. The constructor builds every sprite once with placeholder
 * content, and Init then fills up to seven unit slots and the focus order for one building before
 * the menu is added to the stage. OnTouchUnit is the single place that refreshes the cursor,
 * preview, cost, stats and Buy button state; touches, Init, stage entry and pad focus all route
 * through it. When a pad controller is in use, OnUpdateInputs moves focus through focuslist each
 * frame. Close detaches the menu and fires the caller's callback once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuyMenu : FContainer, FSingleTouchableInterface, FCapturedTouchableInterface
{
	protected FSliceSprite background;
	protected FDFontLabel banklabel;

	protected StdButton btnbuy;
	protected StdButton btncancel;
	protected FButton btnclose;

	protected FAnimatedSpriteInstance cursor;

	protected FSprite unitbig;
	protected FSprite lockicon;
	protected FDFontLabel costlabel;
	protected FSprite coincost;

	protected FSliceSprite descriptioncontours;
	protected FDFontLabel descriptionmoverange;
	protected FDFontLabel descriptionattackrange;
	protected FPseudoHtmlText descriptiontext;

	protected TileSector sector;

	protected List<FButton> unitsprites = new List<FButton>();
	protected List<FDFontLabel> unitlabels = new List<FDFontLabel>();
	protected List<UnitType> unittypes = new List<UnitType>();

	protected int selected;

	protected Action onclose;

	protected FSprite overlay;

	/// <summary>
	/// Holds the visible unit buttons in reverse slot order, followed by Buy and Cancel. Pad
	/// navigation indexes it through focusindex.
	/// </summary>
	protected List<object> focuslist = new List<object>();
	protected int focusindex;

	protected float cursortimer = 0.0f;
	/// <summary>
	/// Seconds that must pass between analog-stick focus moves. Arrow keys and pad buttons ignore
	/// it.
	/// </summary>
	protected float scrolldelay = 0.15f;

	public BuyMenu()
	{
		overlay = new FSprite("bgblack.png");
		overlay.x = -50.0f;
		overlay.y = -50.0f;
		overlay.width = Futile.screen.width + 100.0f;
		overlay.height = Futile.screen.height + 100.0f;
		overlay.alpha = 0.5f;
		AddChild(overlay);

		// Half the screen height less a 40-unit margin, used to keep the ribbon and bottom buttons
		// on short screens.
		float halfscreenheight = (Futile.screen.halfHeight - (40 * Main.Instance.SpriteScale));

		background = new FSliceSprite("slice1.png", (800 * Main.Instance.SpriteScale), Mathf.Min(620 * Main.Instance.SpriteScale, Futile.screen.height), 50, 50, 50, 50);
		AddChild(background);

		FSprite ribbon = new FSprite("ribbon.png");
		ribbon.x = 0.0f;
		ribbon.y = Mathf.Min(280.0f * Main.Instance.SpriteScale, halfscreenheight);
		AddChild(ribbon);

		banklabel = new FDFontLabel(Main.Instance.MainFont, "10000", (32.0f * Main.Instance.FontScale));
		banklabel.y = ribbon.y;
		banklabel.alignment = FLabelAlignment.Center;

		AddChild(banklabel);

		FSprite bankcoin = new FSprite("coin.png");
		bankcoin.scale = 0.5f;
		bankcoin.anchorX = 0;
		// Places the coin's left edge half the placeholder label's width right of centre, next to
		// the centred amount.
		bankcoin.x = banklabel.textRect.width / 2.0f;
		bankcoin.y = ribbon.y;
		AddChild(bankcoin);

		btnbuy = new StdButton(Language.Get("Buy"));
		btnbuy.x = 150 * Main.Instance.SpriteScale;
		btnbuy.y = -Mathf.Min(250 * Main.Instance.SpriteScale, halfscreenheight - 5 * Main.Instance.SpriteScale);
		AddChild(btnbuy);
		btnbuy.SignalPress += btnbuySignalPress;

		btncancel = new StdButton(Language.Get("Cancel"));
		btncancel.x = -150 * Main.Instance.SpriteScale;
		btncancel.y = -Mathf.Min(250 * Main.Instance.SpriteScale, halfscreenheight - 5 * Main.Instance.SpriteScale);
		AddChild(btncancel);
		btncancel.SignalPress += (FButton button) => {
			Close();
		};

		// Creates seven reusable slots (i from 1 to 7), all showing the allied soldier until Init
		// assigns real types.
		for (int i = 1; i < 8; i++)
		{
			Team team = Team.Allied;
			string elementname = UnitType.Soldier.ToString().ToLower() + "-" + team.ToString().ToLower() + ".png";
			FButton unitsprite = new FButton(elementname, elementname, "Click");
			// Spreads slots across 700 scaled units. At scale 1, slot 1 sits at 87.5 - 350 =
			// -262.5 and slot 7 at 612.5 - 350 = 262.5, 87.5 apart.
			unitsprite.x = (i * 700 * Main.Instance.SpriteScale) / 8.0f - (700 * Main.Instance.SpriteScale) / 2.0f;
			unitsprite.y = Mathf.Min(200 * Main.Instance.SpriteScale, 0.625f * Futile.screen.halfHeight);
			unitsprite.SignalPress += OnTouchUnit;

			unitsprites.Add(unitsprite);
			AddChild(unitsprite);

			// name
			FDFontLabel unitlabel = new FDFontLabel(Main.Instance.AlternateFont, UnitType.Soldier.ToString().ToLower(), (15.0f * Main.Instance.FontScale));
			unitlabel.color = Color.white;
			unitlabel.alignment = FLabelAlignment.Center;
			unitlabel.x = unitsprite.x;
			unitlabel.y = unitsprite.y - unitsprite.sprite.height;

			unitlabels.Add(unitlabel);

			AddChild(unitlabel);

		}

		cursor = new FAnimatedSpriteInstance("cursor");
		cursor.x = unitsprites[0].x;
		cursor.y = unitsprites[0].y;
		cursor.PlayAnim("loop", true, null);
		AddChild(cursor);

		costlabel = new FDFontLabel(Main.Instance.MainFont, "Cost", (32.0f * Main.Instance.FontScale));
		costlabel.x = -150.0f * Main.Instance.SpriteScale;
		costlabel.y = 70 * Main.Instance.SpriteScale;

		AddChild(costlabel);

		coincost = new FSprite("coin.png");
		coincost.anchorX = 0.0f;
		coincost.x = costlabel.x + cursor.width / 2.0f;
		coincost.y = costlabel.y;
		coincost.scale = 0.5f;
		AddChild(coincost);

		unitbig = new FSprite(UnitType.Soldier.ToString().ToLower() + "-" + Team.Allied.ToString().ToLower() + "-big.png");
		unitbig.x = -150 * Main.Instance.SpriteScale;
		unitbig.y = -50 * Main.Instance.SpriteScale;
		AddChild(unitbig);

		lockicon = new FSprite("lockicon.png");
		lockicon.x = -150 * Main.Instance.SpriteScale;
		lockicon.y = -50 * Main.Instance.SpriteScale;
		AddChild(lockicon);
		lockicon.isVisible = false;

		descriptioncontours = new FSliceSprite("slice3.png", (300 * Main.Instance.SpriteScale), (250 * Main.Instance.SpriteScale), 50, 50, 50, 50);
		descriptioncontours.x = 200 * Main.Instance.SpriteScale;
		descriptioncontours.y = -50 * Main.Instance.SpriteScale;
		AddChild(descriptioncontours);
		// move range
		// attack range
		descriptionmoverange = new FDFontLabel(Main.Instance.AlternateFont, "Move Range: ", (26.0f * Main.Instance.FontScale));
		descriptionmoverange.alignment = FLabelAlignment.Left;
		descriptionmoverange.x = 70.0f * Main.Instance.SpriteScale;
		descriptionmoverange.y = 40.0f * Main.Instance.SpriteScale;

		AddChild(descriptionmoverange);

		descriptionattackrange = new FDFontLabel(Main.Instance.AlternateFont, "Attack Range: ", (26.0f * Main.Instance.FontScale));
		descriptionattackrange.alignment = FLabelAlignment.Left;
		descriptionattackrange.x = 70.0f * Main.Instance.SpriteScale;
		descriptionattackrange.y = 10.0f * Main.Instance.SpriteScale;

		AddChild(descriptionattackrange);

		// Fills the description with the soldier's text so the panel has content before the first
		// OnTouchUnit call replaces it.
		Dictionary<string, object> unitinfo = Data.UnitInfos[UnitType.Soldier.ToString()] as Dictionary<string, object>;
		string description = unitinfo.GetFieldValue<string>("Description");
		descriptiontext = new FPseudoHtmlText(
			Main.Instance.AlternateFont,
			(int)((26.0f * Main.Instance.SpriteScale)),
			description,
			new FTextParams(),
			(270 * Main.Instance.SpriteScale),
			PseudoHtmlTextAlign.Left,
			0.0f, null);
		descriptiontext.x = 210.0f * Main.Instance.SpriteScale;
		descriptiontext.y = -90.0f * Main.Instance.SpriteScale;

		AddChild(descriptiontext);

		btnclose = new FButton("btnclose.png");
		btnclose.x = 400 * Main.Instance.SpriteScale;
		btnclose.y = Mathf.Min(310 * Main.Instance.SpriteScale, Futile.screen.halfHeight);
		btnclose.anchorX = 1.0f;
		btnclose.anchorY = 1.0f;
		btnclose.ClickSoundName = "Click";
		btnclose.SignalPress += (FButton button) => {
			Close();
		};

		AddChild(btnclose);
	}

	void Close()
	{
		// onclose is cleared after its first call, so a second Close from Back or another button
		// does not run the caller's callback again.
		RemoveFromContainer();
		if (onclose != null)
		{
			onclose();
			onclose = null;
		}
	}

	void btnbuySignalPress(FButton button)
	{
		// selected indexes unittypes, which holds one entry per shown slot. sector must already
		// have been set by Init.
		UnitType type = unittypes[selected];
		FWPlayer currentPlayer = Game.Instance.GetCurrentPlayer();

		Dictionary<string, object> unitinfo = Data.UnitInfos[type.ToString()] as Dictionary<string, object>;
		int price = unitinfo.GetFieldValue<int>("Price");

		// Credits are checked again here even though OnTouchUnit only wires this handler when they
		// are enough.
		if (currentPlayer.credits >= price)
		{
			currentPlayer.credits -= price;

			Team team = Game.Instance.GetCurrentPlayer().team;

			// Spawn action with short keys. uid takes the current UnitNumber before the
			// post-increment, so the next purchase gets the following number.
			Dictionary<string, object> newunit = new Dictionary<string, object>() { 
				{ "type", (int)(global::ActionType.ActionSpawnUnit) }, 
				{ "uid" , Game.Instance.UnitNumber++ }, 
				{ "utp", (int)type }, 
				{ "utm", (int)team }, 
				{ "x" , sector.MapX }, 
				{ "y", sector.MapY },
				{ "p", price },
			};

			// The action is queued first, then applied locally at once with the true flag, and
			// only then does the menu close.
			Game.Instance.AddAction(newunit);
			Game.Instance.ExecuteCreateUnitAction(newunit, true);
			FSoundManager.PlaySound("Buy");

			Close();
		}
	}

	public void Init(TileSector sector, BuildingType type, System.Action actiononclose)
	{
		this.onclose = actiononclose;
		FWPlayer currentPlayer = Game.Instance.GetCurrentPlayer();
		Team team = currentPlayer.team;

		// For a non-local current player it returns after storing the callback, so sector, slots
		// and focus list keep whatever the previous Init set.
		if (!currentPlayer.IsLocalPlayer)
		{
			return;
		}

		FSoundManager.PlaySound("Click");


		this.sector = sector;
		// Credits are shown divided by ten (integer division): 1500 credits display as 150, and
		// 1509 also show 150.
		banklabel.text = ((currentPlayer.credits / 10)).ToString();

		unittypes.Clear();
		focuslist.Clear();
		for (int i = 1; i < 8; i++)
		{
			FButton unit = unitsprites[i - 1];
			FLabel unitlabel = unitlabels[i - 1];
			UnitType unittype = UnitType.NumTypes;
			// Slots past the end of the building's list, or whose entry is NumTypes, are hidden
			// and get no unittypes or focus entry.
			if (i - 1 < Data.UnitsByBuilding[(int)type].Length)
			{
				unittype = Data.UnitsByBuilding[(int)type][i - 1];
			}
			if (unittype == UnitType.NumTypes)
			{
				unit.isVisible = false;
				unitlabel.isVisible = false;
			}
			else 
			{
				unittypes.Add(unittype);
				unit.isVisible = true;
				unitlabel.isVisible = true;

				string translatedName = Language.Get(unittype.ToString());

				// Only names of 12 characters or more wrap. A 14-character name with one space
				// becomes two lines.
				if (translatedName.Length >= 12)
				{
					// Replace the spaces with a \n
					translatedName = translatedName.Replace(' ', '\n');
				}
				unitlabel.text = translatedName;

				string elementname = unittype.ToString().ToLower() + "-" + team.ToString().ToLower() + ".png";

				unit.SetElements(elementname, elementname, null);

				focuslist.Add(unit);
			}
		}

		// After reversal the last shown unit is at index 0, which pad focus starts on when the
		// menu is added to the stage.
		focuslist.Reverse();

		focuslist.Add(btnbuy);
		focuslist.Add(btncancel);

		selected = 0;

		// On tutorial steps 24 and 26 Cancel is disabled and the close button is hidden. Step 26
		// also preselects slot 2.
		if (Main.Instance.Tutorial.Step == 24 || Main.Instance.Tutorial.Step == 26)
		{
			btncancel.SetElements("btnDisabled.png", "btnDisabled.png", null);
			btncancel.ClickSoundName = null;
			btncancel.ClearSignalPress();
			btnclose.isVisible = false;


			if (Main.Instance.Tutorial.Step == 26)
			{
				selected = 2;
			}
		}
		else
		{
			btncancel.SetElements("btnNormal.png", "btnClicked.png", null);
			// Clearing first drops the constructor's handler and any from earlier Init calls, so
			// one press calls Close once.
			btncancel.ClearSignalPress();
			btncancel.SignalPress += (FButton button) => {
				Close();
			};
			btnclose.isVisible = true;
		}

		// Refreshes the panel for the preselected slot. HandleAddedToStage calls this again when
		// the menu is shown.
		OnTouchUnit(unitsprites[selected]);
	}

	public void OnTouchUnit(FButton btn)
	{
		ConsoleLog.Log("OnTouchUnit");

		FWPlayer player = Game.Instance.GetCurrentPlayer();

		// The pressed button's position in unitsprites becomes the selection used by Buy and by
		// later refreshes.
		selected = unitsprites.IndexOf(btn);

		cursor.x = btn.x;
		cursor.y = btn.y;

		UnitType type = unittypes[selected];

		string bigelementname = type.ToString().ToLower() + "-" + player.team.ToString().ToLower() + "-big.png";
		unitbig.ChangeElement(bigelementname);

		Dictionary<string, object> unitinfo = Data.UnitInfos[type.ToString()] as Dictionary<string, object>;
		int price = unitinfo.GetFieldValue<int>("Price");
		// Cost uses the same divide-by-ten display as the bank: a price of 250 shows 25.
		costlabel.text = (price / 10).ToString();
		costlabel.y = 70 * Main.Instance.SpriteScale;
		// The three aircraft types move the cost label from 70 to -150 scaled units. The coin
		// follows it just below.
		if (type == UnitType.Bomber || type == UnitType.FighterAircraft || type == UnitType.TransportAircraft)
		{
			costlabel.y = - 150 * Main.Instance.SpriteScale;
		}
		// Uses the cursor's width as the gap between the cost label and its coin, as the
		// constructor does.
		coincost.x = costlabel.x + cursor.width / 2.0f;
		coincost.y = costlabel.y;

		descriptiontext.SetText(Language.Get(type.ToString() + "Desc"));

		Dictionary<string, object> unitdata = Data.UnitDatas[type.ToString()] as Dictionary<string, object>;
		int attackrangemax = unitdata.GetFieldValue<int>("AttackRangeMax");
		descriptionmoverange.text = (Language.Get("Move Range").Clamp(10) + ":   \t" + unitdata.GetFieldValue<int>("MoveRange").ToString());

		// An AttackRangeMax of zero shows the "Cannot attack" text instead of a min-max range.
		if (attackrangemax == 0)
		{
			descriptionattackrange.text = Language.Get("Cannot attack").Clamp(10);
		}
		else
		{
			descriptionattackrange.text = (Language.Get("Attack Range").Clamp(10) + ": \t"  + unitdata.GetFieldValue<int>("AttackRangeMin").ToString() + "-" + attackrangemax.ToString());
		}
		
		// likelocked is true when the Jeep is still locked behind the social-page like. It stays
		// true only while the profile lacks a true "fblike".
		bool likelocked = false;
		lockicon.isVisible = false;

		if (Data.facebookunlock && type == UnitType.Jeep)
		{
			likelocked = true;

			if (Main.Instance.Profile.Dictionary.ContainsKey("fblike") 
				&& Main.Instance.Profile.Dictionary.GetFieldValue<bool>("fblike"))
			{
				likelocked = false;
			}
			else
			{
				lockicon.isVisible = true;
			}
		}

		// When locked, Buy is replaced by the like button and the method returns early, so the
		// credit and tutorial checks below are skipped.
		if (likelocked)
		{
			btnbuy.label.text = string.Empty;
			btnbuy.ClickSoundName = "Click";
			btnbuy.SetElements("btnFbLikeNormal.png", "btnFbLikeClicked.png", null);
			btnbuy.ClearSignalPress();
			btnbuy.SignalPress += (FButton b) => 
			{ 
				// Without an FB login, pressing starts FacebookManager initialisation. When logged
				// in, it opens the fixed profile URL.
				if (!FB.IsLoggedIn)
				{
					FacebookManager.Instance.Init();
				}
				else 
				{
					Application.OpenURL("fb://profile/100000000000000");
				}
			};

			return;
		}

		// Buy is enabled only if credits cover the price, tutorial step 24 is on the Soldier and
		// step 26 is on the APC. Otherwise it stays disabled.
		if (player.credits >= price && (Main.Instance.Tutorial.Step != 24 || type == UnitType.Soldier) && (Main.Instance.Tutorial.Step != 26 || type == global::UnitType.APC))
		{
			btnbuy.label.text = Language.Get("Buy").ToUpper();
			btnbuy.ClickSoundName = "Click";
			btnbuy.SetElements("btnNormal.png", "btnClicked.png", null);
			// Handlers are cleared before re-adding, so repeated selections never stack purchase
			// handlers.
			btnbuy.ClearSignalPress();
			btnbuy.SignalPress += btnbuySignalPress;
		}
		else
		{
			btnbuy.label.text = Language.Get("Buy").ToUpper();
			btnbuy.SetElements("btnDisabled.png", "btnDisabled.png", null);
			btnbuy.ClickSoundName = null;
			// With all handlers cleared and no click sound, the disabled Buy button does nothing
			// when pressed.
			btnbuy.ClearSignalPress();
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Registers for touches. HandleRemovedFromStage removes this registration.
		Futile.touchManager.AddSingleTouchTarget(this);

		OnTouchUnit(unitsprites[selected]);

		// The back event closes the menu while it is on stage and is unhooked on removal.
		EventManager.Instance.OnBack += Close;

		focusindex = 0;
		if (focuslist.Count == 0)
		{
			return;
		}

		// Per-frame input polling is hooked only for pad controllers, and only when there is
		// something to focus.
		if (Data.padcontroller)
		{
			EventManager.Instance.Update += OnUpdateInputs;
			// Focusing a unit button emulates a touch on it rather than scaling it.
			FocusOn(focuslist[focusindex]);
		}
	}

	public override void HandleRemovedFromStage()
	{
		// Unhooks input before clearing focus so no further focus moves run after removal.
		EventManager.Instance.Update -= OnUpdateInputs;
		if (focuslist.Count > 0)
		{
			// Resets the scale of whichever entry was focused last.
			FocusOff(focuslist[focusindex]);
		}
		EventManager.Instance.OnBack -= Close;
		base.HandleRemovedFromStage();
		Futile.touchManager.RemoveSingleTouchTarget(this);
	}
	
	public bool HandleSingleTouchBegan(FTouch touch)
	{
		ConsoleLog.Log(touch.position.ToString());
		// Returns true for every touch that begins, claiming it.
		return true;
	}
	
	public void HandleSingleTouchMoved(FTouch touch)
	{
	}
	
	public void HandleSingleTouchEnded(FTouch touch)
	{
	}
	
	public void HandleSingleTouchCanceled(FTouch touch)
	{
	}
	
	public override int touchPriority
	{
		get
		{
			// Priority used to rank this touch target against other touchables.
			return 10;
		}
	}


	protected void OnUpdateInputs(float dt)
	{
		if (focuslist.Count == 0)
		{
			return;
		}

		// The timer counts down every frame. A stick push only moves focus once it reaches zero or
		// below.
		if (cursortimer > 0.0f)
		{
			cursortimer -= dt;
		}

		float xaxis = Input.GetAxis("Horizontal");
		float yaxis = Input.GetAxis("Vertical");

		if ((xaxis > 0.8f && cursortimer <= 0.0f) || Input.GetKeyDown(KeyCode.JoystickButton9) || Input.GetKeyDown(KeyCode.RightArrow))
		{
			cursortimer = scrolldelay;
			FSoundManager.PlaySound("Click");
			FocusOff(focuslist[focusindex]);
			// Right (and Up) step focus one place back with wrap-around. With five entries at
			// index 0, focus goes to index 4, which is Cancel.
			focusindex = ((focusindex - 1) < 0 ? (focuslist.Count - 1) : (focusindex - 1)) % focuslist.Count;
			FocusOn(focuslist[focusindex]);
		}
		else if ((xaxis < -0.8f && cursortimer <= 0.0f) || Input.GetKeyDown(KeyCode.JoystickButton11) || Input.GetKeyDown(KeyCode.LeftArrow))
		{
			cursortimer = scrolldelay;
			FSoundManager.PlaySound("Click");
			FocusOff(focuslist[focusindex]);
			// Left (and Down) step focus one place forward, so index 4 of five wraps to 0.
			focusindex = (focusindex + 1) % focuslist.Count;
			FocusOn(focuslist[focusindex]);
		}

		// The vertical check is separate from the horizontal one, so a diagonal push can move
		// focus twice in one frame.
		if ((yaxis > 0.8f && cursortimer <= 0.0f) || Input.GetKeyDown(KeyCode.JoystickButton8) || Input.GetKeyDown(KeyCode.UpArrow))
		{
			cursortimer = scrolldelay;
			FSoundManager.PlaySound("Click");
			FocusOff(focuslist[focusindex]);
			focusindex = ((focusindex - 1) < 0 ? (focuslist.Count - 1) : (focusindex - 1)) % focuslist.Count;
			FocusOn(focuslist[focusindex]);
		}
		else if ((yaxis < -0.8f && cursortimer <= 0.0f) || Input.GetKeyDown(KeyCode.JoystickButton10) || Input.GetKeyDown(KeyCode.DownArrow))
		{
			cursortimer = scrolldelay;
			FSoundManager.PlaySound("Click");
			FocusOff(focuslist[focusindex]);
			focusindex = (focusindex + 1) % focuslist.Count;
			FocusOn(focuslist[focusindex]);
		}

		// Any of these confirm buttons presses the focused entry through TriggerFocusedObject.
		if (Input.GetKeyDown(KeyCode.JoystickButton0) || Input.GetKeyDown(KeyCode.JoystickButton2) || Input.GetKeyDown(KeyCode.JoystickButton3) || Input.GetKeyDown(KeyCode.Y))
		{
			TriggerFocusedObject(focuslist[focusindex]);
		}

		if (Input.GetKeyDown(KeyCode.JoystickButton1))
		{
			// Goes through the shared back event, so a pad cancel reaches Close like any other
			// back request.
			EventManager.Instance.Back();
		}
	}

	private void FocusOn(object o)
	{
		// Matches exact runtime types only, so a subclass of FButton or StdButton other than
		// StdButton itself is ignored here.
		if (o.GetType() == typeof(StdButton))
		{
			StdButton b = o as StdButton;
			b.scale = 1.1f;
		}
		else if (o.GetType() == typeof(FButton))
		{
			FButton b = o as FButton;
			// Emulates a touch at the button's origin instead of scaling it, so focusing a unit
			// goes through the same press path as touching it.
			Futile.touchManager.EmulateTouch(b.LocalToScreen(Vector2.zero));
		}
		else if (o.GetType() == typeof(GameObject))
		{
			GameObject go = o as GameObject;
			FSpriteComponent sc = go.GetComponent<FSpriteComponent>();
			// For GameObjects, a plain sprite component is used if present. Otherwise an animated
			// sprite component is looked up.
			if (sc == null)
			{
				FAnimatedSpriteComponent fsc = go.GetComponent<FAnimatedSpriteComponent>();
				fsc.Sprite.scale = 1.1f;
			}
			else 
			{
				sc.Sprite.scale = 1.1f;
			}
		}
	}

	private void FocusOff(object o)
	{
		if (o.GetType() == typeof(StdButton))
		{
			StdButton b = o as StdButton;
			b.scale = 1.0f;
		}
		else if (o.GetType() == typeof(FButton))
		{
			FButton b = o as FButton;
			// Unit buttons are reset to scale 1.0 here even though FocusOn does not scale them.
			b.scale = 1.0f;
		}
		else if (o.GetType() == typeof(GameObject))
		{
			GameObject go = o as GameObject;
			FSpriteComponent sc = go.GetComponent<FSpriteComponent>();
			if (sc == null)
			{
				FAnimatedSpriteComponent fsc = go.GetComponent<FAnimatedSpriteComponent>();
				fsc.Sprite.scale = 1.0f;
			}
			else 
			{
				sc.Sprite.scale = 1.0f;
			}
		}
	}

	private void TriggerFocusedObject(object o)
	{
		if (o.GetType() == typeof(StdButton))
		{
			StdButton b = o as StdButton;
			// Both button kinds are pressed by emulating a touch at their local origin converted
			// to screen space.
			Futile.touchManager.EmulateTouch(b.LocalToScreen(Vector2.zero));
		}
		else if (o.GetType() == typeof(FButton))
		{
			FButton b = o as FButton;
			Futile.touchManager.EmulateTouch(b.LocalToScreen(Vector2.zero));
		}
		else if (o.GetType() == typeof(GameObject))
		{
			GameObject go = o as GameObject;
			// GameObjects are touched at their world transform position.
			Futile.touchManager.EmulateTouch(go.transform.position);
		}
	}
}
