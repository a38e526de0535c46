/*
 * Builds a popup panel with a background, a close button, date and operation labels and two sets
 * of buttons: Easy, Normal and Hard for a new start, and Continue and Restart for a saved run.
 * StartMode and ContinueMode choose which set is visible and rebuild the inherited focus list to
 * match, with the first entry focused. While the panel is on stage it registers as a single-touch
 * target. A touch outside the background closes it, and any touch on it is claimed. Close plays a
 * click and detaches the panel, which also ends its touch registration.
 */
using System;
using System.Linq;
using UnityEngine;


public class ClassifiedFile : FocustListContainer, FSingleTouchableInterface, FCapturedTouchableInterface
{
    public FContainer labelscontainer = new FContainer();
    public FSprite background;
    public FButton btnclose;
    public FDFontLabel labeloperation;
    public FDFontLabel labeldate;
    public FPseudoHtmlText missiontext;
    public FToucheableLabel tobattle;

    public StdButton easybtn;
    public StdButton normalbtn;
    public StdButton hardbtn;
    public StdButton continuebtn;
    public StdButton restartbtn;

    public ClassifiedFile()
    {
        background = new FSprite("classifiedfile.png");
        AddChild(background);

        btnclose = new FButton("btnclose.png");
        // The background is centered on the origin, so half its size is its top-right corner; with
        // a 1,1 anchor the button's corner sits 10 scaled units inside it.
        btnclose.x = (background.GetWidth() / 2.0f) - 10.0f*Main.Instance.SpriteScale;
        btnclose.y = (background.GetHeight() / 2.0f) - 10.0f*Main.Instance.SpriteScale;
        btnclose.anchorX = 1.0f;
        btnclose.anchorY = 1.0f;
        btnclose.scale = 0.6f;
        btnclose.SignalRelease += Close;
        AddChild(btnclose);

        labeldate = new FDFontLabel(Main.Instance.MainFont, "DATE", 20.0f*Main.Instance.FontScale);
        labeldate.alignment = FLabelAlignment.Left;
        labeldate.color = Color.black;
        labeldate.x = 100*Main.Instance.SpriteScale;
        labeldate.y = 240*Main.Instance.SpriteScale;
        labelscontainer.AddChild(labeldate);

        labeloperation = new FDFontLabel(Main.Instance.MainFont, "OPERATION", 32.0f*Main.Instance.FontScale);
        labeloperation.alignment = FLabelAlignment.Center;
        labeloperation.color = Color.black;
        labeloperation.x = 0;
        labeloperation.y = 120*Main.Instance.SpriteScale;
        labelscontainer.AddChild(labeloperation);

        easybtn = new StdButton(Language.Get("Easy"));
        // The difficulty buttons stack downward at 0, -80 and -160 scaled units. Restart and
        // Continue reuse that space at 0 and -100, which works because only one set is visible at
        // a time.
        easybtn.SetPosition(0.0f, (0.0f * Main.Instance.SpriteScale));
        AddChild(easybtn);

        normalbtn = new StdButton(Language.Get("Normal"));
        normalbtn.SetPosition(0.0f, (-80.0f * Main.Instance.SpriteScale));
        AddChild(normalbtn);

        hardbtn = new StdButton(Language.Get("Hard"));
        hardbtn.SetPosition(0.0f, (-160.0f * Main.Instance.SpriteScale));
        AddChild(hardbtn);

        restartbtn = new StdButton(Language.Get("Restart"));
        restartbtn.SetPosition(0.0f, (0.0f * Main.Instance.SpriteScale));
        restartbtn.isVisible = false;
        AddChild(restartbtn);

        continuebtn = new StdButton(Language.Get("Continue"));
        continuebtn.SetPosition(0.0f, (-100.0f * Main.Instance.SpriteScale));
        continuebtn.isVisible = false;
        AddChild(continuebtn);

        // Added last so the labels draw above the background and buttons.
        AddChild(labelscontainer);
    }

    public void StartMode()
    {
        easybtn.isVisible = true;
        normalbtn.isVisible = true;
        hardbtn.isVisible = true;
        continuebtn.isVisible = false;
        restartbtn.isVisible = false;

        // Removes the highlight from the previously focused button before the list is replaced;
        // the count check avoids indexing an empty list on first use.
        if (focuslist.Count > 0) FocusOff(focuslist[focusindex]);
        focuslist.Clear();
        // List order sets the focus index, so index 0, which gets the initial focus, is Hard even
        // though it sits lowest on screen.
        focuslist.Add(hardbtn);
        focuslist.Add(normalbtn);
        focuslist.Add(easybtn);
        focusindex = 0;
        FocusOn(focuslist[focusindex]);
    }

    public void ContinueMode()
    {
        easybtn.isVisible = false;
        normalbtn.isVisible = false;
        hardbtn.isVisible = false;
        continuebtn.isVisible = true;
        restartbtn.isVisible = true;

        if (focuslist.Count > 0) FocusOff(focuslist[focusindex]);
        focuslist.Clear();
        // Continue is index 0 and gets the initial focus, with Restart second.
        focuslist.Add(continuebtn);
        focuslist.Add(restartbtn);
        focusindex = 0;
        FocusOn(focuslist[focusindex]);
    }

    /// <summary>
    /// The optional parameter lets this serve as the close button's SignalRelease handler and also
    /// be called directly, as HandleSingleTouchBegan does.
    /// </summary>
    public void Close(FButton button = null)
    {
        FSoundManager.PlaySound("Click");
        RemoveFromContainer();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // Registration is paired with the removal in HandleRemovedFromStage, so the panel takes
        // touches only while on stage.
        Futile.touchManager.AddSingleTouchTarget(this);
    }

    public override void HandleRemovedFromStage()
    {
        Futile.touchManager.RemoveSingleTouchTarget(this);
        base.HandleRemovedFromStage();
    }

    /// <summary>
    /// Returns false when the panel is hidden or its background is off stage, so other targets can
    /// take the touch. Otherwise it always claims the touch: inside the background nothing else
    /// happens, and outside it the panel closes.
    /// </summary>
    public bool HandleSingleTouchBegan(FTouch touch)
    {
        if (!this.isVisible || background.stage == null)
            return false;

        Vector2 localPosition = background.StageToLocal(touch.position);
        if (background.textureRect.Contains(localPosition))
            return true;

        Close();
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
    /// Uses the node's depth, so a panel drawn above other content ranks higher for touches.
    /// </summary>
    public override int touchPriority
    {
        get
        {
            return this._depth;
        }
    }
}
