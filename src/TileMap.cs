/*
 * Builds and owns the grid of TileSector objects for a level, either from a JSON map resource with
 * tilesets and layers or as a blank checkerboard grid, and it can also save and restore the
 * terrain in a compact base64 form. The JSON constructor finds each tile gid's tileset through
 * firstgid/lastgid ranges. It then hands the terrain, building and unit layers to loaders that set
 * sector types and ids, add Tile children, and create buildings and units through Game. Each
 * successfully built map becomes the static Instance, and both constructors hook highlight pulsing
 * and cursor moves into EventManager, so Release has to detach them. The ranged neighbor search
 * marks sectors through their Distance field, so callers must reset it beforehand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//-------------------------------------------------------------
/** TileMap representation. The map is the main holder of the game model:
 * Sectors, Buildings, Units.
 */
//-------------------------------------------------------------
public class TileMap : FContainer
{
	/// <summary>
	/// Set by each constructor only after its resource has loaded; read through Instance and by
	/// VisitSectors.
	/// </summary>
	private static TileMap m_instance = null;

	/// <summary>
	/// Tileset element name and local tile id used to build the Tile for one SectorID.
	/// </summary>
	protected struct TileSetInfo
	{
		public string tilesetElementName;
		public int tileid;
	};

	/// <summary>
	/// When loadunits is false the units layer is skipped; preview leaves out the cursor and sea
	/// animations and shows building sprites instead of creating building objects.
	/// </summary>
	public TileMap(string mapPath, bool loadunits = true, bool preview = false)
	{
		TextAsset mapfile = Resources.Load(mapPath, typeof(TextAsset)) as TextAsset;

		// A missing resource returns before Instance, the grid or the event hooks are set, so the
		// object has no sectors.
		if (!mapfile)
		{
			Debug.Log("TDMap: Couldn't load the map data from: " + mapPath);
			return;
		}

		m_instance = this;

		this.preview = preview;

		Dictionary<string, object> dictionary = MiniJsonExtensions.dictionaryFromJson(mapfile.text);

		//create the tilemap properties
		_mapWidth = int.Parse(dictionary["width"].ToString());
		_mapHeight = int.Parse(dictionary["height"].ToString());
		_tileSize = int.Parse(dictionary["tilewidth"].ToString());

		// adjust tilesize if needed
		if (Main.Instance.IsHD)
		{
			// These flags override the tile width read from the JSON; this must happen before
			// sectors are created, because each sector takes its position from TileSize.
			_tileSize = 128;
		}
		else if (Main.Instance.IsLD)
		{
			_tileSize = 48;
		}
		else if (Main.Instance.IsLDHD)
		{
			_tileSize = 96;  //this should never happen since tileset is always LD on LDHD
		}

		//create the sectors tileset information
		List<object> tilesets = dictionary["tilesets"] as List<object>;

		Dictionary<string, object> tilesetsinfo = new Dictionary<string, object>();

		int endgid = 999;

		// Walks the tilesets from last to first, so each one's lastgid is the next tileset's
		// firstgid minus one, and the last tileset is capped at 999. For example, firstgids 1 and
		// 65 give the ranges 1–64 and 65–999.
		for (int i = (tilesets.Count - 1); i >= 0; i--)
		{
			Dictionary<string, object> jsonset = tilesets[i] as Dictionary<string, object>;

			string imagesource = jsonset["image"].ToString();

			string[] tokens = imagesource.Split('/');
			string name = tokens[tokens.Length - 1];

			int firstgid = int.Parse(jsonset["firstgid"].ToString());

			jsonset["lastgid"] = endgid;

			// Keyed by the image file name, so two tilesets with the same image name overwrite
			// each other.
			tilesetsinfo[name] = jsonset;

			endgid = firstgid - 1;
		}

		//create your map
		ConsoleLog.Log("new TileMap Width=" + _mapWidth + " Height=" + _mapHeight + " tileSize=" + _tileSize);

		map = new TileSector[_mapWidth, _mapHeight];

		//create all the pseudo-sectors
		for (int x = 0; x < _mapWidth; x++)
		{
			for (int y = 0; y < _mapHeight; y++)
			{
				// All sectors exist before any layer loads, because the loaders index map
				// directly.
				TileSector sector = new TileSector(this, x, y);
				map[x, y] = sector;
				AddChild(sector);
			}
		}

		//load map layers
		List<object> tilelayers = dictionary["layers"] as List<object>;

		// Layers are handled in JSON order: "Meta" is ignored, "units" loads only when loadunits
		// is set, and any other layer with data is treated as terrain.
		for (int i = 0; i < tilelayers.Count; i++)
		{
			Dictionary<string, object> tilelayer = tilelayers[i] as Dictionary<string, object>;

			string layername = tilelayer["name"].ToString();

			if (layername == "Meta")
			{
				continue;
			}

			int width = int.Parse(tilelayer["width"].ToString());

			if (layername == "units")
			{
				if (loadunits)
				{
					List<object> tilesdata = tilelayer["data"] as List<object>;

					LoadUnitsLayer(tilesdata, width, tilesetsinfo);
				}
			}
			else if (layername == "buildings")
			{
				List<object> tilesdata = tilelayer["data"] as List<object>;

				LoadBuidingLayer(tilesdata, width, tilesetsinfo);
			}
			else
			{
				if (tilelayer.ContainsKey("data") && tilelayer["data"] != null)
				{
					List<object> tilesdata = tilelayer["data"] as List<object>;
					LoadLayer(tilesdata, width, tilesetsinfo);
				}
			}
		}

		if (!preview)
		{
			cursor = EntityFactory.CreateCursor(Overlaylayer, new Vector2(0f, 0f));

			ISpriteContainer cursorsprite = cursor.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;

			// The cursor stays hidden until MoveCursor shows it.
			cursorsprite.Container.isVisible = false;
		}
		else
		{
			cursor = null;
		}

		// Spans the grid in TileSize units; for example, 20x15 sectors at size 64 give 1280x960.
		maplimits = Rect.MinMaxRect(0f, 0f, PixelWidth, PixelHeight);

		// The four layer containers are appended after all sectors.
		AddChild(buildingslayer);
		AddChild(unitslayer);
		AddChild(overlaylayer);
		AddChild(uilayer);

		// These handlers stay attached until Release removes them.
		EventManager.Instance.StepLogic += UpdateHighlightedSectors;

		EventManager.Instance.OnTouchGround += MoveCursor;
	}

