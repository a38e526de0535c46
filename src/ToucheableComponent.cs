/*
 * Makes a GameObject tappable through Futile's single-touch manager. Start registers it and
 * OnDisable unregisters it. A touch inside the sprite of the GameObject's ISpriteContainer, with a
 * margin, fires OnTouch and claims the touch. TriggerTouch fires the same event from code.
 */
using UnityEngine;

public class ToucheableComponent : MonoBehaviour, FSingleTouchableInterface, FCapturedTouchableInterface  {

	public event SimpleDelegate OnTouch;

	public int touchpriority = 1;
	public float expansionAmount = 10f;

	public void Start() {
		Futile.touchManager.AddSingleTouchTarget(this);
	}
	
	public void OnDisable() {
		Futile.touchManager.RemoveSingleTouchTarget(this);
	}
	
	public void TriggerTouch() {
		if (OnTouch != null) {
			OnTouch();
		}
	}

	#region FSingleTouchableInterface implementation 
	public bool HandleSingleTouchBegan(FTouch touch)
	{
        // The GameObject must carry an ISpriteContainer with a non-null Sprite, or this handler
        // throws.
        var sprite_container = gameObject.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;
        var sprite = sprite_container.Sprite;

        // Hidden containers and sprites that are not on a stage never claim a touch, so it passes
        // on to other targets.
        if (!sprite_container.Container.isVisible || sprite.stage == null) {
            return false;
        }
    
        // needs to be recalculated every step
        Vector2 pointResult = sprite.StageToLocal(touch.position);
    
        // The hit area is the texture rect enlarged by expansionAmount, tested in the sprite's
        // local space.
        if (sprite.textureRect.CloneWithExpansion(expansionAmount).Contains(pointResult)) {
            if (OnTouch != null) {
                OnTouch();
            }
            
            return true;
        }
        return false;
        
	}
	
	public void HandleSingleTouchMoved(FTouch touch) {}
	
	public void HandleSingleTouchEnded(FTouch touch) {}
	
	public void HandleSingleTouchCanceled(FTouch touch) {}

    public int touchPriority 
    {
        get {return touchpriority;}
        set  {touchpriority = value;}
    }
	#endregion

}
