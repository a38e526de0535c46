/*
 * A small pop-up panel that lets the player switch one unit's AI behavior between three options.
 * Releasing any of its three labels writes the matching AIUnitBehavior into the UnitDataComponent
 * passed to the constructor and then removes the panel from its parent. While the panel is on the
 * stage it is registered with Futile's touch manager, and it claims touches that begin inside its
 * background so they are not handled elsewhere.
 */
using System;
using System.Linq;
using UnityEngine;

public class AIContextMenu : FContainer, FSingleTouchableInterface, FCapturedTouchableInterface
{
    /// <summary>
    /// The labels are stacked vertically around the panel centre at +50, 0 and -50 times
    /// SpriteScale, so with SpriteScale 0.5 they sit at y 25, 0 and -25.
    /// </summary>
    public AIContextMenu(UnitDataComponent unitdata)
        : base()
    {
        background = new FSliceSprite("slice1.png", 150 * Main.Instance.SpriteScale, 150 * Main.Instance.SpriteScale,
            50 * Main.Instance.SpriteScale, 50 * Main.Instance.SpriteScale, 50 * Main.Instance.SpriteScale, 50 * Main.Instance.SpriteScale);
        AddChild(background);

        FToucheableLabel label_stay = new FToucheableLabel(Main.Instance.MainFont, "Stay", (int)(32*Main.Instance.FontScale), "Click");
        label_stay.y = 50 * Main.Instance.SpriteScale;
        AddChild(label_stay);
        label_stay.SignalRelease += delegate(FToucheableLabel b)
        {
            unitdata.Behavior = AIUnitBehavior.BehaviorStay;
            // Removing the panel fires HandleRemovedFromStage, which unregisters it from the touch
            // manager, so the menu stops capturing touches once a choice is made.
            RemoveFromContainer();
        };
        AddChild(label_stay);

        FToucheableLabel label_normal = new FToucheableLabel(Main.Instance.MainFont, "Normal", (int)(32 * Main.Instance.FontScale), "Click");
        AddChild(label_normal);
        label_normal.SignalRelease += delegate(FToucheableLabel b)
        {
            unitdata.Behavior = AIUnitBehavior.BehaviorActive;
            RemoveFromContainer();
        };
        AddChild(label_normal);


        FToucheableLabel label_aggressive = new FToucheableLabel(Main.Instance.MainFont, "Aggressiv", (int)(32 * Main.Instance.FontScale), "Click");
        label_aggressive.y = -50 * Main.Instance.SpriteScale;
        AddChild(label_aggressive);
        label_aggressive.SignalRelease += delegate(FToucheableLabel b)
        {
            unitdata.Behavior = AIUnitBehavior.BehaviorAggressive;
            RemoveFromContainer();
        };
        AddChild(label_aggressive);
    }

    public bool HandleSingleTouchBegan(FTouch touch)
    {
        if(background.textureRect.Contains(background.GetLocalTouchPosition(touch)))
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

    public int touchPriority
    {
        get { return container.depth; }
    }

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
}