	/// <summary>
	/// Creates a width by height map whose sector art comes from the tileset properties of the
	/// template resource; it always builds a cursor and never runs in preview.
	/// </summary>
	public TileMap(int width, int height)
	{
		//initialize the tileset data from the template
		TextAsset mapfile = Resources.Load("Maps/template", typeof(TextAsset)) as TextAsset;

		if (!mapfile)
		{
			Debug.Log("TDMap: Couldn't load the template map data");
			return;
		}

		Dictionary<string, object> tildictionary = MiniJsonExtensions.dictionaryFromJson(mapfile.text);

		List<object> tilesets = tildictionary["tilesets"] as List<object>;

		Dictionary<string, object> tilesetsinfo = new Dictionary<string, object>();

		int endgid = 999;

		// Same reverse gid-range pass as the JSON constructor; here only the tileset names and
		// properties are used afterwards.
		for (int i = (tilesets.Count - 1); i >= 0; i--)
		{
			Dictionary<string, object> jsonset = tilesets[i] as Dictionary<string, object>;

			string imagesource = jsonset["image"].ToString();

			string[] tokens = imagesource.Split('/');
			string name = tokens[tokens.Length - 1];

			int firstgid = int.Parse(jsonset["firstgid"].ToString());

			jsonset["lastgid"] = endgid;

			tilesetsinfo[name] = jsonset;

			endgid = firstgid - 1;
		}
		//initialize the tilesets informations
		sectortextures = new TileSetInfo[(int)SectorID.NumSectorIDs];
		// Fills one entry per SectorID tagged in the template's tile properties; if several tiles
		// carry the same SectorID, the one visited last wins.
		foreach (KeyValuePair<string, object> kvp in tilesetsinfo)
		{
			string tilesetname = kvp.Key;

			Dictionary<string, object> tileset = kvp.Value as Dictionary<string, object>;

			Dictionary<string, object> tileinfo = tileset["tileproperties"] as Dictionary<string, object>;

			foreach (KeyValuePair<string, object> tileentry in tileinfo)
			{
				int tileid = Convert.ToInt32(tileentry.Key);

				Dictionary<string, object> tiledinfo = tileentry.Value as Dictionary<string, object>;

				if (tiledinfo.ContainsKey("SectorID"))
				{
					SectorID sectorid = Enums.GetSectorIDFromName(tiledinfo["SectorID"].ToString());
					sectortextures[(int)sectorid].tilesetElementName = tilesetname;
					sectortextures[(int)sectorid].tileid = tileid;
				}


			}

		}

		//initialize map

		m_instance = this;
		preview = false;


		_mapWidth = width;
		_mapHeight = height;

		// Default size, used when no resolution flag overrides it.
		_tileSize = 64;

		// adjust tilesize if needed
		if (Main.Instance.IsHD)
		{
			_tileSize = 128;
		}
		else if (Main.Instance.IsLD)
		{
			_tileSize = 48;
		}
		else if (Main.Instance.IsLDHD)
		{
			_tileSize = 96;  //this should never happen since tileset is always LD on LDHD
		}

		//create your map
		ConsoleLog.Log("new TileMap Width=" + _mapWidth + " Height=" + _mapHeight + " tileSize=" + _tileSize);

		map = new TileSector[_mapWidth, _mapHeight];

		//create all the sectors
		for (int x = 0; x < _mapWidth; x++)
		{
			for (int y = 0; y < _mapHeight; y++)
			{

				TileSector sector = new TileSector(this, x, y);
				// Picks from a 2x2 pattern: (0,0) gives 0, (1,0) gives 1, (0,1) gives 2 and (1,1)
				// gives 3. The first four SectorID values therefore need template entries, and
				// this tile becomes the sector's child 0.
				int patternid = ((x % 2) + ((y % 2) * 2));
				Tile tile = new Tile(sectortextures[patternid].tilesetElementName, _tileSize, sectortextures[patternid].tileid);
				sector.Sectortype = SectorType.Plain;
				sector.SectorId = (SectorID)patternid;

				sector.AddChild(tile);
				map[x, y] = sector;
				AddChild(sector);


			}

		}

		//add the cursor
		cursor = EntityFactory.CreateCursor(Overlaylayer, new Vector2(0f, 0f));

		ISpriteContainer cursorsprite = cursor.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;

		cursorsprite.Container.isVisible = false;


		//finish setting up
		maplimits = Rect.MinMaxRect(0f, 0f, PixelWidth, PixelHeight);

		AddChild(buildingslayer);
		AddChild(unitslayer);
		AddChild(overlaylayer);
		AddChild(uilayer);

		EventManager.Instance.StepLogic += UpdateHighlightedSectors;

		EventManager.Instance.OnTouchGround += MoveCursor;
	}
	public int MapWidth
	{
		get
		{
			return _mapWidth;
		}
	}

