/*
 * Builds an info panel for a unit showing its type, sprite, health, move range and attack range,
 * plus a column for up to two carried units. SetCarriedType and SetCarriedType2 fill the carried
 * slots. gotoAndStop applies the carryinfovisible flags and moves the carried column and
 * background to one side. Visibility and placement are only recomputed in gotoAndStop, so call it
 * after changing the flags or the side.
 */
using System;


public class UnitInfo : FContainer
{
	/// <summary>
	/// The background is 400 wide, spanning both the main column and the carried column in
	/// gotoAndStop's layouts, and is anchored bottom-left.
	/// </summary>
	protected FSliceSprite background;
	public FDFontLabel txtType;
	public FDFontLabel txtTypeCarried;
	public FDFontLabel txtTypeCarried2;
	public FDFontLabel movecost;
	public FDFontLabel txtHealth;
	public FDFontLabel txtMove;
	public FDFontLabel txtAttack;

	public FSprite unitplaceholder;
	public FSprite carriedunitplaceholder;
	public FSprite carriedunitplaceholder2;

	/// <summary>
	/// These flags are read only in gotoAndStop. The first flag also decides the background offset;
	/// the second does not.
	/// </summary>
	public bool carryinfovisible;
	public bool carryinfovisible2;

	public UnitInfo () {
		carryinfovisible = false;
		carryinfovisible2 = false;
		float fFontSize = 20 * Main.Instance.FontScale;
		background = new FSliceSprite("slice8.png",400 * Main.Instance.SpriteScale, 256 * Main.Instance.SpriteScale, 50, 50, 50, 50);
		background.anchorX = 0;
		background.anchorY = 0;
		// The background starts at an unscaled -100, and gotoAndStop replaces this with a
		// SpriteScale-based offset.
		background.x = -100;
		this.AddChild(background);


		FContainer text = new FContainer();
		this.AddChild(text);

		txtType = new FDFontLabel(Main.Instance.MainFont, Language.Get("TYPE").Clamp(10),fFontSize);
		txtType.SetPosition( 100 * Main.Instance.SpriteScale, background.GetHeight() - 24 * Main.Instance.SpriteScale ); 
		txtType.alignment = FLabelAlignment.Left;
		text.AddChild(txtType);
		
	 	 
		// Enum names are lowercased and joined, so UnitType.Soldier and Team.Allied give
		// "soldier-allied.png". All three portrait sprites start with this name.
		string sprite = UnitType.Soldier.ToString().ToLower() + "-" + Team.Allied.ToString().ToLower() + ".png";
		unitplaceholder = SpriteManager.Instance.CreateSprite<FSprite>(sprite);
		unitplaceholder.SetPosition(100 * Main.Instance.SpriteScale,background.GetHeight() - 80 * Main.Instance.SpriteScale);
		// The anchor is centered, so the position set above is the sprite's center.
		unitplaceholder.anchorX = 0.5f;
		unitplaceholder.anchorY = 0.5f;
		this.AddChild(unitplaceholder);


		// Row labels at x 20 and value labels at x 160 share the y offsets 137, 166 and 195, each
		// 29 apart.
		FDFontLabel lblHealth = new FDFontLabel(Main.Instance.MainFont, Language.Get("Health").Clamp(10) + ":" ,fFontSize);
		lblHealth.SetPosition( 20 * Main.Instance.SpriteScale, background.GetHeight() - 137 * Main.Instance.SpriteScale );
		lblHealth.alignment = FLabelAlignment.Center;
		text.AddChild(lblHealth);

		FDFontLabel lblMove = new FDFontLabel(Main.Instance.MainFont, Language.Get("Move Range").Clamp(10) + ":" ,fFontSize);
		lblMove.SetPosition( 20 * Main.Instance.SpriteScale, background.GetHeight() - 166 * Main.Instance.SpriteScale);
		lblMove.alignment = FLabelAlignment.Center;
		text.AddChild(lblMove);

		FDFontLabel lblAttack = new FDFontLabel(Main.Instance.MainFont, Language.Get("Attack Range").Clamp(10) + ":" ,fFontSize);
		lblAttack.SetPosition( 20 * Main.Instance.SpriteScale, background.GetHeight() - 195 * Main.Instance.SpriteScale );
		lblAttack.alignment = FLabelAlignment.Center;
		text.AddChild(lblAttack);

		// Each value label shows "1" until a caller writes the real value into it.
		txtHealth = new FDFontLabel(Main.Instance.MainFont, "1" ,fFontSize);
		txtHealth.SetPosition( 160 * Main.Instance.SpriteScale, background.GetHeight() - 137 * Main.Instance.SpriteScale ); 
		txtHealth.alignment = FLabelAlignment.Center;
		text.AddChild(txtHealth);

		txtMove = new FDFontLabel(Main.Instance.MainFont, "1" ,fFontSize);
		txtMove.SetPosition( 160 * Main.Instance.SpriteScale, background.GetHeight() - 166 * Main.Instance.SpriteScale);
		txtMove.alignment = FLabelAlignment.Center;
		text.AddChild(txtMove);

		txtAttack = new FDFontLabel(Main.Instance.MainFont, "1" ,fFontSize);
		txtAttack.SetPosition( 160 * Main.Instance.SpriteScale, background.GetHeight() - 195 * Main.Instance.SpriteScale );
		txtAttack.alignment = FLabelAlignment.Center;
		text.AddChild(txtAttack);


		// The first carried slot has its label 24 and its sprite 80 below the top, at x 250. The
		// second slot repeats this layout 100 lower.
		txtTypeCarried = new FDFontLabel(Main.Instance.MainFont, Language.Get("TYPE").Clamp(10),fFontSize);
		txtTypeCarried.SetPosition( 250 * Main.Instance.SpriteScale, background.GetHeight() - 24 * Main.Instance.SpriteScale ); 
		txtTypeCarried.alignment = FLabelAlignment.Left;
		text.AddChild(txtTypeCarried);
		
	 	 
		carriedunitplaceholder = SpriteManager.Instance.CreateSprite<FSprite>(sprite);
		carriedunitplaceholder.SetPosition(250 * Main.Instance.SpriteScale,background.GetHeight() - 80 * Main.Instance.SpriteScale);
		carriedunitplaceholder.anchorX = 0.5f;
		carriedunitplaceholder.anchorY = 0.5f;
		this.AddChild(carriedunitplaceholder);


		txtTypeCarried2 = new FDFontLabel(Main.Instance.MainFont, Language.Get("TYPE").Clamp(10),fFontSize);
		txtTypeCarried2.SetPosition( 250 * Main.Instance.SpriteScale, background.GetHeight() - 124 * Main.Instance.SpriteScale ); 
		txtTypeCarried2.alignment = FLabelAlignment.Left;
		text.AddChild(txtTypeCarried2);
		
	 	 
		carriedunitplaceholder2 = SpriteManager.Instance.CreateSprite<FSprite>(sprite);
		carriedunitplaceholder2.SetPosition(250 * Main.Instance.SpriteScale,background.GetHeight() - 180 * Main.Instance.SpriteScale);
		carriedunitplaceholder2.anchorX = 0.5f;
		carriedunitplaceholder2.anchorY = 0.5f;
		this.AddChild(carriedunitplaceholder2);

	}

