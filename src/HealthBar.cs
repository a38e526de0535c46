/*
 * Builds a team info panel with a background, a team icon, the player name, a health number with
 * ten pips and five defence shields. The layout is either left-side or mirrored for the right
 * side. The constructor creates every sprite and label once, placed using Main.Instance's sprite
 * and font scales. Update and UpdateHealth then only swap sprite elements, label text and colour,
 * and never add children. The team starts as Allied, so Update reloads team art only when it is
 * given a different team.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


public class HealthBar : FContainer
{
	#region Fields
	
	/// <summary>
	/// Team whose art is currently shown; Update compares against it to skip reloading art when the
	/// team is unchanged.
	/// </summary>
	protected Team team;
	protected FSprite background;
    protected FSprite teamicon;
	protected FDFontLabel playername;
	protected FDFontLabel defense;
    protected FDFontLabel health;
    /// <summary>
    /// Ten pips in left-to-right order; UpdateHealth indexes 0 to 9, so this list must hold exactly
    /// ten entries.
    /// </summary>
    protected List<FSprite> healthpoints = new List<FSprite>();
    /// <summary>
    /// Five shields that Update maps to terrain defence levels 1 to 5.
    /// </summary>
    protected List<FSprite> defenseicons = new List<FSprite>();
	
	#endregion 

	#region Ctors
	
	public HealthBar (bool left = true) : base ()
	{
		team = Team.Allied;
		background = new FSprite("bgteaminfo-allied.png");
		background.anchorX = 0;
		background.anchorY = 0;
		this.AddChild(background);
		
		teamicon = new FSprite("army-allied.png");
		teamicon.scale = 0.5f;
		teamicon.x = 434 * Main.Instance.SpriteScale;
		teamicon.y = 87 * Main.Instance.SpriteScale;
		this.AddChild (teamicon);

        playername = new FDFontLabel(Main.Instance.MainFont, "Player", 24 * Main.Instance.FontScale);
        playername.anchorY = 1;
        playername.x = 10 * Main.Instance.SpriteScale;
        playername.alignment = FLabelAlignment.Left;
        playername.y = background.GetHeight();
        playername.anchorX = 0;
        playername.color = new Color( 0x55 / 255.0f, 0x40 / 255.0f, 0x2F / 255.0f );
        this.AddChild(playername);

        defense = new FDFontLabel(Main.Instance.AlternateFont, "DEFENCE:", 24 * Main.Instance.FontScale);
        defense.anchorX = 0;
        defense.anchorY = 1;
        defense.x = 10 * Main.Instance.SpriteScale;
        defense.y = background.GetHeight() - 90 * Main.Instance.SpriteScale; 
        defense.alignment = FLabelAlignment.Left;
        this.AddChild(defense);

        health = new FDFontLabel(Main.Instance.AlternateFont, "10", 70 * Main.Instance.FontScale);
        health.anchorY = 1;
        health.x = 340 * Main.Instance.SpriteScale;
        health.y = background.GetHeight() - 47 * Main.Instance.SpriteScale;
        health.anchorX = 0;
        health.alignment = FLabelAlignment.Left;
        this.AddChild(health);

        for (int i = 0; i < 10; i++)
        {
            FSprite pip = new FSprite("healthpoint-green.png");
            pip.anchorX = 0;
            pip.anchorY = 1;
            // Pips overlap by spacing them at 90% of a pip's width; with a 20-wide pip, pip 3
            // starts at 10 * scale + 54.
            pip.x = 10 * Main.Instance.SpriteScale + i * pip.GetWidth() * 0.9f;
            pip.y = background.GetHeight() - 40 * Main.Instance.SpriteScale;
            // On the right-side panel the pip row starts at 180 instead of 10, in sprite-scaled
            // units.
            if (!left)
                pip.x = 180 * Main.Instance.SpriteScale + i * pip.GetWidth() * 0.9f;

            this.AddChild(pip);
            healthpoints.Add(pip);
        }

        // Shields are spaced at 80% of their width, starting at x = 140 on the left panel or 340
        // on the right.
        for (int i = 0; i < 5; i++)
        {
            FSprite shield = new FSprite("shieldicon-empty.png");
            shield.anchorY = 1;
            shield.scale = 0.6f;
            shield.SetPosition(140 * Main.Instance.SpriteScale + i * shield.GetWidth() * 0.8f, background.GetHeight() - 77 * Main.Instance.SpriteScale);
            if (!left)
                shield.x = 340 * Main.Instance.SpriteScale + i * shield.GetWidth() * 0.8f;
            this.AddChild(shield);
            defenseicons.Add(shield);
        }

        // Mirrored layout flips the background and right-aligns the name against the far edge.
        // Health, defence and the team icon move to their mirrored x positions.
        if (!left)
        {
            background.Mirror = true;
            background.anchorX = 0;
            playername.x = background.GetWidth() - 10 * Main.Instance.SpriteScale;
            playername.alignment = FLabelAlignment.Right;

            health.x = 120 * Main.Instance.SpriteScale;
            defense.x = 200 * Main.Instance.SpriteScale;
            teamicon.x = 71 * Main.Instance.SpriteScale;
        }
	}
		
	#endregion	
	
	#region Properties 
	
	public float Width
	{
		get { return this.background.GetWidth(); }
	}

    public float Height
    {
        get { return this.background.GetHeight(); }
    }

	#endregion

	#region Methods

    public void Update(string name, int h, int terrainDefense, Team t)
    {
        if (t != this.team)
        {
            this.team = t;
            // Sprite names come from the lowercased enum name; for example, Team.Allied selects
            // bgteaminfo-allied.png and army-allied.png.
            background.ChangeElement("bgteaminfo-" + this.team.ToString().ToLower() + ".png");
            teamicon.ChangeElement("army-" + this.team.ToString().ToLower() + ".png");
            if (this.team == Team.Allied)
                playername.color = new Color(0x55 / 255.0f, 0x40 / 255.0f, 0x2F / 255.0f);
            else
                playername.color = Color.white;
        }
        // The name goes through the Clamp extension with 46 and "..." before it is shown.
        playername.text = name.Clamp(46,"...");
        UpdateHealth(h);
        // Shield i (1-based) is full when i <= terrainDefense. A value of 2 fills the first two,
        // zero or below fills none, and above 5 fills all.
        for (int i = 1; i <= 5; i++)
        {
            FSprite shield = defenseicons[i-1];
            if(i <= terrainDefense)
                shield.ChangeElement("shieldicon-full.png");
            else
                shield.ChangeElement("shieldicon-empty.png");
        }
    }

    public void UpdateHealth(int h)
    {
        this.health.text = h.ToString();
        for (int i = 0; i < 10; i++)
        {
            FSprite pip = healthpoints[i];
            // Pips below h are green and the rest red, so h = 7 gives seven green and three red.
            // Above 10, all pips are green while the label still shows the real number.
            if( i < h)
                pip.ChangeElement("healthpoint-green.png");
            else
                pip.ChangeElement("healthpoint-red.png");
        }
    }

	#endregion
}
