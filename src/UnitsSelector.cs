/*
 * Shows a grid of unit and building buttons from which the map editor picks what to place next.
 * The constructor lays out eleven columns by calling CreateUnitSprite or CreateBuildingSprite for
 * each cell: allied units and buildings on the left, neutral buildings in the middle, and axis
 * buildings and units on the right. Each button's release handler writes the tool, type, team and
 * any passengers into the stored MapEditorPage and then calls HideUnitSelect. While on the stage
 * the panel is registered with Futile's touch manager and claims every touch offered to it.
 */
using System;
using UnityEngine;

public class UnitsSelector : FContainer, FSingleTouchableInterface, FCapturedTouchableInterface
{
    public UnitsSelector(MapEditorPage mapeditor)
        : base()
    {
        // Kept in a field because the release handlers built in CreateUnitSprite and
        // CreateBuildingSprite read it when a button is tapped, long after the constructor
        // returns.
        this.mapeditor = mapeditor;

        // The 786 by 500 background, centred by default, extends about ±393 by ±250 scaled units.
        // With bottom-left anchors, the cells occupy x -384 to 320 and y -192 to 192, so they fit
        // inside it.
        background = new FSliceSprite("slice1.png", 786 * Main.Instance.SpriteScale, 500 * Main.Instance.SpriteScale,
            50 * Main.Instance.SpriteScale, 50 * Main.Instance.SpriteScale, 50 * Main.Instance.SpriteScale, 50 * Main.Instance.SpriteScale);
        AddChild(background);

        // curx marks the left edge of the current column and advances by one 64-unit cell before
        // each new column. Rows use y = row * 64 * SpriteScale for rows 2 down to -3, so at
        // SpriteScale 1 row 2 is y 128 and row -3 is y -192.
        float curx = -384 * Main.Instance.SpriteScale;

        // ALLIED
        // UNIT
        Team current_team = Team.Allied;
        CreateUnitSprite(curx, 2 * 64 * Main.Instance.SpriteScale, UnitType.Soldier, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, 1 * 64 * Main.Instance.SpriteScale, UnitType.HeavySoldier, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, 0 * 64 * Main.Instance.SpriteScale, UnitType.Jeep, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, -1 * 64 * Main.Instance.SpriteScale, UnitType.APC, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, -2 * 64 * Main.Instance.SpriteScale, UnitType.APC, eTransportedType.Soldier, current_team);
        CreateUnitSprite(curx, -3 * 64 * Main.Instance.SpriteScale, UnitType.APC, eTransportedType.HeavySoldier, current_team);

        curx += 64 * Main.Instance.SpriteScale;
        CreateUnitSprite(curx, 2 * 64 * Main.Instance.SpriteScale, UnitType.LightTank, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, 1 * 64 * Main.Instance.SpriteScale, UnitType.HeavyTank, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, 0 * 64 * Main.Instance.SpriteScale, UnitType.Artillery, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, -1 * 64 * Main.Instance.SpriteScale, UnitType.RocketLauncher, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, -2 * 64 * Main.Instance.SpriteScale, UnitType.AntiAircraftTank, eTransportedType.Nothing, current_team);

        curx += 64 * Main.Instance.SpriteScale;
        CreateUnitSprite(curx, 2 * 64 * Main.Instance.SpriteScale, UnitType.FighterAircraft, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, 1 * 64 * Main.Instance.SpriteScale, UnitType.Bomber, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, 0 * 64 * Main.Instance.SpriteScale, UnitType.TransportAircraft, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, -1 * 64 * Main.Instance.SpriteScale, UnitType.TransportAircraft, eTransportedType.Soldier, current_team);
        CreateUnitSprite(curx, -2 * 64 * Main.Instance.SpriteScale, UnitType.TransportAircraft, eTransportedType.HeavySoldier, current_team);
        CreateUnitSprite(curx, -3 * 64 * Main.Instance.SpriteScale, UnitType.TransportShip, eTransportedType.SoldierAndTank, current_team);

        curx += 64 * Main.Instance.SpriteScale;
        CreateUnitSprite(curx, 2 * 64 * Main.Instance.SpriteScale, UnitType.BattleShip, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, 1 * 64 * Main.Instance.SpriteScale, UnitType.TransportShip, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, 0 * 64 * Main.Instance.SpriteScale, UnitType.Cruiser, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, -1 * 64 * Main.Instance.SpriteScale, UnitType.Submarine, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, -2 * 64 * Main.Instance.SpriteScale, UnitType.TransportShip, eTransportedType.Soldier, current_team);
        CreateUnitSprite(curx, -3 * 64 * Main.Instance.SpriteScale, UnitType.TransportShip, eTransportedType.HeavySoldier, current_team);

        // BUILDING
        curx += 64 * Main.Instance.SpriteScale;
        CreateBuildingSprite(curx, 2 * 64 * Main.Instance.SpriteScale, BuildingType.HeadQuarters, current_team);
        CreateBuildingSprite(curx, 1 * 64 * Main.Instance.SpriteScale, BuildingType.City, current_team, true);
        CreateBuildingSprite(curx, 0 * 64 * Main.Instance.SpriteScale, BuildingType.Factory, current_team);
        CreateBuildingSprite(curx, -1 * 64 * Main.Instance.SpriteScale, BuildingType.Camp, current_team);
        CreateBuildingSprite(curx, -2 * 64 * Main.Instance.SpriteScale, BuildingType.Airfield, current_team, true);
        CreateBuildingSprite(curx, -3 * 64 * Main.Instance.SpriteScale, BuildingType.Harbor, current_team);

        // NEUTRAL
        // BUILDING
        curx += 64 * Main.Instance.SpriteScale;
        // The neutral column has no headquarters or harbor, so its top row (y 128) and bottom row
        // (y -192) stay empty.
        CreateBuildingSprite(curx, 1 * 64 * Main.Instance.SpriteScale, BuildingType.City, Team.Neutral, true);
        CreateBuildingSprite(curx, 0 * 64 * Main.Instance.SpriteScale, BuildingType.Factory, Team.Neutral);
        CreateBuildingSprite(curx, -1 * 64 * Main.Instance.SpriteScale, BuildingType.Camp, Team.Neutral);
        CreateBuildingSprite(curx, -2 * 64 * Main.Instance.SpriteScale, BuildingType.Airfield, Team.Neutral, true);

        // AXIS
        curx += 64 * Main.Instance.SpriteScale;
        // From here current_team is Axis for every remaining column. The axis columns repeat the
        // allied ones in mirrored order, ships first and infantry last, so each team's buildings
        // sit next to the neutral column.
        current_team = Team.Axis;
        // BUILDING
        CreateBuildingSprite(curx, 2 * 64 * Main.Instance.SpriteScale, BuildingType.HeadQuarters, current_team);
        CreateBuildingSprite(curx, 1 * 64 * Main.Instance.SpriteScale, BuildingType.City, current_team, true);
        CreateBuildingSprite(curx, 0 * 64 * Main.Instance.SpriteScale, BuildingType.Factory, current_team);
        CreateBuildingSprite(curx, -1 * 64 * Main.Instance.SpriteScale, BuildingType.Camp, current_team);
        CreateBuildingSprite(curx, -2 * 64 * Main.Instance.SpriteScale, BuildingType.Airfield, current_team, true);
        CreateBuildingSprite(curx, -3 * 64 * Main.Instance.SpriteScale, BuildingType.Harbor, current_team);

        curx += 64 * Main.Instance.SpriteScale;
        // UNIT
        CreateUnitSprite(curx, 2 * 64 * Main.Instance.SpriteScale, UnitType.BattleShip, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, 1 * 64 * Main.Instance.SpriteScale, UnitType.TransportShip, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, 0 * 64 * Main.Instance.SpriteScale, UnitType.Cruiser, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, -1 * 64 * Main.Instance.SpriteScale, UnitType.Submarine, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, -2 * 64 * Main.Instance.SpriteScale, UnitType.TransportShip, eTransportedType.Soldier, current_team);
        CreateUnitSprite(curx, -3 * 64 * Main.Instance.SpriteScale, UnitType.TransportShip, eTransportedType.HeavySoldier, current_team);

        curx += 64 * Main.Instance.SpriteScale;
        CreateUnitSprite(curx, 2 * 64 * Main.Instance.SpriteScale, UnitType.FighterAircraft, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, 1 * 64 * Main.Instance.SpriteScale, UnitType.Bomber, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, 0 * 64 * Main.Instance.SpriteScale, UnitType.TransportAircraft, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, -1 * 64 * Main.Instance.SpriteScale, UnitType.TransportAircraft, eTransportedType.Soldier, current_team);
        CreateUnitSprite(curx, -2 * 64 * Main.Instance.SpriteScale, UnitType.TransportAircraft, eTransportedType.HeavySoldier, current_team);
        CreateUnitSprite(curx, -3 * 64 * Main.Instance.SpriteScale, UnitType.TransportShip, eTransportedType.SoldierAndTank, current_team);

        curx += 64 * Main.Instance.SpriteScale;
        CreateUnitSprite(curx, 2 * 64 * Main.Instance.SpriteScale, UnitType.LightTank, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, 1 * 64 * Main.Instance.SpriteScale, UnitType.HeavyTank, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, 0 * 64 * Main.Instance.SpriteScale, UnitType.Artillery, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, -1 * 64 * Main.Instance.SpriteScale, UnitType.RocketLauncher, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, -2 * 64 * Main.Instance.SpriteScale, UnitType.AntiAircraftTank, eTransportedType.Nothing, current_team);

        curx += 64 * Main.Instance.SpriteScale;
        CreateUnitSprite(curx, 2 * 64 * Main.Instance.SpriteScale, UnitType.Soldier, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, 1 * 64 * Main.Instance.SpriteScale, UnitType.HeavySoldier, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, 0 * 64 * Main.Instance.SpriteScale, UnitType.Jeep, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, -1 * 64 * Main.Instance.SpriteScale, UnitType.APC, eTransportedType.Nothing, current_team);
        CreateUnitSprite(curx, -2 * 64 * Main.Instance.SpriteScale, UnitType.APC, eTransportedType.Soldier, current_team);
        CreateUnitSprite(curx, -3 * 64 * Main.Instance.SpriteScale, UnitType.APC, eTransportedType.HeavySoldier, current_team);
    }