	/// <summary>
	/// Reports a fixed 200 by 256 scaled size, regardless of the 400-wide background or the carry
	/// flags.
	/// </summary>
	public float GetWidth(){
		return 200 * Main.Instance.SpriteScale;
	}

	public float GetHeight(){
		return 256 * Main.Instance.SpriteScale;
	}

	/// <summary>
	/// Builds the sprite name the same way as the constructor and swaps the slot's element;
	/// ChangeElement skips this when the name is unchanged. The label gets the translated enum
	/// name. Visibility stays as it is until gotoAndStop.
	/// </summary>
	public void SetCarriedType(Team t,UnitType u){
		string sprite = u.ToString().ToLower() + "-" + t.ToString().ToLower() + ".png";
		
		carriedunitplaceholder.ChangeElement(sprite);
		txtTypeCarried.text = Language.Get(u.ToString());
	}

	/// <summary>
	/// Works the same as SetCarriedType, but for the second slot, which is shown by
	/// carryinfovisible2.
	/// </summary>
	public void SetCarriedType2(Team t,UnitType u){
		string sprite = u.ToString().ToLower() + "-" + t.ToString().ToLower() + ".png";
		
		carriedunitplaceholder2.ChangeElement(sprite);
		txtTypeCarried2.text = Language.Get(u.ToString());
	}

	public void gotoAndStop(string s){
		// Visibility is applied first on every call, whichever side is chosen.
		carriedunitplaceholder.isVisible = carryinfovisible;
		carriedunitplaceholder2.isVisible = carryinfovisible2;
		txtTypeCarried.isVisible = carryinfovisible;
		txtTypeCarried2.isVisible = carryinfovisible2;

		// "left" puts the carried column at x 250, to the right of the main column. Any other
		// string puts it at x -50.
		if (s == "left"){
			carriedunitplaceholder.SetPosition(250 * Main.Instance.SpriteScale,background.GetHeight() - 80 * Main.Instance.SpriteScale);
			txtTypeCarried.SetPosition( 250 * Main.Instance.SpriteScale, background.GetHeight() - 24 * Main.Instance.SpriteScale ); 

			carriedunitplaceholder2.SetPosition(250 * Main.Instance.SpriteScale,background.GetHeight() - 180 * Main.Instance.SpriteScale);
			txtTypeCarried2.SetPosition( 250 * Main.Instance.SpriteScale, background.GetHeight() - 124 * Main.Instance.SpriteScale ); 
			// At SpriteScale 1 with carry shown, the background spans -100 to 300, covering x 250.
			// With carry hidden, it spans -200 to 200.
			if (carryinfovisible){
				background.x = -100 * Main.Instance.SpriteScale;
			}
			else{
				background.x = -200 * Main.Instance.SpriteScale;
			}
		}
		else{
			carriedunitplaceholder.SetPosition(-50 * Main.Instance.SpriteScale,background.GetHeight() - 80 * Main.Instance.SpriteScale);
			txtTypeCarried.SetPosition( -50 * Main.Instance.SpriteScale, background.GetHeight() - 24 * Main.Instance.SpriteScale ); 
			carriedunitplaceholder2.SetPosition(-50 * Main.Instance.SpriteScale,background.GetHeight() - 180 * Main.Instance.SpriteScale);
			txtTypeCarried2.SetPosition( -50 * Main.Instance.SpriteScale, background.GetHeight() - 124 * Main.Instance.SpriteScale );
			// At scale 1 with carry shown, the background spans -100 to 300, covering the column
			// at -50. With carry hidden, it spans 0 to 400.
			if (carryinfovisible){
				background.x = -100 * Main.Instance.SpriteScale;
			}
			else{
				background.x = 0;
			}
		}
	}

	
}
