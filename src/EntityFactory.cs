// Builds the GameObjects of the map (units, buildings, cursor, markers, overlays) and small UI marks.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The unit and building creators also register the new object on its TileSector, so tile lookups
/// such as TouchBuilding's find it.
/// </summary>
public static class EntityFactory
{
	// Markers over a unit or a building take the touch before them; buildings yield to the units standing on them.
	const int markerpriority = 2;
	const int buildingpriority = 0;

	//-------------------------------------------------------------
	// Half a tile: 32 units scaled like the sprites.
	public static Vector2 offset { get { return new Vector2(32, 32) * Main.Instance.SpriteScale; } }

	//-------------------------------------------------------------
	static GameObject NewObject(string name, Vector2 pos)
	{
		GameObject go = new GameObject(name);
		go.transform.position = pos;
		return go;
	}

	//-------------------------------------------------------------
	static FSpriteComponent AddSprite(GameObject go, FContainer parent, string element)
	{
		// Shared by several creators: the element names the image, and parent decides which layer
		// draws it.
		FSpriteComponent sprite = go.AddComponent<FSpriteComponent>();
		sprite.ChangeSprite(element);
		sprite.Parent = parent;
		return sprite;
	}

	//-------------------------------------------------------------
	static GameObject CreateMarker(string element, FContainer parent, Vector2 pos, Action ontouch)
	{
		// The object is named after its image, and the touch handler wraps ontouch so the caller's
		// Action runs at touch time.
		GameObject go = NewObject(element, pos);
		AddSprite(go, parent, element);
		ToucheableComponent touch = go.AddComponent<ToucheableComponent>();
		touch.touchpriority = markerpriority;
		touch.OnTouch += () => ontouch();
		return go;
	}

	//-------------------------------------------------------------
	// Units and buildings are selected only by the player whose turn it is, outside replays.
	static void Select(GameObject go)
	{
		// When it is not the local player's turn the touch is ignored and the current selection
		// stays as it was.
		if (Main.Instance.Gamepage.IsLocalTurn())
			EventManager.Instance.SelectObject(go);
	}

	//-------------------------------------------------------------
	// A building inside the selected unit's move area is a destination, not a selection.
	static void TouchBuilding(GameObject go, TileSector sector)
	{
		// The cast gives null when nothing, or something that is not a GameObject, is selected.
		GameObject selected = EventManager.Instance.SelectedObject as GameObject;
		// Every condition is needed: a selected object other than this building that can move, the
		// tile in its move area, and no unit on it. Example: with a tank selected, touching a free
		// reachable own Factory moves the tank there, while touching the same Factory with a unit
		// standing on it selects the Factory.
		if (selected != null && selected != go && selected.GetComponent<UnitMoveComponent>() != null && sector.parent != null && sector.Unit == null)
			EventManager.Instance.TouchGround(sector.MapX, sector.MapY);
		else
			Select(go);
	}

	//-------------------------------------------------------------
	public static GameObject CreateUnit(UnitType type, int id, Team team, TileMap map, int x, int y, AIUnitBehavior behavior)
	{
		TileSector sector = map.GetSector(x, y);
		// The sprite below is named from type and team in lower case, e.g. Submarine of Team.Axis
		// uses "submarine-axis.png".
		GameObject go = NewObject(type.ToString(), sector.GetPosition());

		// The sprite goes first: Start runs in the order components are added, so the sprite's Start has shown it before
		// UnitDataComponent's Start hides a carried unit or another player's submarine.
		AddSprite(go, map.UnitsLayer, type.ToString().ToLower() + "-" + team.ToString().ToLower() + ".png");
		UnitDataComponent data = go.AddComponent<UnitDataComponent>();
		data.unitID = id;
		data.Team = team;
		data.UnitType = type;
		data.Behavior = behavior;
		// UnitDatas is keyed by the enum name; any field missing from the entry falls back to the
		// defaults given here: move 1, attack range 1 to 1, no transport room, Infantry move
		// class.
		var infos = Data.UnitDatas[type.ToString()] as Dictionary<string, object>;
		data.MoveRange = infos.GetFieldValue("MoveRange", 1);
		data.AttackRangeMin = infos.GetFieldValue("AttackRangeMin", 1);
		data.AttackRangeMax = infos.GetFieldValue("AttackRangeMax", 1);
		data.TransportCapacity = infos.GetFieldValue("TransportCapacity", 0);
		// MoveClass may be stored as text or as a number; Convert.ToString turns either into a
		// string that Enum.Parse accepts, such as a name or a digit string like "2", and an
		// unknown name throws.
		data.MoveClass = (UnitMoveClass)Enum.Parse(typeof(UnitMoveClass), Convert.ToString(infos.GetFieldValue<object>("MoveClass", "Infantry")));

		go.AddComponent<HealthComponent>();
		// The move component is told its tile here, and sector.Unit is set below so the tile also
		// knows its unit.
		go.AddComponent<UnitMoveComponent>().CurrentSector = sector;
		go.AddComponent<UnitCombatComponent>();
		// Touches go through Select, so a unit cannot be selected outside the local player's turn.
		go.AddComponent<ToucheableUnitComponent>().OnTouch += () => Select(go);
		go.AddComponent<OnDestroyComponent>();
		sector.Unit = go;
		return go;
	}

