/*
 * Builds a fixed panel describing a terrain tile: a type label, a defense rating drawn as five
 * shield icons, and movement costs for infantry, wheeled and treaded units. Every position is a
 * constant times Main.Instance.SpriteScale, and vertical positions are measured down from the
 * background's top edge using its height. The public labels and the defenseicons list are the
 * handles for filling in values. gotoAndStop only slides the background between two horizontal
 * offsets.
 */
using System.Collections.Generic;


public class TerrainInfo : FContainer
{

	/// <summary>
	/// The background is anchored at its bottom-left corner, so its height gives the top edge that
	/// every row below is placed from.
	/// </summary>
	protected FSliceSprite background;
	public FDFontLabel txtType;
	public FDFontLabel defense;
	public FDFontLabel movecost;
	public FDFontLabel txtInfantry;
	public FDFontLabel txtWheels;
	public FDFontLabel txtTread;

	/// <summary>
	/// Holds five shields in insertion order. Indices 0 to 2 form a row at x 0, 33 and 66. Indices
	/// 3 and 4 sit 33 units off vertically at x 16 and 50, between those.
	/// </summary>
	public List<FSprite> defenseicons = new List<FSprite>();

	public TerrainInfo () {

		float fFontSize = 20 * Main.Instance.FontScale;

		// The size is 300 by 256 scaled units. The four 50s are slice insets and are not scaled.
		background = new FSliceSprite("slice8.png",300 * Main.Instance.SpriteScale, 256 * Main.Instance.SpriteScale, 50, 50, 50, 50);
		background.anchorX = 0;
		background.anchorY = 0;
		// This is the same offset gotoAndStop uses for "left", so the panel starts in that state.
		background.x = -100 * Main.Instance.SpriteScale;
		this.AddChild(background);


		// The text container is added after the background, so its labels draw on top of it.
		FContainer text = new FContainer();
		this.AddChild(text);

		txtType = new FDFontLabel(Main.Instance.MainFont, Language.Get("TYPE").Clamp(10),fFontSize);
		// At SpriteScale 1 with a 256-high background this row sits at y 232. Each later row
		// subtracts a larger constant from the same height.
		txtType.SetPosition( 100 * Main.Instance.SpriteScale, background.GetHeight() - 24 * Main.Instance.SpriteScale ); 
		txtType.alignment = FLabelAlignment.Left;
		text.AddChild(txtType);
		 
		defense = new FDFontLabel(Main.Instance.MainFont, Language.Get("DEFENSE").Clamp(10) + ":" ,fFontSize);
		defense.SetPosition( 20 * Main.Instance.SpriteScale, background.GetHeight() - 60 * Main.Instance.SpriteScale );
		defense.alignment = FLabelAlignment.Center;
		text.AddChild(defense);

		// Groups the shield icons so each one is positioned relative to one shared origin at x
		// 110.
		FContainer shieldholder = new FContainer();
		shieldholder.x = 110 * Main.Instance.SpriteScale;
		shieldholder.y = background.GetHeight() - 66 * Main.Instance.SpriteScale;
		this.AddChild(shieldholder);


		FSprite shield = new FSprite("shieldicon-empty.png");
		shield.scale = 0.6f;
		shield.SetPosition(0,0);
		shieldholder.AddChild(shield);

		defenseicons.Add(shield);

		FSprite shield2 = new FSprite("shieldicon-empty.png");
		shield2.scale = 0.6f;
		shield2.SetPosition(33 * Main.Instance.SpriteScale,0);
		shieldholder.AddChild(shield2);

		defenseicons.Add(shield2);

		FSprite shield3 = new FSprite("shieldicon-empty.png");
		shield3.scale = 0.6f;
		shield3.SetPosition(66 * Main.Instance.SpriteScale,0);
		shieldholder.AddChild(shield3);

		defenseicons.Add(shield3);

		FSprite shieldh = new FSprite("shieldicon-empty.png");
		shieldh.scale = 0.6f;
		shieldh.SetPosition(16*Main.Instance.SpriteScale,-33 * Main.Instance.SpriteScale);
		shieldholder.AddChild(shieldh);

		defenseicons.Add(shieldh);
		
		FSprite shieldh2 = new FSprite("shieldicon-empty.png");
		shieldh2.scale = 0.6f;
		shieldh2.SetPosition(50*Main.Instance.SpriteScale,-33 * Main.Instance.SpriteScale);
		shieldholder.AddChild(shieldh2);

		defenseicons.Add(shieldh2);

		movecost = new FDFontLabel(Main.Instance.MainFont, Language.Get("MOVEMENT COSTS").Clamp(14) + ":" ,fFontSize);
		movecost.SetPosition( 100 * Main.Instance.SpriteScale, background.GetHeight() - 120 * Main.Instance.SpriteScale );
		movecost.alignment = FLabelAlignment.Left;
		text.AddChild(movecost);

		FDFontLabel lblInfantry = new FDFontLabel(Main.Instance.MainFont, Language.Get("INFANTRY").Clamp(10) + ":" ,fFontSize);
		lblInfantry.SetPosition( 20 * Main.Instance.SpriteScale, background.GetHeight() - 166 * Main.Instance.SpriteScale );
		lblInfantry.alignment = FLabelAlignment.Center;
		text.AddChild(lblInfantry);

		FDFontLabel lblWheels = new FDFontLabel(Main.Instance.MainFont, Language.Get("WHEELS").Clamp(10) + ":" ,fFontSize);
		lblWheels.SetPosition( 20 * Main.Instance.SpriteScale, background.GetHeight() - 195 * Main.Instance.SpriteScale);
		lblWheels.alignment = FLabelAlignment.Center;
		text.AddChild(lblWheels);

		FDFontLabel lblTread = new FDFontLabel(Main.Instance.MainFont, Language.Get("TREADS").Clamp(10) + ":" ,fFontSize);
		lblTread.SetPosition( 20 * Main.Instance.SpriteScale, background.GetHeight() - 224 * Main.Instance.SpriteScale );
		lblTread.alignment = FLabelAlignment.Center;
		text.AddChild(lblTread);

		// The value column sits at x 160, on the same y offsets as the row labels (166, 195 and
		// 224, each 29 apart). It shows "1" until replaced.
		txtInfantry = new FDFontLabel(Main.Instance.MainFont, "1" ,fFontSize);
		txtInfantry.SetPosition( 160 * Main.Instance.SpriteScale, background.GetHeight() - 166 * Main.Instance.SpriteScale ); 
		txtInfantry.alignment = FLabelAlignment.Center;
		this.AddChild(txtInfantry);

		txtWheels = new FDFontLabel(Main.Instance.MainFont, "1" ,fFontSize);
		txtWheels.SetPosition( 160 * Main.Instance.SpriteScale, background.GetHeight() - 195 * Main.Instance.SpriteScale);
		txtWheels.alignment = FLabelAlignment.Center;
		text.AddChild(txtWheels);

		txtTread = new FDFontLabel(Main.Instance.MainFont, "1" ,fFontSize);
		txtTread.SetPosition( 160 *Main.Instance.SpriteScale, background.GetHeight() - 224 * Main.Instance.SpriteScale );
		txtTread.alignment = FLabelAlignment.Center;
		text.AddChild(txtTread);

	}

	/// <summary>
	/// Returns a fixed 200 by 256 scaled size computed from SpriteScale, not read from the
	/// background sprite.
	/// </summary>
	public float GetWidth(){
		return 200 * Main.Instance.SpriteScale;
	}

	public float GetHeight(){
		return 256 * Main.Instance.SpriteScale;
	}
 
	/// <summary>
	/// "left" puts the background at -100 scaled, and any other string, null included, puts it at
	/// 0. Text and shields stay in place.
	/// </summary>
	public void gotoAndStop(string s){
		if (s == "left"){
			background.x = -100 * Main.Instance.SpriteScale;
		}
		else{
			background.x = 0;
		}
	}

	
}
