/*
 * Builds the map editor's vertical tool palette: a column of terrain tiles and icon buttons, each
 * of which sets MapEditorPage.CurrentTool or opens the editor's menu or unit picker when released.
 * Each release also moves a shared cursor sprite to that button's y so the active choice is
 * marked. The buttons capture the MapEditorPage and the cursor in closures, and no other state
 * links them. Touches that start inside the background are claimed, and registration with Futile's
 * touch manager follows the panel on and off the stage.
 */
using System;
using System.Linq;
using UnityEngine;

public class ToolSelector : FContainer, FSingleTouchableInterface, FCapturedTouchableInterface
{
    /// <summary>
    /// Buttons sit at x = -64*SpriteScale on a 64-unit grid running from y 192 (move) down to -320
    /// (menu). The 138 by 800 background, centred by default, spans roughly ±400 scaled units
    /// vertically, so the whole column lies within it.
    /// </summary>
    public ToolSelector(MapEditorPage mapeditor)
        : base()
    {
        background = new FSliceSprite("slice1.png", 138*Main.Instance.SpriteScale, 800*Main.Instance.SpriteScale,
            50 * Main.Instance.SpriteScale, 50 * Main.Instance.SpriteScale, 50 * Main.Instance.SpriteScale, 50 * Main.Instance.SpriteScale);
        AddChild(background);

        // The cursor starts at y 192, the same row as the move button, and uses a bottom-left
        // anchor like the FButtons, so assigning a button's y lines the two up.
        FSprite cursor = new FSprite("cursor/loop_0001");
        cursor.anchorX = 0;
        cursor.anchorY = 0;
        cursor.x = -64*Main.Instance.SpriteScale;
        cursor.y = 192 * Main.Instance.SpriteScale;

        ToucheableTile buttontoolplain = new ToucheableTile("tileset64.png", (int)(64 * Main.Instance.SpriteScale), 0);
        buttontoolplain.x = -64 * Main.Instance.SpriteScale;
        buttontoolplain.y = 128 * Main.Instance.SpriteScale;
        buttontoolplain.SignalRelease += () => { mapeditor.CurrentTool = MapEditorPage.eTool.PlainTool; cursor.y = buttontoolplain.y; };
        AddChild(buttontoolplain);

        ToucheableTile buttontoolsea = new ToucheableTile("tileset64.png", (int)(64 * Main.Instance.SpriteScale), 16);
        buttontoolsea.x = -64 * Main.Instance.SpriteScale;
        buttontoolsea.y = 64 * Main.Instance.SpriteScale;
        buttontoolsea.SignalRelease += () => { mapeditor.CurrentTool = MapEditorPage.eTool.SeaTool; cursor.y = buttontoolsea.y; };
        AddChild(buttontoolsea);

        ToucheableTile buttontoolforest = new ToucheableTile("tileset64.png", (int)(64 * Main.Instance.SpriteScale), 9);
        buttontoolforest.x = -64 * Main.Instance.SpriteScale;
        buttontoolforest.y = 0;
        buttontoolforest.SignalRelease += () => { mapeditor.CurrentTool = MapEditorPage.eTool.ForestTool; cursor.y = buttontoolforest.y; };
        AddChild(buttontoolforest);

        ToucheableTile buttontoolmtain = new ToucheableTile("tileset64.png", (int)(64 * Main.Instance.SpriteScale), 6);
        buttontoolmtain.x = -64 * Main.Instance.SpriteScale;
        buttontoolmtain.y = -64 * Main.Instance.SpriteScale;
        buttontoolmtain.SignalRelease += () => { mapeditor.CurrentTool = MapEditorPage.eTool.MountainTool; cursor.y = buttontoolmtain.y; };
        AddChild(buttontoolmtain);

        ToucheableTile buttontoolroad = new ToucheableTile("tileset64.png", (int)(64 * Main.Instance.SpriteScale), 5);
        buttontoolroad.x = -64 * Main.Instance.SpriteScale;
        buttontoolroad.y = -128 * Main.Instance.SpriteScale;
        buttontoolroad.SignalRelease += () => { mapeditor.CurrentTool = MapEditorPage.eTool.RoadTool; cursor.y = buttontoolroad.y; };
        AddChild(buttontoolroad);

        FButton buttonunitsallied = new FButton("lighttank-allied.png", "lighttank-allied.png", "Click");
        buttonunitsallied.anchorX = 0;
        buttonunitsallied.anchorY = 0;
        buttonunitsallied.x = -64 * Main.Instance.SpriteScale;
        buttonunitsallied.y = -192 * Main.Instance.SpriteScale;
        buttonunitsallied.SignalRelease += delegate(FButton b)
        {
            mapeditor.CurrentTool = MapEditorPage.eTool.RoadTool; cursor.y = buttonunitsallied.y;
            mapeditor.ShowUnitSelect();
        };
        AddChild(buttonunitsallied);

        StdButton buttonmenu = new StdButton(
            string.Empty, "homeicon.png", "homeicon.png",
            Main.Instance.MainFont, Color.white, 32);
        buttonmenu.anchorX = 0;
        buttonmenu.anchorY = 0;
        buttonmenu.x = -64 * Main.Instance.SpriteScale;
        buttonmenu.y = -320 * Main.Instance.SpriteScale;

        buttonmenu.SignalRelease += delegate(FButton b)
        {
            cursor.y = buttonmenu.y; 
            mapeditor.Menu.Show();
        };
        AddChild(buttonmenu);

        // The AI button uses an invisible background image with a left-aligned text label and sits
        // 32 scaled units further right than the other buttons, on row -256.
        StdButton buttonai = new StdButton(
            "AI", "pastille-invisible.png", "pastille-invisible.png",
            Main.Instance.MainFont, Color.white, 32);
        buttonai.anchorX = 0;
        buttonai.anchorY = 0;
        buttonai.x = -32 * Main.Instance.SpriteScale;
        buttonai.y = -256 * Main.Instance.SpriteScale;
        buttonai.label.alignment = FLabelAlignment.Left;

        buttonai.SignalRelease += delegate(FButton b)
        {
            cursor.y = buttonai.y;
            mapeditor.CurrentTool = MapEditorPage.eTool.AITool;
        };
        AddChild(buttonai);

        StdButton buttonmove = new StdButton(
            string.Empty, "moveicon.png", "moveicon.png",
            Main.Instance.MainFont, Color.white, 32);
        buttonmove.anchorX = 0;
        buttonmove.anchorY = 0;
        buttonmove.x = -64 * Main.Instance.SpriteScale;
        buttonmove.y = 192 * Main.Instance.SpriteScale;

        buttonmove.SignalRelease += delegate(FButton b)
        {
            mapeditor.CurrentTool = MapEditorPage.eTool.MoveTool;
            cursor.y = buttonmove.y;
        };
        AddChild(buttonmove);


        // The cursor is added last so it is drawn above every button it marks.
        AddChild(cursor);
    }

    /// <summary>
    /// Returning true claims the touch for this panel, which Futile's touch manager uses to stop
    /// offering it to other single-touch targets; a touch outside the background's texture
    /// rectangle returns false and passes on.
    /// </summary>
    public bool HandleSingleTouchBegan(FTouch touch)
    {
        if (background.textureRect.Contains(background.GetLocalTouchPosition(touch)))
            return true;
        return false;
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
    /// Priority comes from the depth of the container holding the panel, not the panel's own depth.
    /// </summary>
    public int touchPriority
    {
        get { return container.depth; }
    }

    /// <summary>
    /// Registering here and unregistering in HandleRemovedFromStage ties touch capture to
    /// visibility, so a removed palette no longer blocks touches.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        Futile.touchManager.AddSingleTouchTarget(this);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        Futile.touchManager.RemoveSingleTouchTarget(this);
    }

    private FSliceSprite background;
    private FSprite cursor;
}
