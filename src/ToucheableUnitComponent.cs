/*
 * Makes a unit tappable in the same way as ToucheableComponent and adds drag-to-target. While the
 * current, local player drags across the map with this unit selected, each new sector under the
 * finger becomes the unit's move target. Registration with Futile's touch manager lasts from Start
 * to OnDisable.
 */
using UnityEngine;

public class ToucheableUnitComponent : MonoBehaviorWithUnitData, FSingleTouchableInterface, FCapturedTouchableInterface  {

	public event SimpleDelegate OnTouch;

    protected bool targetsectorchanged;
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
        var sprite_container = gameObject.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;
        var sprite = sprite_container.Sprite;

        if (!sprite_container.Container.isVisible || sprite.stage == null) {
            return false;
        }

        // needs to be recalculated every step
        Vector2 pointResult = sprite.StageToLocal(touch.position);

        if (sprite.textureRect.CloneWithExpansion(expansionAmount).Contains(pointResult)) {
            // A new tap clears the flag that records whether dragging changed the move target.
            targetsectorchanged = false;
            if (OnTouch != null) {
                OnTouch();
            }
            return true;
        }

        return false;
	}
	
	public void HandleSingleTouchMoved(FTouch touch)
    {
                // The sector can be null; it is checked below together with the unit's state.
                var sector = Main.Instance.Gamepage.GetMapSectorFromTouch(touch);

        // Only the selected unit of the current player, and only when that team is local, reacts
        // to dragging.
        if (Game.Instance.GetCurrentPlayer().team == UnitData.Team && Game.Instance.IsLocalPlayer(UnitData.Team) && EventManager.Instance.SelectedObject == gameObject) {

            var move = GameObjectExtensions.GetUnitMove(gameObject);
            // A unit that is moving, or has already moved or attacked this turn, keeps its target.
            if (move.IsMoving || UnitData.HasMoved || UnitData.HasAttacked ||  sector == null) {
                return;
            }

            // Only a different sector is passed to SetTargetSector, so repeated move events over
            // one sector do nothing.
            if (move.TargetSector == null || move.TargetSector != sector) {
                move.SetTargetSector(sector);
                targetsectorchanged = true;
            }
       }
	}
	
	public void HandleSingleTouchEnded(FTouch touch) {
    }

	public void HandleSingleTouchCanceled(FTouch touch) {}
    public int touchPriority 
    {
        get {return touchpriority;}
    }
	#endregion

}
