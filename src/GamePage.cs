// The in-game page: the map (drag to scroll, zoom), the HUD (player, unit and terrain panels, End Turn, menu) and the in-game menus.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Input and per-frame work are wired only while the page is on stage: HandleAddedToStage registers
/// it as a single-touch target and hooks its handlers to EventManager, and HandleRemovedFromStage
/// undoes both. The info panels are placed from unitinfosstate and terraininfosstate by
/// PlacePanels, so any change to those states must be followed by PlacePanels.
/// </summary>
public class GamePage : InGamePage, FSingleTouchableInterface, FCapturedTouchableInterface
{
	// Hidden: off screen; Position1: shown; Position2: the panels raised to mid-screen, the menu reduced to End Turn.
	public enum MenuState
	{
		Hidden,
		Position1,
		Position2,
	}

	public static int LAUNCHPROMOTUTORIAL = 0;

	protected FContainer mapcontainer = new FContainer();
	protected TileMap map;
	protected PlayerInfo playerinfo;
	protected string playerinfotext;
	protected UnitInfo unitinfo;
	protected TerrainInfo terraininfo;
	protected StdButton btnendturn;
	protected StdButton btnmenu;
	protected FContainer sandglass = new FContainer();
	protected FDFontLabel sandglasslabel;
	protected InGameMenu ingamemenu;
	protected BuyMenu buymenu = new BuyMenu();
	protected EndGameMenu endgamemenu;

	/// <summary>
	/// SetMap resets these three states to the same starting values: the menu in Position1 and both
	/// info panels Hidden.
	/// </summary>
	protected MenuState menustate = MenuState.Position1;
	protected MenuState unitinfosstate = MenuState.Hidden;
	protected MenuState terraininfosstate = MenuState.Hidden;
	/// <summary>
	/// While set, ScrollTo, ScrollJumpTo, ResetScroll and Zoom return at once, and a drag does not
	/// scroll; ScrollMove itself does not check it.
	/// </summary>
	protected bool scrolllock;
	/// <summary>
	/// Seconds of End Turn pulsing left. BumpEndTurnBtn sets it to 2 and UpdateHud counts it down.
	/// </summary>
	protected float bumptime;
	/// <summary>
	/// touchstart and scrollstart are captured when a touch begins; every move scrolls from them,
	/// so the offset does not build up from move to move.
	/// </summary>
	protected Vector2 touchstart;
	protected Vector2 scrollstart;
	protected bool dragging;

	public FContainer MapContainer { get { return mapcontainer; } }
	public bool ScrollLock { get { return scrolllock; } set { scrolllock = value; } }
	public bool Lockunitinfos { get; set; }
	public bool Lockterraininfos { get; set; }
	/// <summary>
	/// Unlike writing the fields directly, these setters re-place the panels at once.
	/// </summary>
	public MenuState Unitinfosstate { get { return unitinfosstate; } set { unitinfosstate = value; PlacePanels(); } }
	public MenuState Terraininfosstate { get { return terraininfosstate; } set { terraininfosstate = value; PlacePanels(); } }