	public int MapHeight
	{
		get
		{
			return _mapHeight;
		}
	}

	public int TileSize
	{
		get
		{
			return _tileSize;
		}
	}
	public int PixelWidth
	{
		get
		{
			return _mapWidth * _tileSize;
		}
	}

	public int PixelHeight
	{
		get
		{
			return _mapHeight * _tileSize;
		}
	}
	public Rect Maplimits
	{
		get
		{
			return maplimits;
		}
	}

	public FContainer UnitsLayer
	{
		get
		{
			return unitslayer;
		}
	}

	public FContainer BuildingsLayer
	{
		get
		{
			return buildingslayer;
		}
	}

	public FContainer Overlaylayer
	{
		get
		{
			return overlaylayer;
		}
	}

	public FContainer UIlayer
	{
		get
		{
			return uilayer;
		}
	}

	public TileSector SelectedSector
	{
		get
		{
			return selectedsector;
		}
	}

	public GameObject Cursor
	{
		get
		{
			return cursor;
		}
	}

	public static TileMap Instance
	{
		get { return m_instance; }
	}

	/// <summary>
	/// Returns null outside the grid instead of throwing.
	/// </summary>
	public TileSector GetSector(int x, int y)
	{
		if (x < 0 || x >= MapWidth ||
			y < 0 || y >= MapHeight)
		{
			return null;
		}

		return map[x, y];
	}

