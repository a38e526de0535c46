/*
 * Keeps a unit's health from 0 to 100 and shows it as a number from 0 to 10 on a team-colored
 * badge. Transport units also get a badge with the count of carried units. The labels live on the
 * map's UI layer and Update moves them to follow the unit's sprite container each frame. Damage
 * lowers health. At zero it raises OnDie, stops the unit's movement, plays an explosion unless
 * immediate is set, and destroys the GameObject half a second later. Repair records a heal action
 * with Game and applies it through ExecuteAction, which replayed actions also call.
 */
using UnityEngine;
using System.Collections.Generic;

public class HealthComponent : MonoBehaviorWithUnitData
{
    protected const float size = 16;
    protected FSprite pastille;
    protected FDFontLabel healthlabel;
    protected FSprite carrierpastille;
    protected FDFontLabel carrierlabel;
    protected TimeTrigger destroytrigger = new TimeTrigger();
    protected FContainer healthindic = new FContainer();
    protected FContainer carrierindic = new FContainer();

    public int health = 100;

    public event ObjectDelegate OnDie;

    #region init
    public HealthComponent()
    {
        // Built in the constructor, so Main.Instance and SpriteManager.Instance must already exist
        // when Unity creates the component.
        FTextParams textparams = new FTextParams() { lineHeightOffset = 2 * (Main.Instance != null ? Main.Instance.SpriteScale : 1)};
        // The initial label is 100 / 10, so a new unit shows "10".
        healthlabel = new FDFontLabel(Main.Instance.AlternateFont, (health / 10).ToString(), size * (Main.Instance != null ? Main.Instance.FontScale : 1), textParams: textparams);
        carrierpastille = SpriteManager.Instance.CreateSprite<FSprite>("pastille-neutral.png");
        carrierlabel = new FDFontLabel(Main.Instance.AlternateFont, "0", size * Main.Instance.FontScale, textParams: textparams);
    }

    public void Start()
    {
        ISpriteContainer spritecontainer = gameObject.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;
        UnitDataComponent unitdata = gameObject.GetComponent<UnitDataComponent>();

        // Only Team.Allied gets the blue badge; every other team gets the red one.
        string pastillename = "pastille-" + (unitdata.Team == Team.Allied ? "blue" : "red") + ".png";
        
        this.pastille = SpriteManager.Instance.CreateSprite<FSprite>(pastillename);
        this.pastille.anchorX = 0;
        this.pastille.anchorY = 0;

        healthlabel.anchorX = 0.5f;
        healthlabel.anchorY = 0.5f;

        healthindic.AddChild(pastille);
        TileMap.Instance.UIlayer.AddChild(healthlabel);

        // The health badge sits near the right side of the tile and the carrier badge at x 0; both
        // drop a quarter of the badge height below the container origin.
        healthindic.x = TileMap.Instance.TileSize - 25*Main.Instance.SpriteScale;
        healthindic.y = -(pastille.height / 4);
        spritecontainer.Container.AddChild(healthindic);

        if (UnitData.IsTransporter)
        {
            carrierpastille.anchorX = 0;
            carrierpastille.anchorY = 0;

            carrierlabel.anchorX = 0.5f;
            carrierlabel.anchorY = 0.5f;

            carrierindic.x = 0;
            carrierindic.y = -(pastille.height / 4);

            carrierindic.AddChild(carrierpastille);
            TileMap.Instance.UIlayer.AddChild(carrierlabel);
            spritecontainer.Container.AddChild(carrierindic);
            RefreshCarrierIndicator();
        }

        // Runs when the trigger fires after Damage starts it, and checks that the GameObject still
        // exists before destroying it.
        destroytrigger.OnEvent += ()=>{if (gameObject != null) UnityEngine.Object.Destroy(gameObject);};
    }

    public void OnDisable()
    {
        if (pastille != null)
            pastille.RemoveFromContainer();
        if (healthlabel != null)
            healthlabel.RemoveFromContainer();
        if (healthindic != null)
            healthindic.RemoveFromContainer();
        if (carrierlabel != null)
            carrierlabel.RemoveFromContainer();

        // After this, Update and Damage would fail on null fields, so they must not run once the
        // component is disabled.
        healthindic = null;
        pastille = null;
        healthlabel = null;
    }
    #endregion

    public void RefreshCarrierIndicator()
    {
        if (carrierlabel != null)
            carrierlabel.text = UnitData.CarriedUnits.Count.ToString();
    }