	//-------------------------------------------------------------
	public GamePage()
	{
		// s converts the pixel margins below to the current sprite scale.
		float s = Main.Instance.SpriteScale;
		AddChild(mapcontainer);

		unitinfo = new UnitInfo();
		unitinfo.gotoAndStop("left");
		AddChild(unitinfo);
		terraininfo = new TerrainInfo();
		terraininfo.gotoAndStop("right");
		AddChild(terraininfo);

		playerinfo = new PlayerInfo();
		// Futile's y axis points up with the map origin at the bottom left, so this puts the
		// player panel against the top edge.
		playerinfo.y = Futile.screen.height - playerinfo.Height;
		AddChild(playerinfo);

		btnendturn = new StdButton(Language.Get("End Turn"));
		// Centred horizontally, with its bottom 10*s above the bottom of the screen.
		btnendturn.SetPosition(Futile.screen.halfWidth, btnendturn.GetHeight() / 2 + 10 * s);
		btnendturn.SignalRelease += (FButton b) =>
		{
			// The turn is checked again at release, so a release during a replay, after the game
			// is over or on another player's turn ends nothing.
			if (IsLocalTurn())
				EventManager.Instance.EndTurn();
		};
		AddChild(btnendturn);

		btnmenu = new StdButton(Language.Get("Menu"));
		// Top-right corner, 10*s in from both edges.
		btnmenu.SetPosition(Futile.screen.width - btnmenu.GetWidth() / 2 - 10 * s, Futile.screen.height - btnmenu.GetHeight() / 2 - 10 * s);
		btnmenu.SignalRelease += (FButton b) => ingamemenu.Show();
		AddChild(btnmenu);

		// The sand-glass is a looping jeep animation with a label under it that UpdateHud fills
		// with whose turn it is.
		FAnimatedSpriteInstance jeep = new FAnimatedSpriteInstance("jeepanim");
		jeep.PlayAnim("cycle", true);
		jeep.scale = 0.5f;
		sandglass.AddChild(jeep);
		sandglasslabel = new FDFontLabel(Main.Instance.MainFont, string.Empty, 24 * Main.Instance.FontScale);
		sandglasslabel.y = -jeep.height / 2 - 10 * s;
		sandglass.AddChild(sandglasslabel);
		sandglass.SetPosition(Futile.screen.halfWidth, Futile.screen.height - 60 * s);
		sandglass.isVisible = false;
		AddChild(sandglass);

		// The menu is a component on a new child of Main's GameObject; its Container is added to
		// this page so that it is drawn over the HUD.
		ingamemenu = Main.Instance.gameObject.CreateChild("InGameMenu").AddComponent<InGameMenu>();
		AddChild(ingamemenu.Container);

		// Both panel states are Hidden here, so the panels start below the screen and invisible.
		PlacePanels();
	}

	//-------------------------------------------------------------
	// Shows a new game's map and resets the HUD.
	public void SetMap(TileMap newmap)
	{
		map = newmap;
		mapcontainer.RemoveAllChildren();
		mapcontainer.AddChild(map);
		menustate = MenuState.Position1;
		// All three locks are cleared before ResetScroll, which does nothing while scrolllock is
		// set.
		scrolllock = Lockunitinfos = Lockterraininfos = false;
		ResetScroll();
		// The fields are set directly, not through the properties, so PlacePanels runs once, on
		// the next line.
		unitinfosstate = terraininfosstate = MenuState.Hidden;
		PlacePanels();
		// buymenu is one reused instance, while endgamemenu is created in ShowEndGame and is null
		// until a game first ends.
		buymenu.RemoveFromContainer();
		if (endgamemenu != null)
			endgamemenu.RemoveFromContainer();
	}

	//-------------------------------------------------------------
	public bool IsLocalTurn()
	{
		FWPlayer player = Game.Instance.GetCurrentPlayer();
		// With no current player this is false.
		return player != null && player.IsLocalPlayer && !Game.Instance.IsReplay && !Game.Instance.IsOver;
	}