	/// <summary>
	/// Writes three bytes per sector (type, primary id, secondary id), row by row with y outer; a
	/// 2x2 map gives 12 bytes. Convert.ToByte throws OverflowException for any enum value above
	/// 255.
	/// </summary>
	public Dictionary<string, object> Save()
	{
		Dictionary<string, object> sectorsdata = new Dictionary<string, object>();

		sectorsdata.Add("w", MapWidth);
		sectorsdata.Add("h", MapHeight);

		List<byte> sectors = new List<byte>();

		for (int y = 0; y < MapHeight; y++)
		{
			for (int x = 0; x < MapWidth; x++)
			{
				TileSector currenttsector = GetSector(x, y);

				sectors.Add(Convert.ToByte(currenttsector.Sectortype));
				sectors.Add(Convert.ToByte(currenttsector.SectorId));
				sectors.Add(Convert.ToByte(currenttsector.SectorId2));
			}
		}

		sectorsdata.Add("m", Convert.ToBase64String(sectors.ToArray()));

		return sectorsdata;
	}

	/// <summary>
	/// Expects "m" to hold 3*w*h bytes in Save's order; a missing "w" or "h" reads as 0.
	/// </summary>
	public static TileMap Load(Dictionary<string, object> mapinfo, bool preview = false)
	{
		//get the width and height;
		int width = mapinfo.GetFieldValue("w", 0);

		int height = mapinfo.GetFieldValue("h", 0);

		string b64encodedectors = DictionaryExtensions.GetFieldValue<string>(mapinfo, "m");
		//create the map
		byte[] sectorsdata = Convert.FromBase64String(b64encodedectors);

		// The new map already has a checkerboard base tile as each sector's child 0; the decoded
		// tiles are stacked on top of it.
		TileMap tilemap = new TileMap(width, height);
		//now add the sector stuff
		int dataindex = 0;

		for (int y = 0; y < tilemap.MapHeight; y++)
		{
			for (int x = 0; x < tilemap.MapWidth; x++)
			{
				TileSector currenttsector = tilemap.GetSector(x, y);
				currenttsector.Sectortype = (SectorType)sectorsdata[dataindex++];
				SectorID sectorid = (SectorID)sectorsdata[dataindex++];
				SectorID sectorid2 = (SectorID)sectorsdata[dataindex++];
				currenttsector.SectorId = sectorid;
				currenttsector.SectorId2 = sectorid2;

				// A stored NumSectorTypes or NumSectorIDs byte means "none", and no tile is added
				// for it.
				if (currenttsector.Sectortype != SectorType.NumSectorTypes)
				{
					if (currenttsector.SectorId != SectorID.NumSectorIDs)
					{
						int index = (int)currenttsector.SectorId;
						Tile tile = new Tile(tilemap.sectortextures[index].tilesetElementName, tilemap.TileSize, tilemap.sectortextures[index].tileid);
						currenttsector.AddChild(tile);
					}
					// Here preview only controls the sea animation; the map built by
					// TileMap(width, height) itself always has preview off.
					if ((currenttsector.Sectortype == SectorType.Sea) && (currenttsector.SectorId == SectorID.Sea) && Data.seaanimations && !preview)
					{
						FAnimatedSpriteInstance seaanim = SpriteManager.Instance.CreateSprite<FAnimatedSpriteInstance>("sea");
						seaanim.PlayAnim("cycle", true);
						seaanim.x = 0;
						seaanim.y = 0;
						currenttsector.AddChild(seaanim);
					}
					if (currenttsector.SectorId2 != SectorID.NumSectorIDs)
					{
						int index = (int)currenttsector.SectorId2;
						Tile tile = new Tile(tilemap.sectortextures[index].tilesetElementName, tilemap.TileSize, tilemap.sectortextures[index].tileid);
						currenttsector.AddChild(tile);
					}
				}
			}
		}

		return tilemap;
	}

