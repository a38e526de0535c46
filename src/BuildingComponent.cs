/*
 * Tracks capture points for a map building and shows them as a team-colored badge with a number
 * while the building is below full strength. Start builds the badge inside the object's sprite
 * container, puts the number label on the map's UI layer and subscribes to selection events.
 * OnDisable removes the badge and label and unsubscribes. ExecuteAction takes an action
 * dictionary, looks up the attacking unit by id and passes its damage to Capture. Capture lowers
 * the points and raises OnDamage. When the points reach zero it raises OnCapture, resets the
 * points, hands the building to the attacker's team and swaps its sprites.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class BuildingComponent : MonoBehaviour
{
    /// <summary>
    /// Added to the object's x and y to place the floating damage text that Capture creates.
    /// </summary>
    protected const float size = 16;
    /// <summary>
    /// Supplies the map coordinates used for scrolling and cursor moves, so it must be set before
    /// ExecuteAction is called with scroll or before the building is selected.
    /// </summary>
    protected TileSector sector;

    /// <summary>
    /// OnSelectObject returns early while this is true, and OnUnSelect resets it.
    /// </summary>
    protected bool selected = false;

    protected FSprite pastille;
    protected FDFontLabel healthlabel;
    protected FContainer healthindic = new FContainer();

    /// <summary>
    /// Capture points: 20 is full strength, which Capture restores after a capture and Repair never
    /// exceeds, and the badge is hidden whenever this is at least 20.
    /// </summary>
    public int health = 20;
    public Team Team = Team.Neutral;

    /// <summary>
    /// Raised by Capture after a hit that leaves the building standing, with this GameObject as the
    /// argument.
    /// </summary>
    public event ObjectDelegate OnDamage;
    /// <summary>
    /// Raised by Capture before the team changes, so handlers still see the previous owner in Team.
    /// </summary>
    public event ObjectDelegate OnCapture;

    public int bID;
    /// <summary>
    /// Its lowercase name plus "-" and the lowercase team name forms the animated sprite element
    /// chosen on capture, in the form "&lt;type&gt;-&lt;team&gt;".
    /// </summary>
    public BuildingType Type;

    public TileSector Sector
    {
        get { return sector; }
        set { sector = value; }
    }

    void Start()
    {
        ISpriteContainer spritecontainer = gameObject.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;
        // Only Team.Allied gets the blue badge; every other team, Neutral included, gets the red
        // one.
        string pastillename = "pastille-" + (this.Team == Team.Allied ? "blue" : "red") + ".png";
        this.pastille = SpriteManager.Instance.CreateSprite<FSprite>(pastillename);
        this.pastille.anchorX = 0;
        this.pastille.anchorY = 0;
        // The label shows the raw point value, so it reads "20" at full strength.
        this.healthlabel = new FDFontLabel(Main.Instance.AlternateFont, health.ToString(), 15.0f*Main.Instance.FontScale);
        this.healthlabel.anchorX = 0.5f;
        this.healthlabel.anchorY = 0.5f;

        healthindic.AddChild(pastille);
        healthindic.isVisible = false;

        healthindic.x = 0;
        // With bottom-left anchoring this puts the badge's top edge at tile height above the
        // container origin.
        healthindic.y = TileMap.Instance.TileSize - this.pastille.height;
        spritecontainer.Container.AddChild(healthindic);

        // The label lives on the UI layer, not in the sprite container, so its absolute position
        // is computed once here from the object's position plus the badge center, and it does not
        // follow later moves.
        healthlabel.x = healthindic.x + gameObject.transform.position.x + pastille.width / 2;
        healthlabel.y = healthindic.y + gameObject.transform.position.y + pastille.height / 2;
        healthlabel.isVisible = false;
        TileMap.Instance.UIlayer.AddChild(healthlabel);

        // Undone in OnDisable; without that the event would keep a reference to this component.
        EventManager.Instance.OnSelectObject += OnSelectObject;
    }

    public void OnDisable()
    {
        ((FNode)pastille).RemoveFromContainer();
        ((FNode)healthlabel).RemoveFromContainer();
        ((FNode)healthindic).RemoveFromContainer();
        // After these are nulled, Capture, Repair and RefreshHealth would fail on null fields, so
        // they must not run once the component is disabled.
        healthindic = null;
        pastille = null;
        healthlabel = null;
        EventManager.Instance.OnSelectObject -= OnSelectObject;
    }

    public void ClearDamageEvent()
    {
        // Removes each subscriber in the invocation list, which leaves the event empty; the null
        // check skips the loop when nothing is subscribed.
        if (OnDamage != null)
            foreach (ObjectDelegate d in OnDamage.GetInvocationList())
                OnDamage -= d;
    }

    public void ClearCaptureEvent()
    {
        if (OnCapture != null)
            foreach (ObjectDelegate d in OnCapture.GetInvocationList())
                OnCapture -= d;
    }

    protected void RefreshHealth()
    {
        healthlabel.text = health.ToString();
    }

    /// <summary>
    /// Only acts while health is above zero. With immediate true it skips the floating text and
    /// sounds but still changes state. Example: at 20, damage 12 leaves 8, OnDamage fires and the
    /// badge shows "8". A second hit of 12 clamps to 0, OnCapture fires, health returns to 20, the
    /// attacker's team takes over and the badge hides.
    /// </summary>
    protected void Capture(int damage, GameObject attacker, bool immediate = false)
    {
        if (health <= 0)
            return;

        // The attacker must carry a UnitDataComponent, because its Team becomes the new owner on
        // capture and decides which sound plays.
        UnitDataComponent unitdata = attacker.GetComponent<UnitDataComponent>();
        if (!immediate)
        {
            EntityFactory.CreateScoreText(gameObject.transform.position.x + size, gameObject.transform.position.y + size, damage.ToString());
        }
        health = Mathf.Max(0, health - damage);
        RefreshHealth();
        ConsoleLog.Log(this.GetType().ToString() + damage.ToString(" Received {0} Damages"));
        if (health <= 0)
        {
            if (OnCapture != null)
                OnCapture(gameObject);
            // Reset before the visuals update, so the RefreshHealth below shows "20" and the check
            // at the end hides the badge.
            this.health = 20;

            this.Team = unitdata.Team;
            string name = this.Type.ToString().ToLower() + "-" + this.Team.ToString().ToLower();

            FAnimatedSpriteComponent anim = gameObject.GetComponent<FAnimatedSpriteComponent>();
            FAnimatedSpriteInstance animatedsprite = anim.Sprite as FAnimatedSpriteInstance;
            animatedsprite.ChangeElement(name);
            string pastillename = "pastille-" + (this.Team == Team.Allied ? "blue" : "red") + ".png";
            // HandleElementChanged must follow the element swap so the sprite picks up the new
            // element.
            this.pastille.element = Futile.atlasManager.GetElementWithName(pastillename);
            this.pastille.HandleElementChanged();
            RefreshHealth();
            // The cheer plays only when the new owner is a local player and is also the current
            // player.
            if (!immediate &&
                Game.Instance.IsLocalPlayer(this.Team) &&
                Game.Instance.GetCurrentPlayer().team == this.Team)
            {
                FSoundManager.PlaySound("crowd_oneshot_cheer_rnd_01");
            }
        }
        else
        {
            // The capture sound follows the attacker rather than the owner: it plays only when the
            // attacking team is local and currently playing.
            if (!immediate &&
                Game.Instance.IsLocalPlayer(unitdata.Team) &&
                Game.Instance.GetCurrentPlayer().team == unitdata.Team)
            {
                FSoundManager.PlaySound("Capture");
            }
            if (OnDamage != null)
                OnDamage(gameObject);
        }

        // Shown only while below full strength, so both a capture, which resets to 20, and a
        // partial hit update the badge here.
        if (health >= 20)
        {
            healthindic.isVisible = false;
            healthlabel.isVisible = false;
        }
        else
        {
            healthlabel.isVisible = true;
            healthindic.isVisible = true;
        }
    }

    /// <summary>
    /// Repair does nothing at full health. The sum is capped at 20.
    /// </summary>
    public void Repair(int repair)
    {
        if (health >= 20)
            return;
        // Example: at 15, repair 10 gives 25, clamped to 20, which hides the badge; a negative
        // amount can lower health but never below 0.
        health = Mathf.Clamp(health + repair, 0, 20);
        RefreshHealth();
        ConsoleLog.Log(this.GetType().ToString() + health.ToString(" Repairing to {0}"));

        if (health >= 20)
        {
            healthindic.isVisible = false;
            healthlabel.isVisible = false;
        }
        else
        {
            healthlabel.isVisible = true;
            healthindic.isVisible = true;
        }
    }

    /// <summary>
    /// The action carries the damage under "d" and the attacker's unit id under "uid", each read
    /// with a fallback of 0. The unit must resolve to an existing GameObject, because Capture and
    /// the DidCapture call both use it.
    /// </summary>
    public void ExecuteAction(Dictionary<string, object> action, bool scroll = false, bool immediate = false)
    {
        if (scroll)
            Main.Instance.Gamepage.ScrollTo(Sector.MapX, Sector.MapY, false);

        int damage = action.GetFieldValue("d", 0);
        int uid = action.GetFieldValue("uid", 0);

        GameObject attacker = Game.Instance.GetUnitById(uid);
        Capture(damage, attacker, immediate);

        // Runs after Capture, so the attacker's move component is told only once the building's
        // state and owner have been updated.
        UnitMoveComponent moveComponent = attacker.GetComponent<UnitMoveComponent>();
        moveComponent.DidCapture();
    }

    /// <summary>
    /// Reacts only when the selected object is this building. It moves the map cursor, listens for
    /// the matching unselect, and opens the buy menu only when the building belongs to the current
    /// player and that player is local.
    /// </summary>
    public void OnSelectObject(object o)
    {
        if (o != (object)gameObject || selected)
            return;

        TileMap.Instance.MoveCursor(sector.MapX, sector.MapY);
        EventManager.Instance.OnUnSelectObject += OnUnSelect;

        FWPlayer player = Game.Instance.GetCurrentPlayer();
        if (this.Team == player.team && player.IsLocalPlayer)
            Main.Instance.Gamepage.ShowBuyMenu(this.Sector, this.Type);
    }
    public void OnUnSelect()
    {
        // Unsubscribes itself, so each selection registers exactly one unselect handler.
        EventManager.Instance.OnUnSelectObject -= OnUnSelect;
        selected = false;
    }
}