	//-------------------------------------------------------------
	// Each frame: the current player's panel, End Turn on a local turn, the sand-glass otherwise.
	protected void UpdateHud(float dt)
	{
		FWPlayer player = Game.Instance.GetCurrentPlayer();
		bool localturn = IsLocalTurn();
		// End Turn is shown only on a local turn while the menu is not Hidden; the Menu button is
		// shown only in Position1.
		btnendturn.isVisible = localturn && menustate != MenuState.Hidden;
		btnmenu.isVisible = menustate == MenuState.Position1;
		// Recomputed every frame, so ShowSandGlass holds only until the next UpdateHud on a local
		// turn.
		sandglass.isVisible = player != null && !localturn && !Game.Instance.IsOver;
		if (player == null)
			return;
		// Every "Intel" in the translated template is replaced by the player's name, e.g. "Red's
		// turn".
		string text = Language.Get("Intel's turn").Replace("Intel", player.name);
		if (sandglasslabel.text != text)
			sandglasslabel.text = text;
		// The concatenation serves as a change key: the panel is refreshed only when name, credits
		// or team differ from the last frame.
		string info = player.name + player.credits + player.team;
		if (info != playerinfotext)
		{
			playerinfotext = info;
			// Credits are shown in tens with integer division, e.g. 1259 shows as 125.
			playerinfo.Update(player.name, (player.credits / 10).ToString(), player.team);
		}
		if (bumptime > 0)
		{
			// The scale is 1 + 0.2*|sin(2πt)|. That gives a peak of 1.2 every half second, four
			// pulses over the 2 seconds, and it ends at exactly 1 when the time reaches 0.
			bumptime = Mathf.Max(0, bumptime - dt);
			btnendturn.scale = 1 + 0.2f * Mathf.Abs(Mathf.Sin(bumptime * 2 * Mathf.PI));
		}
	}

	//-------------------------------------------------------------
	public void BumpEndTurnBtn()
	{
		bumptime = 2;
	}

	//-------------------------------------------------------------
	public void ShowSandGlass()
	{
		sandglass.isVisible = true;
	}

	//-------------------------------------------------------------
	public void LockMenu(MenuState state)
	{
		menustate = state;
	}

	//-------------------------------------------------------------
	public void UnlockMenu(MenuState state)
	{
		menustate = state;
	}

	//-------------------------------------------------------------
	public void CheckMoveUnitInfos(MenuState state)
	{
		// While Lockunitinfos is set the request is dropped and the panel keeps its place.
		if (!Lockunitinfos)
			Unitinfosstate = state;
	}

	//-------------------------------------------------------------
	public void CheckMoveTerrainInfos(MenuState state)
	{
		if (!Lockterraininfos)
			Terraininfosstate = state;
	}

	//-------------------------------------------------------------
	// Unit panel bottom left, terrain panel bottom right.
	protected void PlacePanels()
	{
		unitinfo.x = 0;
		unitinfo.y = PanelY(unitinfosstate, unitinfo.GetHeight());
		unitinfo.isVisible = unitinfosstate != MenuState.Hidden;
		terraininfo.x = Futile.screen.width - terraininfo.GetWidth();
		terraininfo.y = PanelY(terraininfosstate, terraininfo.GetHeight());
		terraininfo.isVisible = terraininfosstate != MenuState.Hidden;
	}

	//-------------------------------------------------------------
	protected float PanelY(MenuState state, float height)
	{
		// Hidden puts the panel its own height below the bottom edge, Position1 sits on the bottom
		// edge, and Position2 centres it vertically. For example, a height of 200 on a 768-high
		// screen gives y = 384 - 100 = 284.
		if (state == MenuState.Hidden)
			return -height;
		return state == MenuState.Position1 ? 0 : Futile.screen.halfHeight - height / 2;
	}

	//-------------------------------------------------------------
	protected void ShowUnitInfos(UnitDataComponent data)
	{
		unitinfo.txtType.text = Language.Get(data.UnitType.ToString());
		unitinfo.unitplaceholder.ChangeElement(data.UnitType.ToString().ToLower() + "-" + data.Team.ToString().ToLower() + ".png");
		// Health is shown in tenths rounded up: 95 gives 10, 100 gives 10 and 1 gives 1.
		unitinfo.txtHealth.text = ((data.GetComponent<HealthComponent>().health + 9) / 10).ToString();
		unitinfo.txtMove.text = data.MoveRange.ToString();
		// Shows one number when the range is a single value, e.g. "1", else "min-max", e.g. "2-3".
		unitinfo.txtAttack.text = data.AttackRangeMin == data.AttackRangeMax ? data.AttackRangeMax.ToString() : data.AttackRangeMin + "-" + data.AttackRangeMax;
		// Only the first two carried units get an icon.
		unitinfo.carryinfovisible = data.CarriedUnits.Count > 0;
		unitinfo.carryinfovisible2 = data.CarriedUnits.Count > 1;
		if (unitinfo.carryinfovisible)
			unitinfo.SetCarriedType(data.Team, data.CarriedUnits[0].GetUnitData().UnitType);
		if (unitinfo.carryinfovisible2)
			unitinfo.SetCarriedType2(data.Team, data.CarriedUnits[1].GetUnitData().UnitType);
		unitinfo.gotoAndStop("left");
	}