	//-------------------------------------------------------------
	public static GameObject CreateBuilding(BuildingType type, Team team, TileMap map, int x, int y, int id)
	{
		TileSector sector = map.GetSector(x, y);
		GameObject go = NewObject(type.ToString(), sector.GetPosition());

		// The animated sprite id has no extension, e.g. a Factory of Team.Axis gives
		// "factory-axis"; animation 0 starts at once.
		FAnimatedSpriteComponent anim = go.AddComponent<FAnimatedSpriteComponent>();
		anim.spriteID = type.ToString().ToLower() + "-" + team.ToString().ToLower();
		anim.Parent = map.BuildingsLayer;
		anim.PlayAnim(0, true);

		BuildingComponent building = go.AddComponent<BuildingComponent>();
		building.Type = type;
		building.Team = team;
		building.bID = id;
		// Keeping the sector lets building code reach the unit standing on it through Sector.Unit,
		// as Game's repairs do.
		building.Sector = sector;

		ToucheableComponent touch = go.AddComponent<ToucheableComponent>();
		touch.touchpriority = buildingpriority;
		// The lambda captures go and sector, so each building routes its own touches through
		// TouchBuilding.
		touch.OnTouch += () => TouchBuilding(go, sector);
		sector.Building = go;
		return go;
	}

	//-------------------------------------------------------------
	public static GameObject CreateCursor(FContainer parent, Vector2 pos)
	{
		GameObject go = NewObject("Cursor", pos);
		FAnimatedSpriteComponent anim = go.AddComponent<FAnimatedSpriteComponent>();
		anim.spriteID = "cursor";
		// The cursor names a single animation, "loop"; it is not started here.
		anim.animnames = new string[] { "loop" };
		anim.Parent = parent;
		return go;
	}

	//-------------------------------------------------------------
	public static GameObject CreateSpriteGameObject(GameObject parentgo, FContainer container, string element, Vector2 pos)
	{
		// As a child of parentgo it goes with that object when it is destroyed; pos is still set
		// as a world position.
		GameObject go = parentgo.CreateChild(element);
		go.transform.position = pos;
		FSpriteComponent sprite = AddSprite(go, container, element);
		// Anchors of 0.5 on both axes centre the image on pos.
		sprite.Sprite.anchorX = 0.5f;
		sprite.Sprite.anchorY = 0.5f;
		return go;
	}

	//-------------------------------------------------------------
	// percent: the expected damage shown on the target, none when negative.
	public static GameObject CreateTarget(FContainer parent, Vector2 pos, Action ontouch, int percent = -1)
	{
		GameObject go = CreateMarker("target.png", parent, pos, ontouch);
		// Zero still shows "0%"; only a negative percent hides the label.
		if (percent >= 0)
		{
			// Font size scales with the font scale, e.g. 16 at FontScale 1 and 32 at FontScale 2.
			FDFontLabel label = new FDFontLabel(Main.Instance.AlternateFont, percent + "%", 16 * Main.Instance.FontScale);
			// The label sits at offset inside the marker's container, the middle of the tile; at
			// SpriteScale 1 that is (32, 32).
			label.SetPosition(offset.x, offset.y);
			go.GetComponent<FSpriteComponent>().Container.AddChild(label);
		}
		return go;
	}

