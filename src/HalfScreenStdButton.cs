/*
 * Passes each single-touch event to StdButton with its x shifted right by a quarter of the screen
 * width, half of halfWidth. The base button's hit testing and state handling then see that shifted
 * position. Each handler builds a new FTouch and copies only the position into it, so the caller's
 * touch stays unchanged and no other touch data is passed on.
 */
using UnityEngine;

public class HalfScreenStdButton : StdButton
{
    public HalfScreenStdButton(string txt) : base(txt) 
    { }

    public override bool HandleSingleTouchBegan(FTouch touch)
    {
        FTouch shiftedtouch = new FTouch();
        shiftedtouch.position = new Vector2(touch.position.x, touch.position.y);
        // Example: on a 1024-wide screen halfWidth is 512, so x grows by 256 before the base
        // handler sees it.
        shiftedtouch.position.x += Futile.screen.halfWidth / 2;
        return base.HandleSingleTouchBegan(shiftedtouch);
    }

    public override void HandleSingleTouchMoved(FTouch touch)
    {
        FTouch shiftedtouch = new FTouch();
        shiftedtouch.position = new Vector2(touch.position.x, touch.position.y);
        shiftedtouch.position.x += Futile.screen.halfWidth / 2;
        base.HandleSingleTouchMoved(shiftedtouch);
    }

    public override void HandleSingleTouchEnded(FTouch touch)
    {
        FTouch shiftedtouch = new FTouch();
        shiftedtouch.position = new Vector2(touch.position.x, touch.position.y);
        shiftedtouch.position.x += Futile.screen.halfWidth / 2;
        base.HandleSingleTouchEnded(shiftedtouch);
    }

    public override void HandleSingleTouchCanceled(FTouch touch)
    {
        FTouch shiftedtouch = new FTouch();
        shiftedtouch.position = new Vector2(touch.position.x, touch.position.y);
        shiftedtouch.position.x += Futile.screen.halfWidth / 2;
        base.HandleSingleTouchCanceled(shiftedtouch);
    }
}