	//-------------------------------------------------------------
	protected void ShowTerrainInfos(TileSector sector)
	{
		// Terrain data is looked up by the sector type's name; GetFieldValue gives 0 for a field
		// the entry lacks.
		var infos = Data.TerrainInfos[sector.Sectortype.ToString()] as Dictionary<string, object>;
		terraininfo.txtType.text = Language.Get(sector.Sectortype.ToString());
		int defense = infos.GetFieldValue("Defense", 0);
		// The first defense icons are full and the rest empty; defense 3 with four icons gives
		// full, full, full, empty.
		for (int i = 0; i < terraininfo.defenseicons.Count; i++)
			terraininfo.defenseicons[i].ChangeElement(i < defense ? "shieldicon-full.png" : "shieldicon-empty.png");
		terraininfo.txtInfantry.text = infos.GetFieldValue("InfantryCost", 0).ToString();
		terraininfo.txtWheels.text = infos.GetFieldValue("TiresCost", 0).ToString();
		terraininfo.txtTread.text = infos.GetFieldValue("TreadCost", 0).ToString();
		CheckMoveTerrainInfos(MenuState.Position1);
	}

	//-------------------------------------------------------------
	protected void OnSelectObject(object o)
	{
		// Anything that is not a GameObject, including null, is ignored.
		GameObject go = o as GameObject;
		if (go == null)
			return;
		UnitDataComponent data = go.GetComponent<UnitDataComponent>();
		BuildingComponent building = go.GetComponent<BuildingComponent>();
		// A unit wins over a building. For a unit both panels are filled, the terrain one from the
		// sector the unit stands on.
		if (data != null)
		{
			ShowUnitInfos(data);
			CheckMoveUnitInfos(MenuState.Position1);
			ShowTerrainInfos(go.GetUnitMove().CurrentSector);
		}
		else if (building != null)
		{
			ShowTerrainInfos(building.Sector);
		}
	}

	//-------------------------------------------------------------
	protected void OnUnSelectObject()
	{
		// Only the unit panel is hidden; the terrain panel stays where it is.
		CheckMoveUnitInfos(MenuState.Hidden);
	}

	//-------------------------------------------------------------
	protected void OnTouchGround(int x, int y)
	{
		TileSector sector = map.GetSector(x, y);
		// A null sector from GetSector leaves the terrain panel unchanged.
		if (sector != null)
			ShowTerrainInfos(sector);
	}

	//-------------------------------------------------------------
	// Back opens the pause menu, unless another panel is up (it handles Back itself) or the tutorial hides the menu.
	protected void OnBack()
	{
		// Gameinfos being null means no game is loaded.
		if (Game.Instance.Gameinfos == null || menustate == MenuState.Hidden || ingamemenu.Container.isVisible
			|| buymenu.stage != null || (endgamemenu != null && endgamemenu.stage != null))
			return;
		ingamemenu.Show();
	}

	//-------------------------------------------------------------
	// Production buildings only: HeadQuarters and City build nothing.
	public void ShowBuyMenu(TileSector sector, BuildingType type)
	{
		// A null entry in UnitsByBuilding means the building produces nothing, so no menu opens.
		if (Data.UnitsByBuilding[(int)type] == null)
			return;
		// When the buy menu finishes, its callback clears the selection through EventManager.
		buymenu.Init(sector, type, () => EventManager.Instance.SelectObject(null));
		buymenu.SetPosition(Futile.screen.halfWidth, Futile.screen.halfHeight);
		AddChild(buymenu);
	}