    /// <summary>
    /// Builds one building button whose image name is the lowercased building type and team joined
    /// by a hyphen, followed by /0000 when animated and .png otherwise. For example, City, Allied,
    /// animated gives city-allied/0000, and Factory, Axis gives factory-axis.png. Releasing the
    /// button switches the editor to BuildingTool with that type and team and hides the picker; bt
    /// and t are captured by the handler, so each button keeps its own values.
    /// </summary>
    public void CreateBuildingSprite(float x, float y, BuildingType bt, Team t, bool animated = false)
    {
        string spritename = bt.ToString().ToLower() + "-" + t.ToString().ToLower()+(animated?"/0000":".png");
        FButton button = new FButton(spritename, spritename, "Click");
        // A zero anchor places the button's bottom-left corner at (x, y), which is what makes the
        // constructor's 64-unit spacing form a gapless grid.
        button.anchorX = 0;
        button.anchorY = 0;
        button.x = x;
        button.y = y;
        button.SignalRelease += delegate(FButton b)
        {
            mapeditor.CurrentTool = MapEditorPage.eTool.BuildingTool;
            mapeditor.CurrentBuilingType = bt;
            mapeditor.CurrentTeam = t;
            mapeditor.HideUnitSelect();
        };
        AddChild(button);
    }