	/// <summary>
	/// change the SectorID of sector s, if the id is change add the new tile and remove the old one
	/// </summary>
	public bool ChangeSectorID(TileSector s, SectorType t, SectorID sid)
	{
		if ((s.SectorId == sid) && (s.Sectortype == t))
		{
			return false;
		}
		Tile tile = s.GetChildAt(0) as Tile;
		s.RemoveAllChildren();
		s.AddChild(tile);

		if (sid != SectorID.NumSectorIDs)
		{
			int index = (int)sid;
			tile = new Tile(sectortextures[index].tilesetElementName, _tileSize, sectortextures[index].tileid);
			s.AddChild(tile);
		}
		s.SectorId = sid;
		s.SectorId2 = SectorID.NumSectorIDs;
		s.Sectortype = t;
		return true;
	}

	/// <summary>
	/// change the SectorID2 of sector s, if the id is change add the new tile and remove the old one
	/// </summary>
	public bool ChangeSectorID2(TileSector s, SectorType t, SectorID sid)
	{
		if ((s.SectorId2 == sid) && (s.Sectortype == t))
		{
			return false;
		}
		Tile tile = s.GetChildAt(0) as Tile;
		s.RemoveAllChildren();
		s.AddChild(tile);
		if ((s.SectorId != SectorID.Grass1) && (s.SectorId != SectorID.Grass2) && (s.SectorId != SectorID.Grass3) && (s.SectorId != SectorID.Grass4) && (s.SectorId != SectorID.NumSectorIDs))
		{
			int index1 = (int)s.SectorId;
			tile = new Tile(sectortextures[index1].tilesetElementName, _tileSize, sectortextures[index1].tileid);
			s.AddChild(tile);
		}
		if (sid != SectorID.NumSectorIDs)
		{
			int index = (int)sid;
			tile = new Tile(sectortextures[index].tilesetElementName, _tileSize, sectortextures[index].tileid);
			s.AddChild(tile);
		}
		s.SectorId2 = sid;
		s.Sectortype = t;
		return true;
	}


	/// <summary>
	/// Detaches both event handlers, destroys the cursor, and removes and nulls every sector; the
	/// layer containers and Instance are left as they are.
	/// </summary>
	public void Release()
	{
		EventManager.Instance.StepLogic -= UpdateHighlightedSectors;
		EventManager.Instance.OnTouchGround -= MoveCursor;

		if (cursor != null)
		{
			GameObject.Destroy(cursor);
		}

		for (int x = 0; x < _mapWidth; x++)
		{
			for (int y = 0; y < _mapHeight; y++)
			{
				RemoveChild(map[x, y]);
				map[x, y] = null;
			}
		}
	}

	/// <summary>
	/// While any sector is highlighted, alpha = 0.5 + sin(2π·time)/2 stays in [0,1] and completes
	/// one cycle per unit of accumulated dt. At time 0.25 it is 1, and at 0.75 it is 0. Resetting
	/// time when the list empties restarts the next pulse at 0.5.
	/// </summary>
	protected void UpdateHighlightedSectors(float dt)
	{
		if (TileSector.highlightedsectors.Count == 0)
		{
			time = 0f;
			return;
		}

		time += dt;

		float alpha = 0.5f + Mathf.Sin(time * 2f * Mathf.PI) / 2f;

		foreach (TileSector ts in TileSector.highlightedsectors)
		{
			ts.HightlightAlpha = alpha;
		}
	}

	public void MoveCursor(int x, int y)
	{
		// Touches outside the grid are ignored, and without a cursor (preview maps) the selection
		// does not change either.
		if (x >= 0 && x < MapWidth &&
			y >= 0 && y < MapHeight)
		{
			if (cursor != null)
			{
				ISpriteContainer cursorsprite = cursor.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;

				cursorsprite.Container.isVisible = true;

				// Grid to world position; for example, (3,2) at size 64 goes to (192,128).
				cursor.transform.position = new Vector2(x * TileSize, y * TileSize);

				selectedsector = GetSector(x, y);
			}
		}
	}

	public void UnselectSector()
	{
		// Uses the cursor without a null check, so callers need a map that created one.
		ISpriteContainer cursorsprite = cursor.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;

		cursorsprite.Container.isVisible = false;

		selectedsector = null;
	}