    /// <summary>
    /// Only acts while health is above zero. Example: at 100, damage 35 leaves 65 and the label
    /// shows 7. Damage of 70 more clamps to 0, which sets the label to 0 and starts the death
    /// sequence.
    /// </summary>
    public void Damage(DamageInfo damageinfo)
    {
        int damage = damageinfo.damage;
        if (health <= 0)
            return;

        health = Mathf.Max(0, health - damage);
        // Integer division rounded up: 95 and 91 show 10, 90 shows 9, 1 shows 1, and only 0 shows
        // 0, so any surviving unit shows at least 1.
        healthlabel.text = ((health + 9) / 10).ToString();

        ConsoleLog.Log(this.GetType().ToString() + damageinfo.damage.ToString(" Received {0} Damages") +
             health.ToString(" new health= {0}"));

        if (health <= 0)
        {
            ConsoleLog.Log("Unit " + UnitData.UnitType.ToString() + "(" + UnitData.unitID.ToString() + ") of team " + UnitData.Team.ToString() + " Destroyed");
            if (OnDie != null)
                OnDie(gameObject);
            // Movement is shut down at once, while destruction waits for the 0.5 second trigger
            // below.
            this.gameObject.GetUnitMove().OnDisable();
            if (!damageinfo.immediate)
            {
                string folder = Futile.resourceSuffix;
                // The particle prefab name takes the resource suffix, except in the LD and LDHD
                // modes, where no suffix is used.
                if (Main.Instance.IsLD || Main.Instance.IsLDHD) folder = string.Empty;
                EntityFactory.CreateParticles(TileMap.Instance.Overlaylayer, "CFXM_ExplosionOnMap" + folder, gameObject.transform.position);
                FSoundManager.PlaySound("Explosion2");
            }
            destroytrigger.Start(0.5f);
        }
    }

    /// <summary>
    /// Builds an action with the unit id, type 4 and the amount under "a". It is recorded with
    /// Game.AddAction and the same dictionary is applied here, so local play and replay both go
    /// through ExecuteAction.
    /// </summary>
    public void Repair(int amount)
    {
        Debug.Log(this.GetType().ToString() + amount.ToString(" Repaired {0} Health Points"));

        Dictionary<string, object> action = new Dictionary<string, object>();
        action["uid"] = UnitData.unitID;
        action["type"] = 4;
        action["a"] = amount;
        Game.Instance.AddAction(action);

        this.ExecuteAction(action);
        FSoundManager.PlaySound("Repair");
        FSprite icon = new FSprite("repairicon.png");
        // The repair icon appears in a speech bubble at the unit's position plus the factory
        // offset, pops in and fades out over one second.
        FSpeechBubble bulle = FSpeechBubbleManager.Instance.Show(icon, icon.width, icon.height, gameObject.transform.position.ToVector2() + EntityFactory.offset, duration: 25);
        TileMap.Instance.AddChild(bulle);
        FSpeechBubbleManager.TransitionPop(bulle);
        FSpeechBubbleManager.TransitionFadeOut(bulle, 1.0f);
    }

    public void Heal(int amount)
    {
        // Capped at 100 with no death check. Example: 85 plus 30 gives 100, shown as 10.
        health = Mathf.Min(100, health + amount);
        healthlabel.text = ((health + 9) / 10).ToString();
    }

    public void ExecuteAction(Dictionary<string, object> action, bool scroll = false)
    {
        if (scroll)
        {
            UnitMoveComponent movecomponent = gameObject.GetComponent<UnitMoveComponent>();
            Main.Instance.Gamepage.ScrollTo(movecomponent.CurrentSector.MapX, movecomponent.CurrentSector.MapY, false);
        }

        // Only "a" is read here; uid and type matter only for whoever records or routes the
        // action.
        this.Heal(action.GetFieldValue("a", 0));
    }

    /// <summary>
    /// The labels are not children of the sprite container, so their positions are rebuilt each
    /// frame from the container position plus the badge offset and half the badge size. Their
    /// visibility copies the container's. For units that are not transports, carrierlabel was never
    /// added to a layer, so the carrier writes show nothing.
    /// </summary>
    public void Update()
    {
        ISpriteContainer spritecontainer = gameObject.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;
        healthlabel.x = healthindic.x + spritecontainer.Container.x + pastille.width / 2;
        healthlabel.y = healthindic.y + spritecontainer.Container.y + pastille.height / 2;

        carrierlabel.x = carrierindic.x + spritecontainer.Container.x + carrierpastille.width / 2;
        carrierlabel.y = carrierindic.y + spritecontainer.Container.y + carrierpastille.height / 2;

        healthlabel.isVisible = spritecontainer.Container.isVisible;
        carrierlabel.isVisible = spritecontainer.Container.isVisible;
    }
}
