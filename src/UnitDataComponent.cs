/*
 * Holds a unit's identity, team, type, ranges and turn flags, and derives unit categories from its
 * UnitType. Its sprite helpers work through the GameObject's ISpriteContainer, and the show, hide
 * and transparency helpers first move the container to the transform's x and to y plus z.
 * SetUnactive greys the sprite and ends the move outside replays. Start hides transported units
 * and enemy submarines.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitDataComponent : MonoBehaviour {

	// Unique unit index (in case of replay)
	public int unitID;

	public Team Team;

	public UnitType UnitType;
    public UnitMoveClass MoveClass;
    public AIUnitBehavior Behavior;

    
	// Movement capacity
	public int MoveRange = 1;

	// Ranged min / max
	public int AttackRangeMin = 1;
	/// <summary>
	/// Attacks are allowed only at distances from AttackRangeMin to AttackRangeMax, and the attack
	/// search goes no further out than AttackRangeMax.
	/// </summary>
	public int AttackRangeMax = 1;
    /// <summary>
    /// Backing field of HasMoved; both read and write the same flag.
    /// </summary>
    public bool hasmoved;
	public bool HasAttacked;

	// transport slots
	public bool IsTransported;
	public int TransportCapacity;
	/// <summary>
	/// GameObjects of the units on board; CheckForAttacks reads their HasMoved, and DropUnit
	/// unloads index 0 first.
	/// </summary>
	public List<GameObject> CarriedUnits = new List<GameObject>();

    public bool HasMoved {
        get {return hasmoved;}
        set {hasmoved = value;}
    }

    public bool IsTransporter {
        get {return UnitType == UnitType.TransportShip || UnitType == UnitType.TransportAircraft || UnitType == UnitType.APC;}
    }

    public bool IsInfantry {
        get {return UnitType == UnitType.Soldier || UnitType == UnitType.HeavySoldier;}
    }

    /// <summary>
    /// True for every type other than the planes and boats listed.
    /// </summary>
    public bool IsGroundUnit {
        get {return !(UnitType == UnitType.Bomber || UnitType == UnitType.TransportAircraft || UnitType == UnitType.FighterAircraft
        || UnitType == UnitType.TransportShip || UnitType == UnitType.Cruiser || UnitType == UnitType.BattleShip || UnitType == UnitType.Submarine);}
    }

    public bool IsRangedUnit {
        get {return UnitType == UnitType.Artillery || UnitType == UnitType.RocketLauncher || UnitType == UnitType.BattleShip;}
    }

    /// <summary>
    /// A plane defender gets no terrain defense when damage is computed.
    /// </summary>
    public bool IsPlane {
        get {return UnitType == UnitType.Bomber || UnitType == UnitType.TransportAircraft || UnitType == UnitType.FighterAircraft;}

    }

    public bool IsBoat {
        get {return UnitType == UnitType.BattleShip || UnitType == UnitType.TransportShip || UnitType == UnitType.Cruiser || UnitType == UnitType.Submarine;}

    }

    public bool CarryOnlyInfantry {
        get {return UnitType == UnitType.TransportAircraft || UnitType == UnitType.APC;}
    }

    /// <summary>
    /// Both visibility checks require an ISpriteContainer on the GameObject.
    /// </summary>
    public bool IsVisible {
        get {
            var sprite_container = gameObject.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;
            return sprite_container.Container.isVisible;
        }
    }

    public bool IsTransparent {
        get {
            var sprite_container = gameObject.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;
            // Compares alpha exactly with 0.5, the value that TransparentSprite sets.
            return sprite_container.Container.alpha == 0.5f;
        }
    }

    public void ShowSprite() {
        var sprite_container = gameObject.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;
        // The position is synced before the change, folding z into screen y as the other sprite
        // helpers do.
        sprite_container.Container.SetPosition(gameObject.transform.position.x, gameObject.transform.position.y + gameObject.transform.position.z);
        sprite_container.Container.isVisible = true;
        sprite_container.Container.alpha = 1f;
    }

    public void HideSprite() {
        var sprite_container = gameObject.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;
        sprite_container.Container.SetPosition(gameObject.transform.position.x, gameObject.transform.position.y + gameObject.transform.position.z);
        // Alpha is left unchanged; ShowSprite later sets it back to 1.
        sprite_container.Container.isVisible = false;
    }

    public void TransparentSprite() {
        var sprite_container = gameObject.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;
        sprite_container.Container.SetPosition(gameObject.transform.position.x, gameObject.transform.position.y + gameObject.transform.position.z);
        sprite_container.Container.alpha = 0.5f;
    }

    public void UnTransparentSprite() {
        var sprite_container = gameObject.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;
        sprite_container.Container.SetPosition(gameObject.transform.position.x, gameObject.transform.position.y + gameObject.transform.position.z);
        sprite_container.Container.alpha = 1f;
    }

    public FSprite GetSprite() {
        var sprite_container = gameObject.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;
        return sprite_container.Sprite;
    }

    public void SetActive() {
        GetSprite().color = new Color(1f, 1f, 1f);
    }

    /// <summary>
    /// Greys the sprite; outside replays it also tells EventManager that the move is finished.
    /// </summary>
    public void SetUnactive() {
        GetSprite().color = new Color(0.5f, 0.5f, 0.5f);

        if (!Game.Instance.IsReplay) {
            EventManager.Instance.FinishMove();
        }
    }

    /// <summary>
    /// Transported units start hidden. Outside the map editor, a submarine is hidden from teams
    /// that are not local and drawn half transparent for its local owner.
    /// </summary>
    private void Start() {
        if (IsTransported) {
            HideSprite();
        }

        if (UnitType == UnitType.Submarine && !Game.Instance.MapEditor) {
            if (!Game.Instance.IsLocalPlayer(Team)) {
                HideSprite();
            } else {
                TransparentSprite();
            }
        }
    }
}