	/// <summary>
	/// data lists cells row by row starting from the top row. Each gid is checked against every
	/// tileset, but only the tileset whose [firstgid, lastgid] range contains it applies its tile.
	/// Properties are looked up by the local id tid - firstgid, and only for nonzero gids.
	/// </summary>
	protected void LoadLayer(List<object> data, int layerWidth, Dictionary<string, object> tilesets)
	{
		int cellindex = 0;

		for (int i = 0; i < data.Count; i++)
		{
			int tid = int.Parse(data[i].ToString());

			foreach (KeyValuePair<string, object> kvp in tilesets)
			{
				string tilesetname = kvp.Key;

				Dictionary<string, object> tileset = kvp.Value as Dictionary<string, object>;

				Dictionary<string, object> tileinfo = tileset["tileproperties"] as Dictionary<string, object>;

				int firstgid = int.Parse(tileset["firstgid"].ToString());
				int lastgid = int.Parse(tileset["lastgid"].ToString());

				string stid = (tid - firstgid).ToString();

				SectorType type = SectorType.NumSectorTypes;

				SectorID id = SectorID.NumSectorIDs;

				string animid = string.Empty;

				if ((tid > 0) && tileinfo.ContainsKey(stid))
				{
					Dictionary<string, object> props = tileinfo[stid] as Dictionary<string, object>;

					type = TileSector.GetSectorTypeFromName(props["SectorType"].ToString());

					if (props.ContainsKey("SectorID"))
					{
						id = Enums.GetSectorIDFromName(props["SectorID"].ToString());
					}

					if (props.ContainsKey("Animation"))
					{
						animid = props["Animation"].ToString();
					}
				}

				if (tid >= firstgid &&
					tid <= lastgid)
				{
					int x = cellindex % layerWidth;

					// Flips rows so the first JSON row becomes y = mapHeight - 1. With layerWidth
					// 10 and mapHeight 8, cellindex 23 gives x 3 and y 8 - 2 - 1 = 5.
					int y = _mapHeight - (cellindex / layerWidth) - 1;

					TileSector s = map[x, y];

					Tile tile = new Tile(tilesetname, _tileSize, (tid - firstgid));

					tile.x = 0; tile.y = 0;

					// The type is only overwritten when the tile is tagged, so untagged upper
					// layers keep the lower layer's type.
					if (type != SectorType.NumSectorTypes)
					{

						s.Sectortype = type;
					}
					// Ids from Mountain through BridgeH go to the second layer; all others,
					// including NumSectorIDs when untagged, replace the primary id.
					if ((id >= SectorID.Mountain && id <= SectorID.BridgeH))
					{
						s.SectorId2 = id;
					}
					else
					{
						s.SectorId = id;
					}

					s.AddChild(tile);

					if (Data.seaanimations && !preview && animid != string.Empty)
					{
						// The sprite name is the tile's Animation property in lower case.
						FAnimatedSpriteInstance anim = SpriteManager.Instance.CreateSprite<FAnimatedSpriteInstance>(animid.ToLower());
						anim.PlayAnim("cycle", true);
						anim.x = 0;
						anim.y = 0;
						s.Sectortype = type;
						s.AddChild(anim);
					}

				}

			}

			cellindex++;
		}
	}