	//-------------------------------------------------------------
	public static GameObject CreateMissionChecked(FContainer parent, Vector2 pos, Action ontouch, int stars)
	{
		GameObject go = CreateMarker("missionchecked.png", parent, pos, ontouch);
		FContainer container = go.GetComponent<FSpriteComponent>().Container;
		// Three stars are always drawn and the first stars of them are full: stars 2 gives full,
		// full, empty, any value above 3 gives three full and any value below 1 gives three empty.
		for (int i = 0; i < 3; i++)
		{
			FSprite star = new FSprite(i < stars ? "armystarfull.png" : "armystarempty.png");
			star.scale = 0.3f;
			// (i - 1) puts the stars one star width left of, on, and right of the tile's centre
			// line.
			star.SetPosition(offset.x + (i - 1) * star.width, 0);
			container.AddChild(star);
		}
		return go;
	}

	//-------------------------------------------------------------
	public static GameObject CreateSectorOverlay(OverlayType type, FContainer parent, Vector2 pos)
	{
		GameObject go = NewObject("Overlay", pos);
		// The image name is "overlay-" plus the lower-cased overlay type; with no
		// ToucheableComponent the overlay catches no touches.
		AddSprite(go, parent, "overlay-" + type.ToString().ToLower() + ".png");
		return go;
	}

	//-------------------------------------------------------------
	public static GameObject CreateJoinTarget(FContainer parent, Vector2 pos, Action ontouch)
	{
		return CreateMarker("jointarget.png", parent, pos, ontouch);
	}

	//-------------------------------------------------------------
	public static GameObject CreateLoadTarget(FContainer parent, Vector2 pos, Action ontouch)
	{
		return CreateMarker("loadtarget.png", parent, pos, ontouch);
	}

	//-------------------------------------------------------------
	public static GameObject CreateCaptureTarget(FContainer parent, Vector2 pos, Action ontouch, bool animated)
	{
		return CreateMarker("capturetarget.png", parent, pos, ontouch);
	}

	//-------------------------------------------------------------
	public static GameObject CreateDropTarget(FContainer parent, Vector2 pos, Action ontouch, bool animated)
	{
		return CreateMarker("droptarget.png", parent, pos, ontouch);
	}

	//-------------------------------------------------------------
	// Centred on the tile so that the rotation turns it in place.
	public static GameObject CreatePathArrow(FContainer parent, Vector2 pos, string element, float rotation)
	{
		// pos is the tile's corner, and adding offset moves the object to the tile's centre.
		GameObject go = NewObject(element, pos + offset);
		FSpriteComponent sprite = go.AddComponent<FSpriteComponent>();
		sprite.angle = rotation;
		sprite.ChangeSprite(element);
		sprite.Sprite.anchorX = 0.5f;
		sprite.Sprite.anchorY = 0.5f;
		sprite.Parent = parent;
		return go;
	}

	//-------------------------------------------------------------
	// A floating text over a tile-sized invisible area (which callers may make touchable).
	public static GameObject CreateInfoBulle(FContainer parent, Vector2 pos, string text)
	{
		GameObject go = NewObject("InfoBulle", pos);
		go.AddComponent<InvisibleSpriteComponent>().Parent = parent;
		go.AddComponent<InfobulleComponent>().text = text;
		return go;
	}

	//-------------------------------------------------------------
	// A tile-sized invisible area centred on pos.
	public static GameObject CreateInvisibleObject(FContainer parent, Vector2 pos)
	{
		GameObject go = NewObject("InvisibleObject", pos);
		InvisibleSpriteComponent sprite = go.AddComponent<InvisibleSpriteComponent>();
		// The anchors are set before Parent here, while CreateInfoBulle leaves the invisible
		// sprite's anchors as they are.
		sprite.Sprite.anchorX = 0.5f;
		sprite.Sprite.anchorY = 0.5f;
		sprite.Parent = parent;
		return go;
	}

	//-------------------------------------------------------------
	public static GameObject CreateScoreText(float x, float y, string text)
	{
		GameObject go = NewObject("ScoreText", new Vector2(x, y));
		ScoreTextComponent score = go.AddComponent<ScoreTextComponent>();
		score.score = text;
		// Always placed in the UI layer of TileMap.Instance, whatever map the caller is working
		// with; x and y are world coordinates.
		score.Parent = TileMap.Instance.UIlayer;
		return go;
	}

	//-------------------------------------------------------------
	// Particle effects draw nothing here: an empty object at pos that goes away after a second.
	public static GameObject CreateParticles(FContainer parent, string prefab, Vector2 pos)
	{
		// The object is named after the prefab, so the effect can be found by name while it lasts.
		GameObject go = NewObject(prefab, pos);
		EventManager.Instance.InvokeInTime(1f, () => GameObject.Destroy(go));
		return go;
	}
}