	//-------------------------------------------------------------
	public void ShowUnitFight()
	{
		Main.Instance.GoToPage(Main.Instance.Unitfightpage, PageTransitionType.Immediate);
	}

	//-------------------------------------------------------------
	public void StopReplay()
	{
		Game.Instance.StopReplay();
	}

	//-------------------------------------------------------------
	public void ShowEndGame(GameInfo gameinfos, bool defeat)
	{
		// The buy menu is removed so that the end-game menu is the only panel up.
		buymenu.RemoveFromContainer();
		endgamemenu = new EndGameMenu();
		endgamemenu.Show(gameinfos, defeat, () => LeaveGame(true));
		endgamemenu.SetPosition(Futile.screen.halfWidth, Futile.screen.halfHeight);
		AddChild(endgamemenu);
	}

	//-------------------------------------------------------------
	// Ends the visit (the game stays saved), stops a running tutorial and goes back to where the game was started from.
	public void LeaveGame(bool finished)
	{
		Game game = Game.Instance;
		// The main menu page is used when the game has no Origin. Origin is read before Release is
		// called.
		Page origin = game.Origin != null ? game.Origin : Main.Instance.Mainmenupage;
		game.Release();
		Main.Instance.GoToPage(origin, PageTransitionType.Immediate);
	}

	//-------------------------------------------------------------
	// Keeps the map on screen; a map smaller than the screen stays at the origin, where the tutorial expects it.
	protected void ScrollMove(Vector2 pos)
	{
		// extrax is how far the scaled map overhangs the screen. A 1280-pixel-wide map at scale 1
		// on a 1024-pixel screen gives 256, so x is kept within [-256, 0]; at scale 0.75 the map
		// is 960 wide, extrax is 0 and x stays at 0.
		float extrax = Mathf.Max(0, map.PixelWidth * mapcontainer.scale - Futile.screen.width);
		float extray = Mathf.Max(0, map.PixelHeight * mapcontainer.scale - Futile.screen.height);
		// Flooring keeps the map on whole pixels.
		mapcontainer.x = Mathf.Floor(Mathf.Clamp(pos.x, -extrax, 0));
		mapcontainer.y = Mathf.Floor(Mathf.Clamp(pos.y, -extray, 0));
	}

	//-------------------------------------------------------------
	protected float ScaledTile()
	{
		return map.TileSize * mapcontainer.scale;
	}

	//-------------------------------------------------------------
	// Centres the tile on screen.
	public void ScrollTo(int x, int y, bool animated = false)
	{
		if (scrolllock)
			return;
		// For example, tile x = 3 with 64-pixel tiles at scale 1 on a 1024-pixel-wide screen gives
		// 512 - 3.5*64 = 288, before clamping.
		ScrollMove(new Vector2(Futile.screen.halfWidth - (x + 0.5f) * ScaledTile(), Futile.screen.halfHeight - (y + 0.5f) * ScaledTile()));
	}

	//-------------------------------------------------------------
	// Puts the tile at the bottom-left corner of the screen.
	public void ScrollJumpTo(int x, int y)
	{
		if (scrolllock)
			return;
		ScrollMove(new Vector2(-x * ScaledTile(), -y * ScaledTile()));
	}

	//-------------------------------------------------------------
	public void ResetScroll()
	{
		if (scrolllock)
			return;
		// Scale goes back to 1 and the map to the origin.
		mapcontainer.scale = 1;
		ScrollMove(Vector2.zero);
	}

	//-------------------------------------------------------------
	public void ZoomIn()
	{
		// ZoomIn and ZoomOut step by 0.25 between 0.5 and 1, so the scale is always 0.5, 0.75 or 1
		// when changed here.
		Zoom(Mathf.Min(1f, mapcontainer.scale + 0.25f));
	}

	//-------------------------------------------------------------
	public void ZoomOut(bool animated)
	{
		Zoom(Mathf.Max(0.5f, mapcontainer.scale - 0.25f));
	}