    /// <summary>
    /// Builds one unit button named as lowercased type-team.png, for example apc-allied.png. When
    /// tt is not Nothing, it overlays passenger badges on the button. The release handler turns tt
    /// into the editor's two carried-unit slots.
    /// </summary>
    public void CreateUnitSprite(float x, float y, UnitType ut, eTransportedType tt, Team t)
    {
        string spritename = ut.ToString().ToLower() + "-" + t.ToString().ToLower() + ".png";
        FButton button = new FButton(spritename, spritename, "Click");
        button.anchorX = 0;
        button.anchorY = 0;
        button.x = x;
        button.y = y;
        button.SignalRelease += delegate(FButton b)
        {
            mapeditor.CurrentTool = MapEditorPage.eTool.UnitTool;
            mapeditor.CurrentUnitType = ut;
            mapeditor.CurrentTeam = t;
            // Both carried slots are reset to UnitType.NumTypes first, so a passenger chosen with
            // an earlier button never carries over; Nothing leaves both at that value.
            mapeditor.CarriedUnitType = UnitType.NumTypes;
            mapeditor.CarriedUnitType2 = UnitType.NumTypes;
            if (tt == eTransportedType.Soldier)
                mapeditor.CarriedUnitType = UnitType.Soldier;
            if (tt == eTransportedType.HeavySoldier)
                mapeditor.CarriedUnitType = UnitType.HeavySoldier;
            // SoldierAndTank is the only case that fills the second slot: Soldier goes in
            // CarriedUnitType and LightTank in CarriedUnitType2.
            if (tt == eTransportedType.SoldierAndTank)
            {
                mapeditor.CarriedUnitType = UnitType.Soldier;
                mapeditor.CarriedUnitType2 = UnitType.LightTank;
            }
            mapeditor.HideUnitSelect();
        };
        AddChild(button);

        // Badges are children of the button, so they move with it and are placed relative to its
        // bottom-left origin. Each is a neutral pastille at the button's origin with a half-scale
        // passenger sprite on top, whose name uses the button's team.
        if (tt != eTransportedType.Nothing)
        {
            FSprite pastille = SpriteManager.Instance.CreateSprite<FSprite>("pastille-neutral.png");
            button.AddChild(pastille);
            // Soldier and SoldierAndTank share this branch, so the combined load still shows the
            // soldier in the first badge.
            if (tt == eTransportedType.Soldier || tt == eTransportedType.SoldierAndTank)
            {
                string spritenamepass = "soldier-" + t.ToString().ToLower() + ".png";
                FSprite passenger = SpriteManager.Instance.CreateSprite<FSprite>(spritenamepass);
                passenger.scale = 0.5f;
                button.AddChild(passenger);

                ConsoleLog.Log(spritenamepass);
            }
            else if (tt == eTransportedType.HeavySoldier)
            {
                string spritenamepass = "heavysoldier-" + t.ToString().ToLower() + ".png";
                FSprite passenger = SpriteManager.Instance.CreateSprite<FSprite>(spritenamepass);
                passenger.scale = 0.5f;
                button.AddChild(passenger);

                ConsoleLog.Log(spritenamepass);
            }
            // The tank badge goes 32 scaled units right of the first, half a cell, and its
            // passenger copies that x so it sits on the second pastille.
            if (tt == eTransportedType.SoldierAndTank)
            {
                FSprite pastille2 = SpriteManager.Instance.CreateSprite<FSprite>("pastille-neutral.png");
                pastille2.x = 1 * 32 * Main.Instance.SpriteScale;
                button.AddChild(pastille2);
                string spritenamepass = "lighttank-" + t.ToString().ToLower() + ".png";
                FSprite passenger = SpriteManager.Instance.CreateSprite<FSprite>(spritenamepass);
                passenger.x = pastille2.x;
                passenger.scale = 0.5f;
                button.AddChild(passenger);
            }
        }
    }

    /// <summary>
    /// Unlike the other panels, this one claims every touch offered to it without checking the
    /// background bounds, so while on stage it takes all touches that reach it ahead of
    /// lower-priority targets.
    /// </summary>
    public bool HandleSingleTouchBegan(FTouch touch)
    {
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

    /// <summary>
    /// As in the other panels, priority is the depth of the parent container.
    /// </summary>
    public int touchPriority
    {
        get { return container.depth; }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        Futile.touchManager.AddSingleTouchTarget(this);
    }

    /// <summary>
    /// Unregistering on removal stops the catch-all HandleSingleTouchBegan from taking touches once
    /// the picker is off the stage.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        Futile.touchManager.RemoveSingleTouchTarget(this);
    }

    /// <summary>
    /// Selects the passenger load drawn on a unit button and copied into the editor's carried
    /// slots; NumTransportedType follows the four real values and so equals 4.
    /// </summary>
    public enum eTransportedType
    {
        Nothing,
        Soldier,
        HeavySoldier,
        SoldierAndTank,

        NumTransportedType,
    }

    private FSliceSprite background;
    private FSprite cursor;
    private MapEditorPage mapeditor;
}
