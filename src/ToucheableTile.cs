using System;
using UnityEngine;

/// <summary>
/// A tile which responds to touch events
/// </summary>
public class ToucheableTile : Tile, FSingleTouchableInterface, FCapturedTouchableInterface
{                               
    //fires every time the button is released
	public event SimpleDelegate SignalRelease;

    /// <summary>
    /// The release area is larger than the bounds by this many local units on each side, so a
    /// finger that drifts slightly still counts.
    /// </summary>
    public float expansionAmount = 10.0f;

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="atlasElementName">the atlas name of the sprite to display</param>
    public ToucheableTile(string atlasElementName, int tileSize, int tileIndex) : base(atlasElementName, tileSize, tileIndex) {
		EnableSingleTouch();
	}

    /// <summary>
    /// called when a single is touch began, return true if the touche belongs to your touch listener , this is a default implementation that detects if the touch is contained inside the rectangle
    /// </summary>
    /// <param name="touch">The touch input that received</param>
    /// <returns>Return true to recieve further input state of the given touch, otherwise return false</returns>
    public virtual bool HandleSingleTouchBegan(FTouch touch)
    {
        // Touches on hidden tiles are refused, so they do not capture input.
        if(!IsAncestryVisible()) return false;
		
		Vector2 localPos = GetLocalTouchPosition(touch);
		
        // The touch is claimed only if it starts inside the exact bounds. The larger expanded area
        // applies only when the touch is released.
        if(_boundsRect.Contains(localPos))
        {                  
			return true;
		}
        
        return false;
    }

    /// <summary>
    /// called when a single is touch moved, this is a default impelmentation
    /// </summary>
    /// <param name="touch">The touch input that received</param>
    public virtual void HandleSingleTouchMoved(FTouch touch)
    {
    }

    /// <summary>
    /// called when a single is touch ended, checks if the touch is the same as the touch begin,this is a default impelmentation
    /// </summary>
    /// <param name="touch">The touch input that received</param>
    public virtual void HandleSingleTouchEnded(FTouch touch)
    {
        Vector2 localPos = GetLocalTouchPosition(touch); 

        // The click sound and SignalRelease fire only if the touch ends inside the expanded
        // bounds. A drag that ends outside them does nothing.
        Rect touchRect = _boundsRect.CloneWithExpansion(expansionAmount);

        if(touchRect.Contains(localPos))
        {           
            FSoundManager.PlaySound("Click");
			if(SignalRelease != null) SignalRelease();
		}   
    }

    /// <summary>
    /// called when a single is touch is canceled by the device this is a default impelmentation
    /// </summary>
    /// <param name="touch">The touch input that received</param>
    public virtual void HandleSingleTouchCanceled(FTouch touch)
    {
    }
}