	//-------------------------------------------------------------
	// Zooms about the centre of the screen.
	protected void Zoom(float scale)
	{
		if (scrolllock)
			return;
		Vector2 center = new Vector2(Futile.screen.halfWidth, Futile.screen.halfHeight);
		// local is the unscaled map point under the screen centre; after rescaling, the container
		// is moved so that point stays at the centre. For example, centre (512,384), position
		// (-200,0) and scale 1 give local (712,384); at 0.75 the position becomes (-22,96) before
		// ScrollMove clamps it.
		Vector2 local = (center - mapcontainer.GetPosition()) * (1f / mapcontainer.scale);
		mapcontainer.scale = scale;
		ScrollMove(center - local * scale);
	}

	//-------------------------------------------------------------
	public TileSector GetMapSectorFromTouch(FTouch touch)
	{
		// The container offset is subtracted and the result divided by the scaled tile size; Floor
		// makes points left of or below the map give -1 rather than 0.
		return map.GetSector((int)Mathf.Floor((touch.position.x - mapcontainer.x) / ScaledTile()), (int)Mathf.Floor((touch.position.y - mapcontainer.y) / ScaledTile()));
	}

	//-------------------------------------------------------------
	// The map takes the touches nothing else took: a drag scrolls, a tap touches the ground.
	public bool HandleSingleTouchBegan(FTouch touch)
	{
		// With no game loaded the touch is not claimed and the page gets none of its later events.
		if (Game.Instance.Gameinfos == null)
			return false;
		touchstart = touch.position;
		scrollstart = mapcontainer.GetPosition();
		dragging = false;
		return true;
	}

	public void HandleSingleTouchMoved(FTouch touch)
	{
		Vector2 travel = touch.position - touchstart;
		// A squared distance above 100 means more than 10 pixels of travel. Once set, dragging
		// stays true until the next touch begins.
		if (travel.sqrMagnitude > 100)
			dragging = true;
		if (dragging && !scrolllock)
			ScrollMove(scrollstart + travel);
	}

	public void HandleSingleTouchEnded(FTouch touch)
	{
		// A touch that became a drag is never treated as a tap, and taps are ignored once the game
		// is over.
		if (dragging || Game.Instance.IsOver)
			return;
		TileSector sector = GetMapSectorFromTouch(touch);
		if (sector != null)
			EventManager.Instance.TouchGround(sector.MapX, sector.MapY);
	}

	public void HandleSingleTouchCanceled(FTouch touch)
	{
	}

	// Below units (1) and buildings (0).
	public override int touchPriority { get { return -1; } }

	//-------------------------------------------------------------
	public override void HandleAddedToStage()
	{
		// Each subscription here is removed in HandleRemovedFromStage; an unmatched one would run
		// the handler twice after the page is shown again.
		base.HandleAddedToStage();
		Futile.touchManager.AddSingleTouchTarget(this);
		EventManager.Instance.OnBack += OnBack;
		EventManager.Instance.Update += UpdateHud;
		EventManager.Instance.OnSelectObject += OnSelectObject;
		EventManager.Instance.OnUnSelectObject += OnUnSelectObject;
		EventManager.Instance.OnTouchGround += OnTouchGround;
		MusicManager.Instance.PlayMusic(MusicManager.Instance.InGameMusic, 0.5f, false);
	}

	public override void HandleRemovedFromStage()
	{
		// Teardown runs in the reverse order of setup, with base called last.
		Futile.touchManager.RemoveSingleTouchTarget(this);
		EventManager.Instance.OnBack -= OnBack;
		EventManager.Instance.Update -= UpdateHud;
		EventManager.Instance.OnSelectObject -= OnSelectObject;
		EventManager.Instance.OnUnSelectObject -= OnUnSelectObject;
		EventManager.Instance.OnTouchGround -= OnTouchGround;
		base.HandleRemovedFromStage();
	}
}