	/// <summary>
	/// Only tiles that have properties create units, and they need both UnitType and Team. Each
	/// carried unit is created on the same cell and handed to the carrier's LoadChildUnit, and then
	/// the sector's Unit is set to the carrier.
	/// </summary>
	protected void LoadUnitsLayer(List<object> data, int layerWidth, Dictionary<string, object> tilesets)
	{
		int cellindex = 0;

		for (int i = 0; i < data.Count; i++)
		{
			int tid = int.Parse(data[i].ToString());

			foreach (KeyValuePair<string, object> kvp in tilesets)
			{
				Dictionary<string, object> tileset = kvp.Value as Dictionary<string, object>;

				Dictionary<string, object> tileinfo = tileset["tileproperties"] as Dictionary<string, object>;

				int firstgid = int.Parse(tileset["firstgid"].ToString());
				int lastgid = int.Parse(tileset["lastgid"].ToString());

				string stid = (tid - firstgid).ToString();

				if (tid >= firstgid &&
					tid <= lastgid)
				{
					if (tileinfo.ContainsKey(stid) == true)
					{
						Dictionary<string, object> props = tileinfo[stid] as Dictionary<string, object>;

						UnitType type = Enums.GetUnitTypeFromName(props["UnitType"].ToString());

						Team team = Enums.GetTeamFromName(props["Team"].ToString());

						int x = cellindex % layerWidth;

						int y = _mapHeight - (cellindex / layerWidth) - 1;

						GameObject unit = Game.Instance.CreateUnit(type, team, this, x, y, AIUnitBehavior.BehaviorAggressive);


						//load a child unit
						if (props.ContainsKey("CarriedUnitType"))
						{
							UnitMoveComponent carriermove = unit.GetComponent<UnitMoveComponent>();

							UnitType carriedtype = Enums.GetUnitTypeFromName(props["CarriedUnitType"].ToString());

							GameObject carriedunit = Game.Instance.CreateUnit(carriedtype, team, this, x, y, AIUnitBehavior.BehaviorAggressive);

							carriermove.LoadChildUnit(carriedunit);

							TileSector s = GetSector(x, y);
							s.Unit = unit;
						}

						if (props.ContainsKey("CarriedUnitType2"))
						{
							UnitMoveComponent carriermove = unit.GetComponent<UnitMoveComponent>();

							UnitType carriedtype = Enums.GetUnitTypeFromName(props["CarriedUnitType2"].ToString());

							GameObject carriedunit = Game.Instance.CreateUnit(carriedtype, team, this, x, y, AIUnitBehavior.BehaviorAggressive);

							carriermove.LoadChildUnit(carriedunit);

							TileSector s = GetSector(x, y);
							s.Unit = unit;
						}
					}
				}

			}

			cellindex++;
		}
	}

	/// <summary>
	/// Each tagged building cell is marked City. Outside preview it creates a building object and
	/// stores it in Building; in preview it only adds a sprite named "&lt;type&gt;-&lt;team&gt;"
	/// from the lowercased enum names.
	/// </summary>
	protected void LoadBuidingLayer(List<object> data, int layerWidth, Dictionary<string, object> tilesets)
	{

		int cellindex = 0;

		for (int i = 0; i < data.Count; i++)
		{
			int tid = int.Parse(data[i].ToString());

			foreach (KeyValuePair<string, object> kvp in tilesets)
			{
				Dictionary<string, object> tileset = kvp.Value as Dictionary<string, object>;

				Dictionary<string, object> tileinfo = tileset["tileproperties"] as Dictionary<string, object>;

				int firstgid = int.Parse(tileset["firstgid"].ToString());
				int lastgid = int.Parse(tileset["lastgid"].ToString());

				string stid = (tid - firstgid).ToString();

				if (tid >= firstgid &&
					tid <= lastgid)
				{
					if (tileinfo.ContainsKey(stid) == true)
					{
						Dictionary<string, object> props = tileinfo[stid] as Dictionary<string, object>;

						BuildingType type = Enums.GetBuildingTypeFromName(props["BuildingType"].ToString());

						Team team = Enums.GetTeamFromName(props["Team"].ToString());

						int x = cellindex % layerWidth;

						int y = _mapHeight - (cellindex / layerWidth) - 1;

						TileSector s = map[x, y];

						s.Sectortype = SectorType.City;

						if (!preview)
						{
							s.Building = Game.Instance.CreateBuilding(type, team, this, x, y);
						}
						else
						{
							string animname = type.ToString().ToLower() + "-" + team.ToString().ToLower();
							FAnimatedSpriteInstance buildinganim = SpriteManager.Instance.CreateSprite<FAnimatedSpriteInstance>(animname);
							s.AddChild(buildinganim);
						}
					}
				}

			}

			cellindex++;
		}
	}

	/// <summary>
	/// Visits every sector column by column, x outer; GetSector never returns null inside these
	/// bounds.
	/// </summary>
	public void SectorTraversal(System.Action<TileSector> a)
	{
		for (int x = 0; x < _mapWidth; x++)
		{
			for (int y = 0; y < _mapHeight; y++)
			{
				a(GetSector(x, y));
			}
		}
	}

