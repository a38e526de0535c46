/*
 * Implements a touch-driven map editor page. It owns a TileMap and lists of the unit and building
 * GameObjects placed on it, and converts them to and from a dictionary with "u", "b" and "name"
 * keys. Touches arrive through the single-touch handlers and HandleMultiTouch: a one-finger touch
 * resolves the sector under it and passes it to TouchGround, which applies the current tool, while
 * finger drags feed ScrollMove to pan the map container. Sea and road painting pick each tile's
 * shape from its neighbours, and ChangeSectorToSea and ChangeSectorToRoad spread that
 * recalculation outward. NewMap and LoadMap call UnloadMap before building a map, and the unit ID
 * counter is shared by loading and by the unit tool.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Declares the single, multi and captured touch interfaces, but HandleAddedToStage registers this
/// page with Futile's touch manager only as a single-touch and a multi-touch target.
/// </summary>
public class MapEditorPage : InGamePage, FSingleTouchableInterface, FMultiTouchableInterface, FCapturedTouchableInterface
{
    /// <summary>
    /// Tools the editor can apply. NumTools comes after the real tools, so its value equals their
    /// count, and TouchGround has no case for it.
    /// </summary>
    public enum eTool
    {
        SeaTool,
        PlainTool,
        ForestTool,
        MountainTool,
        RoadTool,
        UnitTool,
        BuildingTool,
        MoveTool,
        AITool,
        NumTools
    };
    /// <summary>
    /// Parent of the TileMap. ScrollMove pans the map by moving this container, and
    /// GetMapSectorFromTouch divides by its scale when turning screen points into tiles.
    /// </summary>
    protected FContainer mapcontainer = new FContainer();
    /// <summary>
    /// Every unit GameObject created by the editor, passengers included. GetUnitById searches it,
    /// SaveMap serialises it, and UnloadMap destroys and clears it.
    /// </summary>
    protected List<GameObject> unitslist = new List<GameObject>();
    /// <summary>
    /// Every building GameObject created by the editor. SaveMap serialises it, and the tools remove
    /// entries when they destroy a building on a square.
    /// </summary>
    protected List<GameObject> buildingslist = new List<GameObject>();
    
    protected TileMap currentmap;
    protected ToolSelector toolselector;
    private int priority = 1;
    protected eTool currenttool = eTool.MoveTool;
    /// <summary>
    /// NumTypes is used as the "none chosen" value. For the two carried types, TouchGround creates
    /// a passenger only when the value differs from NumTypes.
    /// </summary>
    protected UnitType currentut = UnitType.NumTypes;
    protected UnitType carriedut = UnitType.NumTypes;
    protected UnitType carriedut2 = UnitType.NumTypes;
    protected BuildingType currentbt = BuildingType.NumBuildingTypes;
    protected Team currentteam = Team.Neutral;
    protected UnitsSelector unitselector = null;
    protected MapEditorMenu menu = null;
    protected GameObject mapeditorpageobject = null;
    protected GameObject ingamemenugameobject = null;
    protected string mapname = null;
    protected GameObject selectedunit = null;
    
    public ToolSelector Toolselector { get { return toolselector; } }
    /// <summary>
    /// Changing the tool clears the current sector selection, but only when the value actually
    /// changes, so setting the same tool again keeps the selection. The setter reads currentmap, so
    /// a map must be loaded first.
    /// </summary>
    public eTool CurrentTool { get { return currenttool; } set { if (currenttool != value) { currentmap.UnselectSector(); currenttool = value; } } }
    public UnitType CurrentUnitType { get { return currentut; } set { currentut = value; } }
    public UnitType CarriedUnitType { get { return carriedut; } set { carriedut = value; } }
    public UnitType CarriedUnitType2 { get { return carriedut2; } set { carriedut2 = value; } }
    public BuildingType CurrentBuilingType { get { return currentbt; } set { currentbt = value; } }
    public Team CurrentTeam { get { return currentteam; } set { currentteam = value; } }
    public MapEditorMenu Menu { get { return menu; } }
    public string MapName { get { return mapname; } }

    /// <summary>
    /// Screen position where a move-tool single touch began. HandleSingleTouchMoved measures drag
    /// distance from this point.
    /// </summary>
    private Vector2 touchpos;
    /// <summary>
    /// Builds the page's fixed UI. The map container is added first, so later children such as the
    /// tool selector and the menu container sit above it. The unit selector is created but not
    /// attached.
    /// </summary>
    public MapEditorPage()
    {
        AddChild(mapcontainer);
        toolselector = new ToolSelector(this);
        // Anchors the tool selector at the right screen edge, vertically centred.
        toolselector.x = Futile.screen.width;
        toolselector.y = Futile.screen.halfHeight;
        AddChild(toolselector);
        // The unit selector is placed at the screen centre here, but it becomes visible only when
        // ShowUnitSelect adds it as a child.
        unitselector = new UnitsSelector(this);
        unitselector.x = Futile.screen.halfWidth;
        unitselector.y = Futile.screen.halfHeight;
        // Create a gameobject for the editor page
        mapeditorpageobject = Main.Instance.gameObject.CreateChild("EditorPage");
        // The menu component lives on a child GameObject under the editor page object. Its Futile
        // container is added to this page so it is drawn with the page.
        ingamemenugameobject = mapeditorpageobject.CreateChild("mapeditormenu");
        menu = ingamemenugameobject.AddComponent<MapEditorMenu>();
        AddChild(menu.Container);
    }
    
    /// <summary>
    /// Returns the first unit in unitslist whose UnitDataComponent has the given unitID, or null if
    /// none matches. The search is linear, and every listed unit must carry a UnitDataComponent or
    /// the lookup fails.
    /// </summary>
    public GameObject GetUnitById(int unitID)
    {
        foreach (GameObject go in unitslist)
        {
            UnitDataComponent data = go.GetComponent<UnitDataComponent>();
            if (data.unitID == unitID)
            {
                return go;
            }
        }
        return null;
    }
                            
    /// <summary>
    /// Starts a blank map of the given size. Everything from the previous map is destroyed first,
    /// and the editor flag on Game is set before the TileMap is built.
    /// </summary>
    public void NewMap(string mapname, int width, int height)
    {
        UnloadMap();
        Game.Instance.MapEditor = true;
        currentmap = new TileMap(width, height);
        mapcontainer.AddChild(currentmap);
        this.mapname = mapname;
    }
    /// <summary>
    /// Rebuilds a map from the dictionary that SaveMap produces. The tile data is loaded first,
    /// because building positions are decoded using the new map's width. Buildings are created
    /// before units, and units are created in list order.
    /// </summary>
    public void LoadMap(Dictionary<string, object> mapinfo)
    {
        UnloadMap();
        Game.Instance.MapEditor = true;
        // The stored name is lowercased on load, so MapName may differ in case from the saved
        // value.
        mapname = mapinfo["name"] as string;
        mapname = mapname.ToLower();
        currentmap = TileMap.Load(mapinfo);
        mapcontainer.AddChild(currentmap);
        // loading of unit & building
        var units = mapinfo.GetFieldValue<List<object>>("u");
        var buildings = mapinfo.GetFieldValue<List<object>>("b");
        // A missing "b" list simply means the map has no buildings. Each entry that is present
        // must be a dictionary, because it is cast with "as" and used without a null check.
        if (buildings != null)
        {
            foreach (var bldgdata in buildings)
            {
                var bd = bldgdata as Dictionary<string, object>;
                // Missing fields fall back to a City owned by Team.Allied at bid 0.
                BuildingType bt = (BuildingType)bd.GetFieldValue("bt", (int)BuildingType.City);
                Team t = (Team)bd.GetFieldValue("t", (int)Team.Allied);
                // bid packs the square as x + y * MapWidth. With width 20, bid 43 decodes to x =
                // 43 % 20 = 3 and y = 43 / 20 = 2.
                int id = bd.GetFieldValue<int>("bid", 0);
                int mapx = id % currentmap.MapWidth;
                int mapy = id / currentmap.MapWidth;
                var sector = currentmap.GetSector(mapx, mapy);
                // If two entries decode to the same square, only the first one creates a building;
                // later ones are skipped.
                if (sector.Building == null)
                {
                    GameObject building = EntityFactory.CreateBuilding(bt, t, currentmap, mapx, mapy, id);
                    // As with every entity the editor creates, the touch component is removed from
                    // the new building, and the object is tracked for saving and unloading.
                    GameObject.Destroy(building.GetComponent<ToucheableComponent>());
                    buildingslist.Add(building);
                }
            }
        }
        // loading of units
        if (units != null)
        {
            foreach (var unitdata in units)
            {
                var ud = unitdata as Dictionary<string, object>;
                UnitType uType = (UnitType)ud.GetFieldValue("ut", (int)UnitType.Soldier);
                Team uTeam = (Team)ud.GetFieldValue("t", (int)Team.Allied);
                AIUnitBehavior ubehavior = (AIUnitBehavior)ud.GetFieldValue("b", (int)AIUnitBehavior.BehaviorAggressive);
                int mapx = ud.GetFieldValue<int>("x", 0);
                int mapy = ud.GetFieldValue<int>("y", 0);
                int unitid = ud.GetFieldValue<int>("id", 0);
                // Keeps the ID counter above every loaded ID, so units added later by the unit
                // tool never reuse one. For loaded IDs 0, 3 and 7 the counter ends at 8.
                unitnumber = Mathf.Max(unitnumber, unitid + 1);
                GameObject unit = EntityFactory.CreateUnit(uType, unitid, uTeam, currentmap, mapx, mapy, ubehavior);
                GameObject.Destroy(unit.GetComponent<ToucheableUnitComponent>());
                unitslist.Add(unit);
                // transported unit?
                if (ud.ContainsKey("cid"))
                {
                    int cid = ud.GetFieldValue<int>("cid", 0);
                    GameObject goparent = GetUnitById(cid);
                    goparent.GetUnitMove().LoadChildUnit(unit);
                    TileSector mapsector = currentmap.GetSector(mapx, mapy);
                    // The passenger was created on the same square as its carrier, so the square's
                    // Unit is set back to the carrier. That way the carrier, not the passenger, is
                    // what the sector holds.
                    mapsector.Unit = goparent;
                }
            }
        }
    }
    /// <summary>
    /// Next ID handed out by the unit tool. Each placed unit or passenger takes the current value
    /// and then increments it. UnloadMap resets it to 0, and LoadMap raises it above the loaded
    /// IDs.
    /// </summary>
    private int unitnumber = 0;
    /// <summary>
    /// Detaches and releases the current map, if there is one, then destroys every tracked unit and
    /// building. It is safe to call when nothing is loaded; it then just empties the lists and
    /// resets the ID counter.
    /// </summary>
    public void UnloadMap()
    {
        if (currentmap != null)
        {
            mapcontainer.RemoveChild(currentmap);
            currentmap.Release();
            currentmap = null;
        }
        foreach (GameObject unit in unitslist)
        {
            GameObject.Destroy(unit);
        }
        foreach (GameObject building in buildingslist)
        {
            GameObject.Destroy(building);
        }
        buildingslist.Clear();
        unitslist.Clear();
        unitnumber = 0;
    }
    
    /// <summary>
    /// Serialises the editor state. Tile data comes from TileMap.Instance.Save(). The "b", "u" and
    /// "name" keys are added to that dictionary with Dictionary.Add, which throws if Save already
    /// wrote any of them.
    /// </summary>
    public Dictionary<string, object> SaveMap()
    {
        Dictionary<string, object> map = TileMap.Instance.Save();
        List<object> units = new List<object>();
        List<object> buildings = new List<object>();
        foreach (GameObject unit in unitslist)
        {
            var unitdata = unit.GetComponent<UnitDataComponent>();
            // Passengers are skipped at the top level because they are written just after their
            // carrier. This ordering is what lets LoadMap find the carrier by ID.
            if (unitdata.IsTransported)
            {
                continue;
            }
            Dictionary<string, object> unitentry = new Dictionary<string, object>();
            var umove = unit.GetComponent<UnitMoveComponent>();
            unitentry["id"] = unitdata.unitID;
            unitentry["t"] = (int)unitdata.Team;
            unitentry["ut"] = (int)unitdata.UnitType;
            unitentry["b"] = (int)unitdata.Behavior;
            unitentry["x"] = umove.CurrentSector.MapX;
            unitentry["y"] = umove.CurrentSector.MapY;
            units.Add(unitentry);
            // Each passenger gets the same fields as a top-level unit, plus "cid" set to the
            // carrier's ID. Its x and y come from the passenger's own move component.
            foreach (var carried in unitdata.CarriedUnits)
            {
                Dictionary<string, object> carriedentry = new Dictionary<string, object>();
                var carrieddata = carried.GetComponent<UnitDataComponent>();
                var carriedmove = carried.GetComponent<UnitMoveComponent>();
                carriedentry["id"] = carrieddata.unitID;
                carriedentry["t"] = (int)carrieddata.Team;
                carriedentry["ut"] = (int)carrieddata.UnitType;
                carriedentry["b"] = (int)carrieddata.Behavior;
                carriedentry["x"] = carriedmove.CurrentSector.MapX;
                carriedentry["y"] = carriedmove.CurrentSector.MapY;
                carriedentry["cid"] = unitdata.unitID;
                units.Add(carriedentry);
            }
        }
        foreach (var building in buildingslist)
        {
            Dictionary<string, object> buildingentry = new Dictionary<string, object>();
            BuildingComponent bc = building.GetComponent<BuildingComponent>();
            // Uses the same x + y * MapWidth packing that LoadMap decodes. For example, on a
            // 20-wide map the square (3, 2) is saved as 43.
            buildingentry["bid"] = bc.Sector.MapX + bc.Sector.MapY * currentmap.MapWidth;
            buildingentry["bt"] = (int)bc.Type;
            buildingentry["t"] = (int)bc.Team;
            buildings.Add(buildingentry);
        }
        map.Add("b", buildings);
        map.Add("u", units);
        map.Add("name", mapname);
        return map;
    }

    /// <summary>
    /// Sets a water tile's shape from its eight neighbours and then spreads the same recalculation
    /// to adjacent water, one ring per recursive call. closelist is shared across calls, so each
    /// sector is reshaped at most once per flood. The Contains checks are linear scans of both
    /// lists.
    /// </summary>
    protected void ChangeSectorToSea(List<TileSector> openlist,List<TileSector> closelist)
    {
        
        List<TileSector> childopenlist = new List<TileSector>();
        foreach (TileSector currentsector in openlist)
        {
            int x = currentsector.MapX;
            int y = currentsector.MapY;
            // Neighbour names: 00 is left (x-1, y), 02 is right (x+1, y), 10 is (x, y+1) and 12 is
            // (x, y-1). The diagonals are 01 (x-1, y+1), 11 (x+1, y+1), 21 (x-1, y-1) and 22 (x+1,
            // y-1).
            SectorID id = SectorID.Sea;
            TileSector sector00 = TileMap.Instance.GetSector(x - 1, y);
            TileSector sector02 = TileMap.Instance.GetSector(x + 1, y);
            TileSector sector10 = TileMap.Instance.GetSector(x, y + 1);
            TileSector sector12 = TileMap.Instance.GetSector(x, y - 1);
            TileSector sector01 = TileMap.Instance.GetSector(x - 1, y + 1);
            TileSector sector11 = TileMap.Instance.GetSector(x + 1, y + 1);
            TileSector sector21 = TileMap.Instance.GetSector(x - 1, y - 1);
            TileSector sector22 = TileMap.Instance.GetSector(x + 1, y - 1);
            // A neighbour counts as land only if it exists and is neither Sea nor River, so
            // off-map squares behave like water. The four orthogonal neighbours are tested first,
            // and a diagonal is consulted only when both orthogonal sides touching it are water.
            // For example, land at 00 and 02 with water at 10 and 12 gives SeaCorridorV, while
            // land on all four sides gives SeaAlone.
            if (sector00 != null && sector00.Sectortype != SectorType.Sea && sector00.Sectortype != SectorType.River)
            {
                if (sector02 != null && sector02.Sectortype != SectorType.Sea && sector02.Sectortype != SectorType.River)
                {
                    if (sector10 != null && sector10.Sectortype != SectorType.Sea && sector10.Sectortype != SectorType.River)
                    {
                        if (sector12 != null && sector12.Sectortype != SectorType.Sea && sector12.Sectortype != SectorType.River)
                        {
                            id = SectorID.SeaAlone;
                        }
                        else
                        {
                            id = SectorID.SeaDeadEndUp;
                        }
                    }
                    else if (sector12 != null && sector12.Sectortype != SectorType.Sea && sector12.Sectortype != SectorType.River)
                    {
                        id = SectorID.SeaDeadEndDown;
                    }
                    else
                    {
                        id = SectorID.SeaCorridorV;
                    }
                }
                else if (sector10 != null && sector10.Sectortype != SectorType.Sea && sector10.Sectortype != SectorType.River)
                {
                    if (sector12 != null && sector12.Sectortype != SectorType.Sea && sector12.Sectortype != SectorType.River)
                    {
                        id = SectorID.SeaDeadEndLeft;
                    }
                    else if (sector22 != null && sector22.Sectortype != SectorType.Sea && sector22.Sectortype != SectorType.River)
                    {
                        id = SectorID.SeaDownToRightCoin;
                    }
                    else
                    {
                        id = SectorID.SeaDownToRight;
                    }
                }
                else if (sector12 != null && sector12.Sectortype != SectorType.Sea && sector12.Sectortype != SectorType.River)
                {
                    if (sector11 != null && sector11.Sectortype != SectorType.Sea && sector11.Sectortype != SectorType.River)
                    {
                        id = SectorID.SeaUpToRightCoin;
                    }
                    else
                    {
                        id = SectorID.SeaUpToRight;
                    }
                }
                else if (sector11 != null && sector11.Sectortype != SectorType.Sea && sector11.Sectortype != SectorType.River)
                {
                    if (sector22 != null && sector22.Sectortype != SectorType.Sea && sector22.Sectortype != SectorType.River)
                    {
                        id = SectorID.SeaShoreLeftCoins;
                    }
                    else
                    {
                        id = SectorID.SeaShoreLeftCoinUp;
                    }
                }
                else if (sector22 != null && sector22.Sectortype != SectorType.Sea && sector22.Sectortype != SectorType.River)
                {
                    id = SectorID.SeaShoreLeftCoinDown;
                }
                else
                {
                    id = SectorID.SeaShoreLeft;
                }
            }
            else if (sector02 != null && sector02.Sectortype != SectorType.Sea && sector02.Sectortype != SectorType.River)
            {
                if (sector10 != null && sector10.Sectortype != SectorType.Sea && sector10.Sectortype != SectorType.River)
                {
                    if (sector12 != null && sector12.Sectortype != SectorType.Sea && sector12.Sectortype != SectorType.River)
                    {
                        id = SectorID.SeaDeadEndRight;
                    }
                    else if (sector21 != null && sector21.Sectortype != SectorType.Sea && sector21.Sectortype != SectorType.River)
                    {
                        id = SectorID.SeaDownToLeftCoin;
                    }
                    else
                    {
                        id = SectorID.SeaDownToLeft;
                    }
                }
                else if (sector12 != null && sector12.Sectortype != SectorType.Sea && sector12.Sectortype != SectorType.River)
                {
                    if (sector01 != null && sector01.Sectortype != SectorType.Sea && sector01.Sectortype != SectorType.River)
                    {
                        id = SectorID.SeaUpToLeftCoin;
                    }
                    else
                    {
                        id = SectorID.SeaUpToLeft;
                    }
                }
                else if (sector01 != null && sector01.Sectortype != SectorType.Sea && sector01.Sectortype != SectorType.River)
                {
                    if (sector21 != null && sector21.Sectortype != SectorType.Sea && sector21.Sectortype != SectorType.River)
                    {
                        id = SectorID.SeaShoreRightCoins;
                    }
                    else
                    {
                        id = SectorID.SeaShoreRightCoinUp;
                    }
                }
                else if (sector21 != null && sector21.Sectortype != SectorType.Sea && sector21.Sectortype != SectorType.River)
                {
                    id = SectorID.SeaShoreRightCoinDown;
                }
                else
                {
                    id = SectorID.SeaShoreRight;
                }
            }
            else if (sector10 != null && sector10.Sectortype != SectorType.Sea && sector10.Sectortype != SectorType.River)
            {
                if (sector12 != null && sector12.Sectortype != SectorType.Sea && sector12.Sectortype != SectorType.River)
                {
                    id = SectorID.SeaCorridorH;
                }
                else if (sector22 != null && sector22.Sectortype != SectorType.Sea && sector22.Sectortype != SectorType.River)
                {
                    if (sector21 != null && sector21.Sectortype != SectorType.Sea && sector21.Sectortype != SectorType.River)
                    {
                        id = SectorID.SeaShoreUpCoins;
                    }
                    else
                    {
                        id = SectorID.SeaShoreUpCoinRight;
                    }
                }
                else if (sector21 != null && sector21.Sectortype != SectorType.Sea && sector21.Sectortype != SectorType.River)
                {
                    id = SectorID.SeaShoreUpCoinLeft;
                }
                else
                {
                    id = SectorID.SeaShoreUp;
                }
            }
            else if (sector12 != null && sector12.Sectortype != SectorType.Sea && sector12.Sectortype != SectorType.River)
            {
                if (sector11 != null && sector11.Sectortype != SectorType.Sea && sector11.Sectortype != SectorType.River)
                {
                    if (sector01 != null && sector01.Sectortype != SectorType.Sea && sector01.Sectortype != SectorType.River)
                    {
                        id = SectorID.SeaShoreDownCoins;
                    }
                    else
                    {
                        id = SectorID.SeaShoreDownCoinRight;
                    }
                }
                else if (sector01 != null && sector01.Sectortype != SectorType.Sea && sector01.Sectortype != SectorType.River)
                {
                    id = SectorID.SeaShoreDownCoinLeft;
                }
                else
                {
                    id = SectorID.SeaShoreDown;
                }
            }
            else if (sector01 != null && sector01.Sectortype != SectorType.Sea && sector01.Sectortype != SectorType.River)
            {
                if (sector11 != null && sector11.Sectortype != SectorType.Sea && sector11.Sectortype != SectorType.River)
                {
                    if (sector21 != null && sector21.Sectortype != SectorType.Sea && sector21.Sectortype != SectorType.River)
                    {
                        if (sector22 != null && sector22.Sectortype != SectorType.Sea && sector22.Sectortype != SectorType.River)
                        {
                            id = SectorID.SeaCross;
                        }
                        else
                        {
                            id = SectorID.SeaCoinsUpLeft;
                        }
                    }
                    else if (sector22 != null && sector22.Sectortype != SectorType.Sea && sector22.Sectortype != SectorType.River)
                    {
                        id = SectorID.SeaCoinsUpRight;
                    }
                    else
                    {
                        id = SectorID.SeaCoinsUp;
                    }
                }
                else if (sector21 != null && sector21.Sectortype != SectorType.Sea && sector21.Sectortype != SectorType.River)
                {
                    if (sector22 != null && sector22.Sectortype != SectorType.Sea && sector22.Sectortype != SectorType.River)
                    {
                        id = SectorID.SeaCoinsDownLeft;
                    }
                    else
                    {
                        id = SectorID.SeaCoinsLeft;
                    }
                }
                else if (sector22 != null && sector22.Sectortype != SectorType.Sea && sector22.Sectortype != SectorType.River)
                {
                    id = SectorID.SeaCoinsUpLeftDownRight;
                }
                else
                {
                    id = SectorID.SeaCoinUpLeft;
                }
            }
            else if (sector11 != null && sector11.Sectortype != SectorType.Sea && sector11.Sectortype != SectorType.River)
            {
                if (sector21 != null && sector21.Sectortype != SectorType.Sea && sector21.Sectortype != SectorType.River)
                {
                    if (sector22 != null && sector22.Sectortype != SectorType.Sea && sector22.Sectortype != SectorType.River)
                    {
                        id = SectorID.SeaCoinsDownRight;
                    }
                    else
                    {
                        id = SectorID.SeaCoinsDownLeftUpRight;
                    }
                }
                else if (sector22 != null && sector22.Sectortype != SectorType.Sea && sector22.Sectortype != SectorType.River)
                {
                    id = SectorID.SeaCoinsRight;
                }
                else
                {
                    id = SectorID.SeaCoinUpRight;
                }
            }
            else if (sector21 != null && sector21.Sectortype != SectorType.Sea && sector21.Sectortype != SectorType.River)
            {
                if (sector22 != null && sector22.Sectortype != SectorType.Sea && sector22.Sectortype != SectorType.River)
                {
                    id = SectorID.SeaCoinsDown;
                }
                else
                {
                    id = SectorID.SeaCoinDownLeft;
                }
            }
            else if (sector22 != null && sector22.Sectortype != SectorType.Sea && sector22.Sectortype != SectorType.River)
            {
                id = SectorID.SeaCoinDownRight;
            }
            else
            {
                id = SectorID.Sea;
            }

            // The two one-tile-wide corridor shapes are stored as River type. Every other shape
            // stays Sea, and both types count as water for the neighbour tests.
            SectorType st = SectorType.Sea;
            if (id == SectorID.SeaCorridorH || id == SectorID.SeaCorridorV)
            {
                st = SectorType.River;
            }
            ConsoleLog.Log("Changing Sector to: " + id.ToString());
            // The sector is added to the closed list before its neighbours are examined, so they
            // cannot queue it again.
            closelist.Add(currentsector);
            // Neighbours are queued only when ChangeSectorID returns true; a false result ends the
            // spread through this sector. Only Sea or River neighbours that are not already open
            // or closed are added, in all eight directions, because their shapes depend on this
            // tile.
            if (TileMap.Instance.ChangeSectorID(currentsector, st, id))
            {
                var s = TileMap.Instance.GetSector(x - 1, y);
                if (s != null && !openlist.Contains(s) && !closelist.Contains(s))
                {
                    if (s.Sectortype == SectorType.Sea ||
                        s.Sectortype == SectorType.River)
                    {
                        childopenlist.Add(s);
                    }
                }
                s = TileMap.Instance.GetSector(x, y + 1);
                if (s != null && !openlist.Contains(s) && !closelist.Contains(s))
                {
                    if (s.Sectortype == SectorType.Sea ||
                        s.Sectortype == SectorType.River)
                    {
                        childopenlist.Add(s);
                    }
                }
                s = TileMap.Instance.GetSector(x + 1, y);
                if (s != null && !openlist.Contains(s) && !closelist.Contains(s))
                {
                    if (s.Sectortype == SectorType.Sea ||
                        s.Sectortype == SectorType.River)
                    {
                        childopenlist.Add(s);
                    }
                }
                s = TileMap.Instance.GetSector(x, y - 1);
                if (s != null && !openlist.Contains(s) && !closelist.Contains(s))
                {
                    if (s.Sectortype == SectorType.Sea ||
                        s.Sectortype == SectorType.River)
                    {
                        childopenlist.Add(s);
                    }
                }
                s = TileMap.Instance.GetSector(x - 1, y + 1);
                if (s != null && !openlist.Contains(s) && !closelist.Contains(s))
                {
                    if (s.Sectortype == SectorType.Sea ||
                        s.Sectortype == SectorType.River)
                    {
                        childopenlist.Add(s);
                    }
                }
                s = TileMap.Instance.GetSector(x + 1, y + 1);
                if (s != null && !openlist.Contains(s) && !closelist.Contains(s))
                {
                    if (s.Sectortype == SectorType.Sea ||
                        s.Sectortype == SectorType.River)
                    {
                        childopenlist.Add(s);
                    }
                }
                s = TileMap.Instance.GetSector(x + 1, y - 1);
                if (s != null && !openlist.Contains(s) && !closelist.Contains(s))
                {
                    if (s.Sectortype == SectorType.Sea ||
                        s.Sectortype == SectorType.River)
                    {
                        childopenlist.Add(s);
                    }
                }
                s = TileMap.Instance.GetSector(x - 1, y - 1);
                if (s != null && !openlist.Contains(s) && !closelist.Contains(s))
                {
                    if (s.Sectortype == SectorType.Sea ||
                        s.Sectortype == SectorType.River)
                    {
                        childopenlist.Add(s);
                    }
                }
            }
        }
        // Each recursion processes the next ring of water. With a large connected body of water,
        // the recursion is as deep as the number of rings the flood crosses.
        if (childopenlist.Count > 0)
        {
            ChangeSectorToSea(childopenlist, closelist);
        }
    }

    /// <summary>
    /// Road counterpart of ChangeSectorToSea. It uses only the four orthogonal neighbours, writes
    /// through the second layer with ChangeSectorID2, and spreads only to adjacent Road sectors.
    /// </summary>
    protected void ChangeSectorToRoad(List<TileSector> openlist, List<TileSector> closelist)
    {
        
        List<TileSector> childopenlist = new List<TileSector>();
        foreach (TileSector currentsector in openlist)
        {
            int x = currentsector.MapX;
            int y = currentsector.MapY;
            SectorID id = SectorID.RoadH;
            TileSector sector00 = TileMap.Instance.GetSector(x - 1, y);
            TileSector sector02 = TileMap.Instance.GetSector(x + 1, y);
            TileSector sector10 = TileMap.Instance.GetSector(x, y + 1);
            TileSector sector12 = TileMap.Instance.GetSector(x, y - 1);
            // Water squares, and road squares that already hold a bridge, get a bridge. The
            // default is BridgeV. It switches to BridgeH when the (x, y+1) or (x, y-1) neighbour
            // exists and is not Road; off-map squares count as road here.
            if (currentsector.Sectortype == SectorType.Sea || currentsector.Sectortype == SectorType.River ||
                (currentsector.Sectortype == SectorType.Road && (currentsector.SectorId2 == SectorID.BridgeH || currentsector.SectorId2 == SectorID.BridgeV)))
            {
                id = SectorID.BridgeV;
                if ((sector10 != null && sector10.Sectortype != SectorType.Road) || 
                    (sector12 != null && sector12.Sectortype != SectorType.Road))
                {
                    id = SectorID.BridgeH;
                }
            }
            else if (sector00 != null && sector00.Sectortype != SectorType.Road)
            {
                if (sector10 != null && sector10.Sectortype != SectorType.Road)
                {
                    if (sector02 != null && sector02.Sectortype != SectorType.Road)
                    {
                        if (sector12 != null && sector12.Sectortype != SectorType.Road)
                        {
                            id = SectorID.RoadH;
                        }
                        else
                        {
                            id = SectorID.RoadV;
                        }
                    }
                    else if (sector12 != null && sector12.Sectortype != SectorType.Road)
                    {
                        id = SectorID.RoadH;
                    }
                    else
                    {
                        id = SectorID.RoadDownToRight;
                    }
                }
                else if (sector02 != null && sector02.Sectortype != SectorType.Road)
                {
                    id = SectorID.RoadV;
                }
                else if (sector12 != null && sector12.Sectortype != SectorType.Road)
                {
                    id = SectorID.RoadUpToRight;
                }
                else
                {
                    id = SectorID.RoadTRight;
                }
            }
            else if (sector10 != null && sector10.Sectortype != SectorType.Road)
            {
                if (sector02 != null && sector02.Sectortype != SectorType.Road)
                {
                    if (sector12 != null && sector12.Sectortype != SectorType.Road)
                    {
                        id = SectorID.RoadH;
                    }
                    else
                    {
                        id = SectorID.RoadDownToLeft;
                    }
                }
                else if (sector12 != null && sector12.Sectortype != SectorType.Road)
                {
                    id = SectorID.RoadH;
                }
                else
                {
                    id = SectorID.RoadTDown;
                }
            }
            else if (sector02 != null && sector02.Sectortype != SectorType.Road)
            {
                if (sector12 != null && sector12.Sectortype != SectorType.Road)
                {
                    id = SectorID.RoadUpToLeft;
                }
                else
                {
                    id = SectorID.RoadTLeft;
                }
            }
            else if (sector12 != null && sector12.Sectortype != SectorType.Road)
            {
                id = SectorID.RoadTUp;
            }
            else
            {
                id = SectorID.RoadCross;
            }
            closelist.Add(currentsector);
            // Road neighbours are queued for reshaping only when ChangeSectorID2 returns true.
            // Unlike the sea flood, diagonals are never visited.
            if (TileMap.Instance.ChangeSectorID2(currentsector, SectorType.Road, id))
            {
                var s = TileMap.Instance.GetSector(x - 1, y);
                if (s != null && !openlist.Contains(s) && !closelist.Contains(s))
                {
                    if (s.Sectortype == SectorType.Road)
                    {
                        childopenlist.Add(s);
                    }
                }
                s = TileMap.Instance.GetSector(x, y + 1);
                if (s != null && !openlist.Contains(s) && !closelist.Contains(s))
                {
                    if (s.Sectortype == SectorType.Road)
                    {
                        childopenlist.Add(s);
                    }
                }
                s = TileMap.Instance.GetSector(x + 1, y);
                if (s != null && !openlist.Contains(s) && !closelist.Contains(s))
                {
                    if (s.Sectortype == SectorType.Road)
                    {
                        childopenlist.Add(s);
                    }
                }
                s = TileMap.Instance.GetSector(x, y - 1);
                if (s != null && !openlist.Contains(s) && !closelist.Contains(s))
                {
                    if (s.Sectortype == SectorType.Road)
                    {
                        childopenlist.Add(s);
                    }
                }
            }
        }
        // Recurses on the next ring of road sectors, sharing closelist so no road square is
        // reshaped twice in one call from TouchGround.
        if (childopenlist.Count > 0)
        {
            ChangeSectorToRoad(childopenlist, closelist);
        }
    }
    /// <summary>
    /// Applies the current tool to square (x, y). The caller passes coordinates of an existing
    /// sector; s is used without a null check.
    /// </summary>
    protected void TouchGround(int x, int y)
    {
        // Every tool except the move tool also reports the touched square to EventManager.
        if (currenttool != eTool.MoveTool)
        {
            EventManager.Instance.TouchGround(x, y);
        }
        TileSector s = TileMap.Instance.GetSector(x, y);
        switch (currenttool)
        {
            case eTool.MoveTool:
                {
                    // The move tool shows the touched unit's reach. Touching the unit held in
                    // selectedunit does nothing.
                    if (s.Unit != null)
                    {
                        if (selectedunit == s.Unit)
                        {
                            return;
                        }
                        // Clears highlights and path data on every sector first, so the previous
                        // reach display does not mix with the new one.
                        TileMap.Instance.SectorTraversal((TileSector sec) =>
                        {
                            sec.UnHighlight();
                            sec.ResetPathData();
                        });
                        var unitdata = s.Unit.GetUnitData();
                        var unitmove = s.Unit.GetUnitMove();
                        System.Action<TileSector> fn = (TileSector sec) =>
                        {
                            sec.Hightlight();
                        };
                        // The search starts from the unit's own square with no previous sector and
                        // the unit's MoveRange as the remaining budget. VisitSectors calls fn on
                        // each sector it reaches, which highlights it.
                        List<Tuple<TileSector, TileSector, int>> openlist = new List<Tuple<TileSector, TileSector, int>>();
                        openlist.Add(new Tuple<TileSector, TileSector, int>(s, null, unitdata.MoveRange));
                        unitmove.VisitSectors(openlist, fn, false);
                    }
                    else
                    {
                        // Touching an empty square clears the selection and removes all
                        // highlights.
                        selectedunit = null;
                        TileMap.Instance.SectorTraversal((TileSector sec) =>
                        {
                            sec.UnHighlight();
                            sec.ResetPathData();
                        });
                    }
                }
                break;
            case eTool.SeaTool:
                {
                    // Sea painting first removes any building and unit from the square, because
                    // neither stays on open water here.
                    if (s.Building != null)
                    {
                        buildingslist.Remove(s.Building);
                        GameObject.Destroy(s.Building);
                        s.Building = null;
                    }

                    if (s.Unit != null)
                    {
                        GameObject u = s.Unit;
                        var ud = s.Unit.GetUnitData();
                        // Passengers are removed from unitslist and destroyed before their
                        // carrier, so no tracked object is left pointing at a destroyed carrier.
                        foreach (var cunit in ud.CarriedUnits)
                        {
                            unitslist.Remove(cunit);
                            GameObject.Destroy(cunit);
                        }
                        unitslist.Remove(u);
                        GameObject.Destroy(u);
                        s.Unit = null;
                    }
                    
                    // Only land squares start a flood. Touching existing water changes nothing,
                    // because the water was already shaped when it was painted.
                    if (s.Sectortype != SectorType.Sea && s.Sectortype != SectorType.River)
                    {
                        List<TileSector> openlist = new List<TileSector>();
                        openlist.Add(s);
                        ChangeSectorToSea(openlist, new List<TileSector>());
                    }
                    
                }
                break;
            case eTool.PlainTool:
                {
                    // Plain painting clears the square's building and unit in the same way as the
                    // sea tool.
                    if (s.Building != null)
                    {
                        buildingslist.Remove(s.Building);
                        GameObject.Destroy(s.Building);
                        s.Building = null;
                    }

                    if (s.Unit != null)
                    {
                        GameObject u = s.Unit;
                        var ud = s.Unit.GetUnitData();
                        foreach (var cunit in ud.CarriedUnits)
                        {
                            unitslist.Remove(cunit);
                            GameObject.Destroy(cunit);
                        }
                        unitslist.Remove(u);
                        GameObject.Destroy(u);
                        s.Unit = null;
                    }
                    
                    if (s.Sectortype != SectorType.Plain)
                    {
                        SectorID id;
                        // Picks one of four grass variants in a 2x2 checkerboard by coordinate
                        // parity. Odd x with odd y gives Grass1, odd x with even y gives Grass2,
                        // even x with odd y gives Grass3, and even x with even y gives Grass4; for
                        // example, (3, 4) gives Grass2.
                        if (s.MapX % 2 == 1)
                        {
                            if (s.MapY % 2 == 1)
                            {
                                id = SectorID.Grass1;
                            }
                            else
                            {
                                id = SectorID.Grass2;
                            }
                        }
                        else
                        {
                            if (s.MapY % 2 == 1)
                            {
                                id = SectorID.Grass3;
                            }
                            else
                            {
                                id = SectorID.Grass4;
                            }
                        }
                        TileMap.Instance.ChangeSectorID(s, SectorType.Plain, id);
                        // NumSectorIDs in the second layer clears any forest, mountain or road
                        // overlay that was on the square.
                        TileMap.Instance.ChangeSectorID2(s, SectorType.Plain, SectorID.NumSectorIDs);

                        // The eight neighbours that are still water are re-shaped, because turning
                        // this square into land changes their shore shape. s is reused here for
                        // each neighbour.
                        List<TileSector> nopenlist = new List<TileSector>();
                        s = TileMap.Instance.GetSector(x - 1, y);
                        if (s != null)
                        {
                            if (s.Sectortype == SectorType.Sea ||
                                s.Sectortype == SectorType.River)
                            {
                                nopenlist.Add(s);
                            }
                        }
                        s = TileMap.Instance.GetSector(x, y + 1);
                        if (s != null)
                        {
                            if (s.Sectortype == SectorType.Sea ||
                                s.Sectortype == SectorType.River)
                            {
                                nopenlist.Add(s);
                            }
                        }
                        s = TileMap.Instance.GetSector(x + 1, y);
                        if (s != null)
                        {
                            if (s.Sectortype == SectorType.Sea ||
                                s.Sectortype == SectorType.River)
                            {
                                nopenlist.Add(s);
                            }
                        }
                        s = TileMap.Instance.GetSector(x, y - 1);
                        if (s != null)
                        {
                            if (s.Sectortype == SectorType.Sea ||
                                s.Sectortype == SectorType.River)
                            {
                                nopenlist.Add(s);
                            }
                        }
                        s = TileMap.Instance.GetSector(x - 1, y + 1);
                        if (s != null)
                        {
                            if (s.Sectortype == SectorType.Sea ||
                                s.Sectortype == SectorType.River)
                            {
                                nopenlist.Add(s);
                            }
                        }
                        s = TileMap.Instance.GetSector(x + 1, y + 1);
                        if (s != null)
                        {
                            if (s.Sectortype == SectorType.Sea ||
                                s.Sectortype == SectorType.River)
                            {
                                nopenlist.Add(s);
                            }
                        }
                        s = TileMap.Instance.GetSector(x + 1, y - 1);
                        if (s != null)
                        {
                            if (s.Sectortype == SectorType.Sea ||
                                s.Sectortype == SectorType.River)
                            {
                                nopenlist.Add(s);
                            }
                        }
                        s = TileMap.Instance.GetSector(x - 1, y - 1);
                        if (s != null)
                        {
                            if (s.Sectortype == SectorType.Sea ||
                                s.Sectortype == SectorType.River)
                            {
                                nopenlist.Add(s);
                            }
                        }
                        if (nopenlist.Count > 0)
                        {
                            // All water neighbours start one flood with a fresh closed list, so
                            // shapes can spread beyond them when ChangeSectorToSea reports
                            // changes.
                            ChangeSectorToSea(nopenlist, new List<TileSector>());
                        }
                    }
                }
                break;
            case eTool.ForestTool:
                {
                    // Forest goes into the second layer, only on land that is not already forest.
                    if (s.Sectortype != SectorType.Forest && s.Sectortype != SectorType.Sea && s.Sectortype != SectorType.River)
                    {
                        TileMap.Instance.ChangeSectorID2(s, SectorType.Forest, SectorID.Forest);
                    }
                }
                break;
            case eTool.MountainTool:
                {
                    // Mountain uses the same rule as forest: second layer only, and never on water
                    // or on an existing mountain.
                    if (s.Sectortype != SectorType.Mountain && s.Sectortype != SectorType.Sea && s.Sectortype != SectorType.River)
                    {
                        TileMap.Instance.ChangeSectorID2(s, SectorType.Mountain, SectorID.Mountain);
                    }
                }
                break;
            case eTool.RoadTool:
                {
                    // Painting road on a water square takes the bridge branch in
                    // ChangeSectorToRoad. Squares that are already Road are left alone.
                    if (s.Sectortype != SectorType.Road)
                    {
                        List<TileSector> openlist = new List<TileSector>();
                        openlist.Add(s);
                        ChangeSectorToRoad(openlist, new List<TileSector>());
                    }
                }
                break;
            case eTool.UnitTool:
                {
                    // Boats may be placed only on water and ground units only off water. Types
                    // that are neither kind skip both checks.
                    if (Enums.IsBoat(CurrentUnitType) && s.Sectortype != SectorType.Sea && s.Sectortype != SectorType.River)
                    {
                        break;
                    }
                    if (Enums.IsGroundUnit(CurrentUnitType) && (s.Sectortype == SectorType.Sea || s.Sectortype == SectorType.River))
                    {
                        break;
                    }
                    // Any unit already on the square is replaced, and its passengers are destroyed
                    // with it.
                    if (s.Unit != null)
                    {
                        GameObject u = s.Unit;
                        var ud = s.Unit.GetUnitData();
                        foreach (var cunit in ud.CarriedUnits)
                        {
                            unitslist.Remove(cunit);
                            GameObject.Destroy(cunit);
                        }
                        unitslist.Remove(u);
                        GameObject.Destroy(u);
                        s.Unit = null;
                    }
                    // The carrier and each passenger take consecutive IDs. For example, with the
                    // counter at 5, a carrier with two passengers gets 5, 6 and 7 and leaves the
                    // counter at 8. Every new unit uses aggressive behaviour.
                    GameObject unit = EntityFactory.CreateUnit(CurrentUnitType, unitnumber++, CurrentTeam, currentmap, s.MapX, s.MapY, AIUnitBehavior.BehaviorAggressive);
                    s.Unit = unit;
                    GameObject.Destroy(s.Unit.GetComponent<ToucheableUnitComponent>());
                    // A passenger is created on the carrier's square and then loaded into it. A
                    // passenger is made only when its slot is not NumTypes, so each slot is
                    // independent.
                    if (CarriedUnitType != UnitType.NumTypes)
                    {
                        var carriermove = unit.GetComponent<UnitMoveComponent>();
                        GameObject passenger = EntityFactory.CreateUnit(CarriedUnitType, unitnumber++, CurrentTeam, currentmap, s.MapX, s.MapY, AIUnitBehavior.BehaviorAggressive);
                        GameObject.Destroy(passenger.GetComponent<ToucheableUnitComponent>());
                        carriermove.LoadChildUnit(passenger);
                    }
                    if (CarriedUnitType2 != UnitType.NumTypes)
                    {
                        var carriermove = unit.GetComponent<UnitMoveComponent>();
                        GameObject passenger = EntityFactory.CreateUnit(CarriedUnitType2, unitnumber++, CurrentTeam, currentmap, s.MapX, s.MapY, AIUnitBehavior.BehaviorAggressive);
                        GameObject.Destroy(passenger.GetComponent<ToucheableUnitComponent>());
                        carriermove.LoadChildUnit(passenger);
                    }
                    // The square's Unit is set to the carrier again after both passengers are
                    // created on the same square.
                    s.Unit = unit;
                    // Drops one unit still listed on this square before the new carrier and its
                    // passengers are added.
                    // The loop stops right after Remove, so the list is not changed while it is
                    // being enumerated.
                    foreach (var u in unitslist)
                    {
                        var listedmove = u.GetComponent<UnitMoveComponent>();
                        if (listedmove.CurrentSector.MapX == s.MapX &&
                            listedmove.CurrentSector.MapY == s.MapY)
                        {
                            ConsoleLog.Log("Unit already exist on this sector!!");
                            unitslist.Remove(u);
                            GameObject.Destroy(u);
                            break;
                        }
                    }
                    // The carrier and its passengers are tracked individually, which matches how
                    // SaveMap walks carriers and how UnloadMap destroys everything.
                    unitslist.Add(unit);
                    unitslist.AddRange(unit.GetUnitData().CarriedUnits);
                }
                break;
            case eTool.BuildingTool:
                {
                    // Buildings are never placed on River. On Sea, only a Harbor is allowed.
                    if (s.Sectortype == SectorType.River)
                    {
                        break;
                    }
                    if (s.Sectortype == SectorType.Sea && CurrentBuilingType != BuildingType.Harbor)
                    {
                        break;
                    }
                    // A Harbor also needs water under it and at least one neighbour that
                    // IsGroundSector reports as land; otherwise the touch is ignored.
                    if (CurrentBuilingType == BuildingType.Harbor)
                    {
                        if (s.Sectortype != SectorType.Sea)
                        {
                            break;
                        }
                        bool hasland = false;
                        var neighbors = currentmap.GetNeighbors(s);
                        foreach(var sector in neighbors)
                        {
                            if (sector.Sectortype.IsGroundSector())
                            {
                                hasland = true;
                            }
                        }
                        if (!hasland)
                        {
                            break;
                        }
                    }
                    // An existing building is replaced. It is untracked and destroyed before the
                    // new one is made.
                    if (s.Building != null)
                    {
                        buildingslist.Remove(s.Building);
                        GameObject.Destroy(s.Building);
                    }
                    // The building ID is the packed square index that SaveMap and LoadMap use. For
                    // example, on a 20-wide map the square (3, 2) gets ID 43.
                    int id = s.MapX + s.MapY * currentmap.MapWidth;
                    s.Building = EntityFactory.CreateBuilding(CurrentBuilingType, CurrentTeam, currentmap, s.MapX, s.MapY, id);
                    GameObject.Destroy(s.Building.GetComponent<ToucheableComponent>());
                    buildingslist.Add(s.Building);
                    // Every building except a Harbor turns its square's type into City, directly
                    // on the sector.
                    if (CurrentBuilingType != BuildingType.Harbor)
                    {
                        s.Sectortype = SectorType.City;
                    }
                }
                break;
            case eTool.AITool:
                {
                    // Opens an AI context menu for the unit on the square. Nothing happens on an
                    // empty square.
                    if (s.Unit != null)
                    {
                        UnitDataComponent data = s.Unit.GetUnitData();
                        AIContextMenu aimenu = new AIContextMenu(data);
                        // Keeps the menu's centre at least 75 * SpriteScale from each screen edge.
                        // For example, with SpriteScale 1 on an 800-wide screen, x is clamped to
                        // the range 75 to 725.
                        aimenu.x = Mathf.Clamp(s.Unit.transform.position.x, 75 * Main.Instance.SpriteScale, Futile.screen.width - 75 * Main.Instance.SpriteScale);
                        aimenu.y = Mathf.Clamp(s.Unit.transform.position.y, 75 * Main.Instance.SpriteScale, Futile.screen.height - 75 * Main.Instance.SpriteScale);
                        AddChild(aimenu);
                    }
                }
                break;
        }
    }
    /// <summary>
    /// Leaving the editor destroys the loaded map and its entities before switching to the main
    /// menu page.
    /// </summary>
    protected void OnBtnBack()
    {
        UnloadMap();
        Main.Instance.GoToPage(Main.Instance.Mainmenupage, PageTransitionType.Immediate);
    }

    /// <summary>
    /// Adds the unit selector created in the constructor. HideUnitSelect removes it again, and the
    /// selector object itself is reused.
    /// </summary>
    public void ShowUnitSelect()
    {
        AddChild(unitselector);
    }

    public void HideUnitSelect()
    {
        RemoveChild(unitselector);
    }

    #region Touch Methods
    /// <summary>
    /// Registers this page for touches and routes the back event to the menu while the page is on
    /// stage.
    /// </summary>
    public override void HandleAddedToStage()
    {
        toolselector.isVisible = true;
        base.HandleAddedToStage();
        Futile.touchManager.AddSingleTouchTarget(this);
        Futile.touchManager.AddMultiTouchTarget(this);
        EventManager.Instance.OnBack += menu.Show;
    }
    public override void HandleRemovedFromStage()
    {
        // Unsubscribes the back handler added in HandleAddedToStage. The two must stay paired, or
        // menu.Show would be attached twice the next time the page is shown.
        EventManager.Instance.OnBack -= menu.Show;
        base.HandleRemovedFromStage();
        Futile.touchManager.RemoveSingleTouchTarget(this);
        Futile.touchManager.RemoveMultiTouchTarget(this);
    }
    /// <summary>
    /// Converts a screen touch into a tile by removing the scroll offset and then dividing by tile
    /// size and container scale. For example, with the touch at x 300, scroll.x -100, tile size 50
    /// and scale 1, the column is (300 + 100) / 50 = 8. The result is null when GetSector has no
    /// tile there.
    /// </summary>
    public TileSector GetMapSectorFromTouch(FTouch touch)
    {
        int x = (int)((touch.position.x - scroll.x) / TileMap.Instance.TileSize / mapcontainer.scale);
        int y = (int)((touch.position.y - scroll.y) / TileMap.Instance.TileSize / mapcontainer.scale);
        return TileMap.Instance.GetSector(x, y);
    }
    /// <summary>
    /// Positions the map container for a requested scroll offset. A map narrower than the view is
    /// centred; otherwise the offset is clamped so the map edge cannot pass the view edge.
    /// </summary>
    protected void ScrollMove(Vector2 scroll)
    {
        // The visible width excludes a strip of 64 * SpriteScale. For example, with map xMax 1000,
        // scale 1, a screen 800 wide and SpriteScale 1, the overflow is 1000 - 736 = 264.
        float overflowwidth = TileMap.Instance.Maplimits.xMax * mapcontainer.scale - (Futile.screen.width - 64 * Main.Instance.SpriteScale);
        float overflowheight = TileMap.Instance.Maplimits.yMax * mapcontainer.scale - Futile.screen.height;
        // A negative overflow means the map fits. Using -overflow / 2 as the offset splits the
        // spare space equally on both sides.
        if (overflowwidth < 0)
        {
            mapcontainer.x = -overflowwidth / 2;
        }
        else
        {
            // With an overflow of 264 and Maplimits.xMin of 0, a requested x of -300 clamps to
            // -264 and a requested x of 40 clamps to 0.
            mapcontainer.x = Mathf.Floor(Mathf.Clamp(scroll.x, -overflowwidth, TileMap.Instance.Maplimits.xMin));
        }

        if (overflowheight < 0)
        {
            mapcontainer.y = -overflowheight / 2;
        }
        else
        {
            mapcontainer.y = Mathf.Floor(Mathf.Clamp(scroll.y, -overflowheight, TileMap.Instance.Maplimits.yMin));
        }

        // The centred branches are not floored, so both axes are floored again here, and the
        // container always ends on whole units.
        mapcontainer.x = Mathf.Floor(mapcontainer.x);
        mapcontainer.y = Mathf.Floor(mapcontainer.y);
    }
    /// <summary>
    /// Set while a single touch is active. HandleMultiTouch ignores all input while it is false.
    /// </summary>
    protected bool touched = false;
    /// <summary>
    /// Every touch is claimed by returning true. Only the move tool records a drag start point.
    /// </summary>
    public bool HandleSingleTouchBegan(FTouch touch)
    {
        touched = true;
        if (currenttool == eTool.MoveTool)
        {
            touchpos = touch.position;
        }
        return true;
    }
    /// <summary>
    /// Drags pan the map only with the move tool, offsetting from the container position that
    /// HandleMultiTouch saved into scroll when the touch began.
    /// </summary>
    public void HandleSingleTouchMoved(FTouch touch)
    {
        if (currenttool == eTool.MoveTool)
        {
            var diff = (touch.position - touchpos);
            ScrollMove(scroll + diff);
        }
    }
    /// <summary>
    /// Ending or cancelling the touch clears the flag, so later multi-touch events are ignored
    /// until a new touch begins.
    /// </summary>
    public void HandleSingleTouchEnded(FTouch touch)
    {
        touched = false;
    }
    public void HandleSingleTouchCanceled(FTouch touch)
    {
        touched = false;
    }
    /// <summary>
    /// Touch priority follows the page container's depth.
    /// </summary>
    public int touchPriority { get { return container.depth; } }
    
    /// <summary>
    /// Container position captured at the start of a drag. Both one-finger and two-finger panning
    /// add the drag distance to this base.
    /// </summary>
    private Vector2 scroll = Vector2.zero;
    private Vector2 t1pos = new Vector2();
    private Vector2 t2pos = new Vector2();
    /// <summary>
    /// Handles both painting and two-finger panning. It runs only while a single touch is active.
    /// </summary>
    public void HandleMultiTouch(FTouch[] touches)
    {
        if (!touched)
        {
            return;
        }
        if (touches.Length == 1)
        {
            var touch = touches[0];
            // On the first frame of a one-finger touch, it saves the container position as the pan
            // base and resets both finger start points.
            if (touch.phase == TouchPhase.Began)
            {
                scroll = mapcontainer.GetPosition();
                t1pos = touch.position;
                t2pos = touch.position;
                ConsoleLog.Log("scroll = " + scroll.ToString());
            }
            // Runs on every phase of the one-finger touch, not only Began, so dragging applies the
            // tool to each new square under the finger. Squares equal to TileMap's SelectedSector
            // are skipped.
            System.Action a = () =>
            {
                var sector = GetMapSectorFromTouch(touch);
                if (sector != null && TileMap.Instance.SelectedSector != sector)
                {
                    TouchGround(sector.MapX, sector.MapY);
                }
            };
            a();
        }
        else if (touches.Length == 2)
        {
            // With two fingers, each finger's start point is recorded when that finger begins.
            var touch1 = touches[0];
            var touch2 = touches[1];

            if (touch1.phase == TouchPhase.Began)
            {
                t1pos = touch1.position;
            }
            if (touch2.phase == TouchPhase.Began)
            {
                t2pos = touch2.position;
            }
            // The finger that has moved farther from its start drives the pan. For example, with
            // d1 = (30, 0) and d2 = (5, 5), the comparison is 900 against 50, so d1 is used.
            if (touch1.phase == TouchPhase.Moved || touch2.phase == TouchPhase.Moved)
            {
                var d1 = touch1.position - t1pos;
                var d2 = touch2.position - t2pos;
                if (d1.sqrMagnitude > d2.sqrMagnitude)
                {
                    ScrollMove(scroll + d1);
                }
                else
                {
                    ScrollMove(scroll + d2);
                }
            }
            // When either finger lifts, the current container position becomes the new pan base,
            // so the next drag continues from where this one stopped.
            if (touch1.phase == TouchPhase.Ended || touch2.phase == TouchPhase.Ended)
            {
                scroll.x = mapcontainer.x;
                scroll.y = mapcontainer.y;
            }
        }
    }
    #endregion
}