	protected void AddNeighbor(int x, int y)
	{
		if (x >= 0 && x < MapWidth &&
		y >= 0 && y < MapHeight)
		{
			neightborslist.Add(GetSector(x, y));
		}
	}

	/// <summary>
	/// Collects up to four orthogonal neighbors in the order y-1, y+1, x-1, x+1. The returned list
	/// is the shared neightborslist, which the next call overwrites, so copy it before calling
	/// again.
	/// </summary>
	public List<TileSector> GetNeighbors(TileSector sector)
	{
		neightborslist.Clear();

		AddNeighbor(sector.MapX, sector.MapY - 1);
		AddNeighbor(sector.MapX, sector.MapY + 1);
		AddNeighbor(sector.MapX - 1, sector.MapY);
		AddNeighbor(sector.MapX + 1, sector.MapY);

		return neightborslist;
	}

	/// <summary>
	/// Returns the sectors whose step distance from sector lies in [distancemin, distancemax],
	/// found breadth-first. Every sector's Distance must be -1 beforehand (ResetMoveData), and
	/// reached sectors keep their Distance afterwards. For example, min 1 and max 2 around an
	/// interior sector give 4 + 8 = 12 sectors.
	/// </summary>
	public List<TileSector> GetNeighbors(TileSector sector, int distancemin, int distancemax)
	{
		List<TileSector> dneightborslist = new List<TileSector>();

		List<Pair<TileSector, int>> openlist = new List<Pair<TileSector, int>>();

		openlist.Add(new Pair<TileSector, int>(sector, 0));

		VisitSectors(openlist, distancemin, distancemax, dneightborslist);

		return dneightborslist;
	}

	/// <summary>
	/// Handles one wave of the search, and the first visit fixes each sector's Distance. Duplicates
	/// within a wave are skipped because Distance is no longer -1. Adjacent sectors are copied out
	/// of the shared neighbor list at once, before the next GetNeighbors call overwrites it. The
	/// recursion goes one level per wave, up to distancemax + 1 deep.
	/// </summary>
	protected void VisitSectors(List<Pair<TileSector, int>> openlist, int distancemin, int distancemax, List<TileSector> neightbors)
	{
		List<Pair<TileSector, int>> myopenlist = new List<Pair<TileSector, int>>();

		foreach (Pair<TileSector, int> info in openlist)
		{
			TileSector sector = info.First;
			int distance = info.Second;

			if (sector.Distance == -1)
			{
				sector.Distance = distance;

				if (distance >= distancemin)
				{
					neightbors.Add(sector);
				}

				if (distance < distancemax)
				{

					List<TileSector> adjacent = Instance.GetNeighbors(sector);

					foreach (TileSector n in adjacent)
					{
						myopenlist.Add(new Pair<TileSector, int>(n, (distance + 1)));
					}
				}
			}
		}
		if (myopenlist.Count > 0)
		{
			VisitSectors(myopenlist, distancemin, distancemax, neightbors);
		}
	}

	/// <summary>
	/// Manhattan distance; for example, (1,2) and (4,0) give 3 + 2 = 5.
	/// </summary>
	public int GetDistance(TileSector s1, TileSector s2)
	{
		return (System.Math.Abs(s1.MapX - s2.MapX) + System.Math.Abs(s1.MapY - s2.MapY));
	}

	protected FContainer buildingslayer = new FContainer();

	protected FContainer uilayer = new FContainer();
	protected FContainer overlaylayer = new FContainer();
	protected FContainer unitslayer = new FContainer();

	private int _tileSize;

	private int _mapWidth;
	private int _mapHeight;

	private TileSector[,] map;

	protected GameObject cursor;
	protected Rect maplimits;

	protected bool preview = false;

	//list of neightbors, reused to minimize GC
	protected List<TileSector> neightborslist = new List<TileSector>();

	//current selected sector
	protected TileSector selectedsector;

	/// <summary>
	/// Indexed by SectorID value and filled only by the width/height constructor; the tile-changing
	/// methods and Load read it.
	/// </summary>
	protected TileSetInfo[] sectortextures;

	/// <summary>
	/// Accumulates dt only while some sector is highlighted.
	/// </summary>
	protected float time;
}
