/*
 * Plays a short animated battle between an attacking and a defending unit as a split-screen page,
 * then returns to the game page. The main camera shows the attacker on the left half. A second
 * camera, shifted right by `offset`, shows the mirrored defender on the right half. `InitFight`
 * builds both sides' sprites, then schedules every shot, health-bar tick, sprite loss and
 * explosion as timed invokers, and finally starts `trigger`. When `trigger` fires, or on Skip or
 * Back, `Close` cancels the pending invokers and destroys the sprites. It then invokes the
 * caller's `actionOnClose`. `HandleAddedToStage` and `HandleRemovedFromStage` split and restore
 * the screen cameras and must run in pairs.
 */
using System;
using System.Collections.Generic;
using RTS;
using UnityEngine;

public class UnitFightPage : InGamePage
{
	/// <summary>
	/// Renders the defender's half. Its viewport is the right half of the screen, and it stays
	/// disabled except while the page is on stage.
	/// </summary>
	protected Camera camera;

	/// <summary>
	/// Parent of the second camera's object. It also carries both `AudioSource` components.
	/// </summary>
	protected GameObject gameObject = new GameObject("SecondCamera");

	protected HalfScreenStdButton btnSkip;

	protected HalfScreenStdButton btnSkipReplay;

	protected FContainer attackerspritescontainer = new FContainer();

	protected FContainer defenderspritescontainer = new FContainer();

	protected FContainer attackerbombscontainer = new FContainer();

	protected FContainer defenderbombscontainer = new FContainer();

	protected FContainer fxcontainer = new FContainer();

	/// <summary>
	/// Its event is wired to `Close`. `InitFight` starts it one second after the last scheduled
	/// event.
	/// </summary>
	protected TimeTrigger trigger = new TimeTrigger();

	protected List<GameObject> attackergameobjects = new List<GameObject>();

	protected List<GameObject> defendergameobjects = new List<GameObject>();

	/// <summary>
	/// Every delayed callback scheduled for the current fight is stored here so that `Close` can
	/// cancel all of them at once.
	/// </summary>
	protected List<Invoker> invokers = new List<Invoker>();

	/// <summary>
	/// Parent object for the unit sprites, bombs and torpedoes created during a fight.
	/// </summary>
	protected GameObject unitfightgo = new GameObject("UnitFight");

	protected HealthBar attackerHealthBar;

	protected HealthBar defenderHealthBar;

	/// <summary>
	/// Horizontal world distance between the attacker's scene and the defender's scene. The
	/// defender's scene is drawn at x + `offset` and seen only by the second camera.
	/// </summary>
	protected float offset = 2000f;

	protected float attackerscale = 4f;

	protected float defenderscale = 4f;

	protected FSprite abackground;

	protected FSprite dbackground;

	protected AudioSource attackeraudiosource;

	protected AudioSource defenderaudiosource;

	/// <summary>
	/// Sound names drawn in shuffled order with the given weights, so repeated explosions vary.
	/// </summary>
	protected ShuffleBag<string> explosionsounds = new ShuffleBag<string>();

	protected ShuffleBag<string> richochetssounds = new ShuffleBag<string>();

	/// <summary>
	/// Indexed by `(int)UnitType`. Each bag holds the two muzzle-flash offsets read from unit data,
	/// and `Next()` picks one per shot. The mirror array holds the offsets for defender sprites.
	/// </summary>
	protected Vector2Shufflebag[] muzzleflashoffsets = new Vector2Shufflebag[(int)UnitType.NumTypes];

	protected Vector2Shufflebag[] muzzleflashoffsetsmirror = new Vector2Shufflebag[(int)UnitType.NumTypes];

	/// <summary>
	/// Callback supplied to `InitFight`. `Close` invokes it once and then clears it.
	/// </summary>
	protected Action actionOnClose;

	public UnitFightPage()
	{
		// Thin black strips, each 2% of the screen wide. They hide the seam at the inner edge of
		// each half. They are 8 units taller than the screen and placed at y = -4, so they
		// overhang both the top and the bottom.
		FSprite attackerseam = new FSprite("bgblack.png");
		attackerseam.anchorY = 0f;
		attackerseam.width = Futile.screen.width * 0.02f;
		attackerseam.height = Futile.screen.height + 8f;
		FSprite defenderseam = new FSprite("bgblack.png");
		defenderseam.anchorY = 0f;
		defenderseam.width = Futile.screen.width * 0.02f;
		defenderseam.height = Futile.screen.height + 8f;
		this.btnSkipReplay = new HalfScreenStdButton(Language.Get("Skip Replay"));
		this.btnSkipReplay.SignalRelease += new FButton.ButtonSignalDelegate(this.OnSkipReplay);
		// Both buttons sit on the bottom edge. Skip Replay is centred a quarter-screen in from the
		// left, and Skip sits immediately to its right.
		this.btnSkipReplay.SetPosition(Futile.screen.halfWidth / 2f + this.btnSkipReplay.GetWidth() / 2f, this.btnSkipReplay.GetHeight() / 2f);
		this.btnSkip = new HalfScreenStdButton(Language.Get("Skip"));
		this.btnSkip.SignalRelease += delegate(FButton FButton)
		{
			this.OnSkip();
		};
		this.btnSkip.SetPosition(Futile.screen.halfWidth / 2f + this.btnSkip.GetWidth() + this.btnSkipReplay.GetWidth() / 2f, this.btnSkipReplay.GetHeight() / 2f);
		GameObject cameraobject = new GameObject("SecondCamera");
		cameraobject.transform.parent = this.gameObject.transform;
		this.camera = cameraobject.AddComponent<Camera>();
		this.camera.name = "Camera2";
		this.camera.clearFlags = CameraClearFlags.SolidColor;
		// A negative near plane keeps Futile's sprites, which sit around z = 0, inside the clip
		// range while the camera is at z = -10.
		this.camera.nearClipPlane = -200f;
		this.camera.farClipPlane = 1000f;
		this.camera.depth = 100f;
		// Right half of the screen. `HandleAddedToStage` shrinks the main camera to the left half
		// to match.
		this.camera.rect = new Rect(0.5f, 0f, 0.5f, 1f);
		this.camera.backgroundColor = Color.black;
		this.camera.orthographic = true;
		// Orthographic size is half the screen height in points, so one world unit matches the
		// main Futile camera's scale.
		this.camera.orthographicSize = Futile.screen.pixelHeight / 2f * Futile.displayScaleInverse;
		// The position matches the main camera's centring for the current screen origin, moved
		// right by `offset`, so this camera frames the defender's copy of the scene.
		float x = (Futile.screen.originX - 0.5f) * -Futile.screen.pixelWidth * Futile.displayScaleInverse + this.offset;
		float y = (Futile.screen.originY - 0.5f) * -Futile.screen.pixelHeight * Futile.displayScaleInverse;
		this.camera.transform.position = new Vector3(x, y, -10f);
		// Enabled only while the page is on stage.
		this.camera.enabled = false;
		this.abackground = SpriteManager.Instance.CreateSprite<FSprite>("fightbackground");
		this.dbackground = SpriteManager.Instance.CreateSprite<FSprite>("fightbackground");
		this.abackground.anchorX = 0f;
		this.abackground.anchorY = 0f;
		this.abackground.x = Futile.screen.halfWidth / 2f;
		this.dbackground.anchorX = 1f;
		this.dbackground.anchorY = 0f;
		// Anchored at its right edge at `offset + width - halfWidth/2`. This is the mirror image
		// of the attacker background, whose left edge is at `halfWidth/2`.
		this.dbackground.x = this.offset + Futile.screen.width - Futile.screen.halfWidth / 2f;
		this.dbackground.Mirror = true;
		base.AddChild(this.abackground);
		base.AddChild(this.dbackground);
		// Each sprites container is nested inside its bombs container. A bomb moved to the back of
		// that container therefore draws under the unit sprites.
		base.AddChild(this.attackerbombscontainer);
		base.AddChild(this.defenderbombscontainer);
		this.attackerbombscontainer.AddChild(this.attackerspritescontainer);
		this.defenderbombscontainer.AddChild(this.defenderspritescontainer);
		base.AddChild(this.fxcontainer);
		// Ending the fight is driven only by this timer or by the skip paths.
		this.trigger.OnEvent += new SimpleDelegate(this.Close);
		// The two explosion sounds carry equal weight, and so do the four ricochet sounds.
		this.explosionsounds.Add("FX_Explosion_02", 3u);
		this.explosionsounds.Add("FX_Explosion_06", 3u);
		this.richochetssounds.Add("ricochet1", 1u);
		this.richochetssounds.Add("ricochet2", 1u);
		this.richochetssounds.Add("ricochet3", 1u);
		this.richochetssounds.Add("ricochet4", 1u);
		// Both sources live on the same object and are panned fully left and fully right. Each
		// side's sounds then come from its half of the screen.
		this.attackeraudiosource = this.gameObject.AddComponent<AudioSource>();
		this.defenderaudiosource = this.gameObject.AddComponent<AudioSource>();
		this.attackeraudiosource.pan = -1f;
		this.defenderaudiosource.pan = 1f;
		// Needed so the `sortZ` values set in `CreateSprites` decide the draw order of unit
		// sprites.
		this.attackerspritescontainer.shouldSortByZ = true;
		this.defenderspritescontainer.shouldSortByZ = true;
		// Reads two muzzle-flash offsets per unit type, both plain and mirrored, from that type's
		// unit data. A missing field falls back to 0.
		for (int i = 0; i < (int)UnitType.NumTypes; i++)
		{
			UnitType unitType = (UnitType)i;
			Dictionary<string, object> unitdata = Data.UnitDatas[unitType.ToString()] as Dictionary<string, object>;
			this.muzzleflashoffsets[i] = new Vector2Shufflebag();
			this.muzzleflashoffsetsmirror[i] = new Vector2Shufflebag();
			this.muzzleflashoffsets[i].Add(new Vector2(unitdata.GetFieldValue("muzzleflashoffsetX", 0), unitdata.GetFieldValue("muzzleflashoffsetY", 0)), 1u);
			this.muzzleflashoffsetsmirror[i].Add(new Vector2(unitdata.GetFieldValue("muzzleflashoffsetmirrorX", 0), unitdata.GetFieldValue("muzzleflashoffsetmirrorY", 0)), 1u);
			this.muzzleflashoffsets[i].Add(new Vector2(unitdata.GetFieldValue("muzzleflashoffset2X", 0), unitdata.GetFieldValue("muzzleflashoffset2Y", 0)), 1u);
			this.muzzleflashoffsetsmirror[i].Add(new Vector2(unitdata.GetFieldValue("muzzleflashoffsetmirror2X", 0), unitdata.GetFieldValue("muzzleflashoffsetmirror2Y", 0)), 1u);
		}
		this.attackerHealthBar = new HealthBar(true);
		this.attackerHealthBar.x = Futile.screen.halfWidth / 2f;
		this.attackerHealthBar.y = Futile.screen.height - this.attackerHealthBar.Height;
		base.AddChild(this.attackerHealthBar);
		this.defenderHealthBar = new HealthBar(false);
		// The bar's right edge lines up with the defender background's right edge.
		this.defenderHealthBar.x = this.dbackground.x - this.defenderHealthBar.Width;
		this.defenderHealthBar.y = Futile.screen.height - this.defenderHealthBar.Height;
		base.AddChild(this.defenderHealthBar);
		// The attacker seam sits at 1.5 half-widths, the inner edge of the left viewport. The
		// defender seam sits one half-width left of the defender background's right edge.
		attackerseam.SetPosition(Futile.screen.halfWidth * 1.5f, -4f);
		base.AddChild(attackerseam);
		defenderseam.SetPosition(this.dbackground.x - Futile.screen.halfWidth, -4f);
		base.AddChild(defenderseam);
		base.AddChild(this.btnSkip);
		base.AddChild(this.btnSkipReplay);
		// Default focus. `HandleAddedToStage` rebuilds this list each time the page is shown.
		base.focuslist.Add(this.btnSkip);
	}

	/// <summary>
	/// Cancels all pending invokers first, so no scheduled shot or explosion runs against sprites
	/// that are about to be destroyed. Unit tweens are stopped before the units are destroyed. The
	/// lists are emptied so the next `InitFight` starts from zero. Navigation happens before
	/// `actionOnClose`, which is cleared so a second `Close` cannot invoke it again.
	/// </summary>
	protected void Close()
	{
		foreach (Invoker invoker in this.invokers)
		{
			invoker.Cancel();
		}
		this.invokers.Clear();
		this.fxcontainer.RemoveAllChildren();
		this.attackerspritescontainer.RemoveAllChildren();
		this.defenderspritescontainer.RemoveAllChildren();
		foreach (GameObject unit in this.attackergameobjects)
		{
			iTween.Stop(unit);
			UnityEngine.Object.Destroy(unit);
		}
		foreach (GameObject unit in this.defendergameobjects)
		{
			iTween.Stop(unit);
			UnityEngine.Object.Destroy(unit);
		}
		this.attackergameobjects.Clear();
		this.defendergameobjects.Clear();
		Main.Instance.GoToPage(Main.Instance.Gamepage, PageTransitionType.Immediate);
		if (this.actionOnClose != null)
		{
			this.actionOnClose();
			this.actionOnClose = null;
		}
		this.trigger.Stop();
	}

	protected void OnSkip()
	{
		this.Close();
	}

	/// <summary>
	/// Stops the game page's replay before closing, so leaving a replay fight also ends the replay.
	/// </summary>
	protected void OnSkipReplay(FButton b = null)
	{
		Main.Instance.Gamepage.StopReplay();
		this.OnSkip();
	}

	/// <summary>
	/// Lays out up to 10 unit sprites diagonally in rows. Each sprite steps by (stepx, stepy) from
	/// the previous one. At indices secondrow and thirdrow a new row starts, shifted right by rowshiftx and
	/// raised.
	/// </summary>
	protected void CreateSprites(UnitDataComponent unitdata, string spriteid, int number, List<GameObject> gameobjects, FContainer spritescontainer, float scale, bool mirror)
	{
		// Counts above 10 are drawn as 10, and negative counts create nothing.
		number = Mathf.Clamp(number, 0, 10);
		float rowx = 325f;
		float rowy = 300f;
		int secondrow = 3;
		int thirdrow = 8;
		float stepx = -35f;
		float stepy = -100f;
		float rowshiftx = 150f;
		float rowshifty = -100f;
		float x = rowx;
		float y = rowy;
		// Ten-units mode makes the rows tighter and the sprites half-size. Here the second row
		// starts at sprite 5, while the third still starts at sprite 8.
		if (Data.usetenunitsincombat)
		{
			rowx = 325f;
			rowy = 300f;
			secondrow = 5;
			stepx = -20f;
			stepy = -60f;
			rowshiftx = 150f;
			rowshifty = -100f;
			x = rowx;
			y = rowy;
			scale *= 0.5f;
		}
		for (int i = 0; i < number; i++)
		{
			GameObject unit = unitfightgo.CreateChild(spriteid + i.ToString());
			FSpriteComponent spritecomponent = unit.AddComponent<FSpriteComponent>();
			unit.AddComponent<OnDestroyComponent>();
			spritecomponent.ChangeSprite(spriteid + ".png");
			spritecomponent.Parent = spritescontainer;
			spritecomponent.Mirror = mirror;
			spritecomponent.Sprite.scale = scale;
			// Default layout, in layout units before `SpriteScale`: sprites 0 to 2 sit at
			// (325,300), (290,200) and (255,100). Sprite 3 starts a row at (475, 300 - 100 + 50 =
			// 250). Sprite 8 starts the third row at (625, 300 - 100 + 100 = 300).
			if (i == secondrow)
			{
				x = rowx + rowshiftx;
				y = rowy + rowshifty - stepy / 2f;
			}
			if (i == thirdrow)
			{
				x = rowx + 2f * rowshiftx;
				y = rowy + rowshifty - stepy;
			}
			// A lower sprite gets a larger `sortZ`. With sort-by-z on, it is therefore ordered
			// over the sprites above it.
			spritecomponent.Container.sortZ = -y;
			// Defender sprites are measured leftward from the defender background's right edge in
			// the offset scene. This makes the defender layout a mirror image of the attacker
			// layout.
			unit.transform.position = new Vector2(mirror ? (this.offset + Futile.screen.width - Futile.screen.halfWidth / 2f - x * Main.Instance.SpriteScale) : (x * Main.Instance.SpriteScale), y * Main.Instance.SpriteScale);
			x += stepx;
			y += stepy;
			// Aircraft bob 10 units up and down indefinitely, each starting 0.1 s after the
			// previous one so they move out of step. Boats other than submarines receive a delayed
			// rotate message instead.
			if (unitdata.IsPlane)
			{
				iTween.MoveTo(unit, iTween.Hash(new object[]
				{
					"position",
					unit.transform.position + new Vector3(0f, 10f, 0f),
					"delay",
					i * 0.1f,
					"easetype",
					iTween.EaseType.easeInOutSine,
					"looptype",
					iTween.LoopType.pingPong
				}));
			}
			else if (unitdata.IsBoat && unitdata.UnitType != UnitType.Submarine)
			{
				unit.SendMessage("StartRotateAnim", i * 0.1f);
			}
			// In single-fight mode only the first sprite is shown. `FireSoundsAndAnimations` then
			// fires only from visible sprites.
			if (Data.singlefightsanim)
			{
				if (i != 0)
				{
					spritecomponent.Sprite.isVisible = false;
				}
				else
				{
					spritecomponent.Sprite.isVisible = true;
				}
			}
			gameobjects.Add(unit);
		}
		// Sorts by world x, largest first. The last entry, which `DestroyUnitSprite` removes, is
		// therefore the leftmost sprite.
		gameobjects.Sort(new Comparison<GameObject>((GameObject a, GameObject b) => b.transform.position.x.CompareTo(a.transform.position.x)));
	}

	/// <summary>
	/// Removes the last sprite in `list`. The list must not be empty, or indexing at -1 throws. The
	/// sprite's loop tween is stopped so the punch can run. When the punch completes, its "Destroy"
	/// callback is sent to the unit. The sprite leaves the list at once, so the next call takes the
	/// next sprite.
	/// </summary>
	protected void DestroyUnitSprite(UnitDataComponent attacker, FContainer container, List<GameObject> list, AudioSource audiosource)
	{
		int last = list.Count - 1;
		GameObject unit = list[last];
		iTween.Stop(unit);
		// The explosion's effect and sound are chosen by `attacker`, the unit that dealt the
		// damage, not by the unit losing the sprite.
		this.CreateExplosion(attacker, audiosource, unit.transform.position + new Vector3(128f, 32f));
		iTween.PunchPosition(unit, iTween.Hash(new object[]
		{
			"time",
			0.25f,
			"amount",
			new Vector3(15f, 2f, 0f),
			"oncomplete",
			"Destroy"
		}));
		list.RemoveAt(last);
	}

	protected void CreateExplosion(UnitDataComponent attacker, AudioSource audiosource, Vector2 pos)
	{
		// Restores normal pitch, which the BattleShip and HeavyTank shots lower to 0.5 on this
		// shared source.
		audiosource.pitch = 1f;
		string resourceSuffix = Futile.resourceSuffix;
		// Low-definition modes use effect names without the resolution suffix.
		if (Main.Instance.IsLD || Main.Instance.IsLDHD)
		{
			resourceSuffix = string.Empty;
		}
		// Small-arms attackers produce four ground hits instead of one explosion. They play at 0,
		// 0.2, 0.4 and 0.6 s, each jittered up to 50 × `SpriteScale` in x and in y around `pos`,
		// and each with a ricochet sound. These delayed calls are tracked in `invokers` so `Close`
		// can cancel them.
		if (attacker.UnitType == UnitType.Soldier || attacker.UnitType == UnitType.AntiAircraftTank || attacker.UnitType == UnitType.FighterAircraft)
		{
			for (int k = 0; k < 4; k++)
			{
				this.invokers.Add(EventManager.Instance.InvokeInTime(0.2f * k, delegate
				{
					Vector2 pos2 = pos + new Vector2(RXRandom.Range(-50f * Main.Instance.SpriteScale, 50f * Main.Instance.SpriteScale), RXRandom.Range(-50f * Main.Instance.SpriteScale, 50f * Main.Instance.SpriteScale));
					EntityFactory.CreateParticles(fxcontainer, "CFXM_GroundHit" + resourceSuffix, pos2);
					audiosource.PlayOneShot(FSoundManager.GetAudioClip(richochetssounds.Next()), FSoundManager.volume);
				}));
			}
		}
		else
		{
			audiosource.PlayOneShot(FSoundManager.GetAudioClip(explosionsounds.Next()), FSoundManager.volume);
			EntityFactory.CreateParticles(fxcontainer, "CFX_Explosion+Text" + resourceSuffix, pos);
		}
	}

	/// <summary>
	/// Builds both sides and schedules the whole fight in one pass on a shared `timer`. The order
	/// is: attacker volley, defender health ticks, defender return volley, then attacker health
	/// ticks. `Close` runs one second after the last event. Both units must have health, unit-data
	/// and move components.
	/// </summary>
	public void InitFight(GameObject attacker, GameObject defender, float defenderdamage, float attackerdamage, Action actiononclose)
	{
		ConsoleLog.Log("InitFight");
		this.actionOnClose = actiononclose;
		HealthComponent attackerhealth = attacker.GetComponent<HealthComponent>();
		HealthComponent defenderhealth = defender.GetComponent<HealthComponent>();
		UnitDataComponent attackerdata = attacker.GetComponent<UnitDataComponent>();
		UnitDataComponent defenderdata = defender.GetComponent<UnitDataComponent>();
		UnitMoveComponent attackermove = attacker.GetComponent<UnitMoveComponent>();
		UnitMoveComponent defendermove = defender.GetComponent<UnitMoveComponent>();
		if (Data.singlefightsanim)
		{
			this.abackground.isVisible = false;
			this.dbackground.isVisible = false;
		}
		UnitType unitType = attackerdata.UnitType;
		// Ships get the sea background, aircraft get the sky background, and everything else gets
		// the ground background. The defender side is chosen the same way below.
		if (unitType != UnitType.BattleShip && unitType != UnitType.Cruiser && unitType != UnitType.TransportShip && unitType != UnitType.Submarine)
		{
			if (unitType != UnitType.FighterAircraft && unitType != UnitType.Bomber && unitType != UnitType.TransportAircraft)
			{
				this.abackground.ChangeElement("fightbackground");
			}
			else
			{
				this.abackground.ChangeElement("skybackground");
			}
		}
		else
		{
			this.abackground.ChangeElement("seabackground");
		}
		unitType = defenderdata.UnitType;
		if (unitType != UnitType.BattleShip && unitType != UnitType.Cruiser && unitType != UnitType.TransportShip && unitType != UnitType.Submarine)
		{
			if (unitType != UnitType.FighterAircraft && unitType != UnitType.Bomber && unitType != UnitType.TransportAircraft)
			{
				this.dbackground.ChangeElement("fightbackground");
			}
			else
			{
				this.dbackground.ChangeElement("skybackground");
			}
		}
		else
		{
			this.dbackground.ChangeElement("seabackground");
		}
		string attackerspriteid = string.Concat(new string[]
		{
			attackerdata.UnitType.ToString().ToLower(),
			"-",
			attackerdata.Team.ToString().ToLower(),
			"-big"
		});
		if (Data.usetenunitsincombat)
		{
			// One sprite per 10 health in ten-units mode, otherwise one per 20, rounded up in both
			// cases. Health 47 gives 5 or 3 sprites.
			this.CreateSprites(attackerdata, attackerspriteid, (attackerhealth.health + 9) / 10, this.attackergameobjects, this.attackerspritescontainer, 1f, false);
		}
		else
		{
			this.CreateSprites(attackerdata, attackerspriteid, (attackerhealth.health + 19) / 20, this.attackergameobjects, this.attackerspritescontainer, 1f, false);
		}
		string defenderspriteid = string.Concat(new string[]
		{
			defenderdata.UnitType.ToString().ToLower(),
			"-",
			defenderdata.Team.ToString().ToLower(),
			"-big"
		});
		if (Data.usetenunitsincombat)
		{
			this.CreateSprites(defenderdata, defenderspriteid, (defenderhealth.health + 9) / 10, this.defendergameobjects, this.defenderspritescontainer, 1f, true);
		}
		else
		{
			this.CreateSprites(defenderdata, defenderspriteid, (defenderhealth.health + 19) / 20, this.defendergameobjects, this.defenderspritescontainer, 1f, true);
		}
		// Bar values always count 10 health per step, rounded up, whatever the sprite mode.
		int attackerbar = (attackerhealth.health + 9) / 10;
		int defenderbar = (defenderhealth.health + 9) / 10;
		Vector2 center = new Vector2(Futile.screen.halfWidth, Futile.screen.halfHeight);
		// The attacker fires first. The returned `timer` is when its last shot plays.
		float timer = this.FireSoundsAndAnimations(0f, this.attackergameobjects, this.attackergameobjects.Count, attackerdata, this.attackeraudiosource, true);
		// Defender bar value after damage. Health 47 with 20 damage gives (27 + 9) / 10 = 3, so
		// defenderticks = 5 - 3 = 2 ticks.
		int defenderbarafter = ((int)(defenderhealth.health - defenderdamage) + 9) / 10;
		int defenderticks = defenderbar - defenderbarafter;
		int j = 0;
		int k;
		// Each lost bar step is one event, 0.5 s after the previous event. Even-numbered steps
		// remove a defender sprite, and odd-numbered steps only show an explosion in the
		// defender's half. `j` counts the sprites removed. If damage exceeds health, C# division
		// truncates toward zero: for example (-25 + 9) / 10 = -1 gives one extra tick, so the loop
		// stops at the step that empties the bar.
		for (k = 1; k <= defenderticks; k++)
		{
			// `health` and `dsprite` are declared inside the loop, so each scheduled closure
			// captures its own values.
			int health = defenderbar - k;
			bool dsprite = k % 2 == 0;
			if (dsprite)
			{
				j++;
			}
			timer += 0.5f;
			this.invokers.Add(EventManager.Instance.InvokeInTime(timer, delegate
			{
				this.defenderHealthBar.UpdateHealth(health);
				if (dsprite)
				{
					this.DestroyUnitSprite(attackerdata, this.defenderspritescontainer, this.defendergameobjects, this.defenderaudiosource);
				}
				else
				{
					// x falls within 200 units of `offset` beyond the screen centre, which places
					// the explosion in the defender's scene. y is jittered ±400.
					this.CreateExplosion(attackerdata, this.defenderaudiosource, center + new Vector2(RXRandom.Range(this.offset - 200f, this.offset + 200f), RXRandom.Range(-400, 400)));
				}
			}));
			if (health == 0)
			{
				break;
			}
		}
		int attackerbarafter = ((int)(attackerhealth.health - attackerdamage) + 9) / 10;
		int attackerticks = attackerbar - attackerbarafter;
		// The defender returns fire only if it has lost-bar steps to inflict. It fires only from
		// its sprites that this fight does not remove.
		if (attackerticks > 0)
		{
			timer = this.FireSoundsAndAnimations(timer, this.defendergameobjects, this.defendergameobjects.Count - j, defenderdata, this.defenderaudiosource, false);
		}
		// Same scheme as the defender ticks, on the attacker's bar and sprites.
		for (int i = 1; i <= attackerticks; i++)
		{
			int health = attackerbar - i;
			bool dsprite = i % 2 == 0;
			timer += 0.5f;
			this.invokers.Add(EventManager.Instance.InvokeInTime(timer, delegate
			{
				this.attackerHealthBar.UpdateHealth(health);
				if (dsprite)
				{
					this.DestroyUnitSprite(defenderdata, this.attackerspritescontainer, this.attackergameobjects, this.attackeraudiosource);
				}
				else
				{
					this.CreateExplosion(defenderdata, this.attackeraudiosource, center + new Vector2(RXRandom.Range(-200, 200), RXRandom.Range(-400, 400)));
				}
			}));
			if (health == 0)
			{
				break;
			}
		}
		// With 3 attacker shots (0.75 s) and 2 defender ticks, the ticks land at 1.25 s and 1.75
		// s. If the defender inflicts no damage, `Close` then runs at 2.75 s.
		this.trigger.Start(timer + 1f);
		Dictionary<string, object> attackerterrain = Data.TerrainInfos[attackermove.CurrentSector.Sectortype.ToString()] as Dictionary<string, object>;
		// Terrain defense is shown as the terrain's "Defense" value plus one. Aircraft always show
		// 0.
		int attackerdefense = attackerterrain.GetFieldValue("Defense", 0) + 1;
		if (attackerdata.IsPlane)
		{
			attackerdefense = 0;
		}
		this.attackerHealthBar.Update(Game.Instance.GetPlayer(attackerdata.Team).name, attackerbar, attackerdefense, attackerdata.Team);
		Dictionary<string, object> defenderterrain = Data.TerrainInfos[defendermove.CurrentSector.Sectortype.ToString()] as Dictionary<string, object>;
		int defenderdefense = defenderterrain.GetFieldValue("Defense", 0) + 1;
		if (defenderdata.IsPlane)
		{
			defenderdefense = 0;
		}
		this.defenderHealthBar.Update(Game.Instance.GetPlayer(defenderdata.Team).name, defenderbar, defenderdefense, defenderdata.Team);
	}

	/// <summary>
	/// Schedules one shot per sprite among the first `count` entries, each 0.25 s after the
	/// previous one. It returns the advanced timer. In single-fight mode, hidden sprites are
	/// skipped and do not advance the timer. Effects use the plain offsets for the attacker and the
	/// mirrored ones for the defender.
	/// </summary>
	private float FireSoundsAndAnimations(float timer, List<GameObject> gameobjects, int count, UnitDataComponent attackerdata, AudioSource audiosource, bool attacker)
	{
		string resourceSuffix = Futile.resourceSuffix;
		if (Main.Instance.IsLD || Main.Instance.IsLDHD)
		{
			resourceSuffix = string.Empty;
		}
		audiosource.pitch = 1f;
		for (int j = 0; j < count; j++)
		{
			if (!Data.singlefightsanim || gameobjects[j].GetComponent<FSpriteComponent>().Sprite.isVisible)
			{
				timer += 0.25f;
				// Copies the loop index so each closure keeps its own sprite index.
				int index = j;
				this.invokers.Add(EventManager.Instance.InvokeInTime(timer, delegate
				{
					switch (attackerdata.UnitType)
					{
					// Unit types without their own case fire a pistol-style flash with a punch.
					default:
					{
						audiosource.PlayOneShot(FSoundManager.GetAudioClip("FX_Explosion_10"), FSoundManager.volume);
						iTween.PunchPosition(gameobjects[index], iTween.Hash(new object[]
						{
							"time",
							0.25f,
							"amount",
							new Vector3(15f, 0f, 0f)
						}));
						Vector2 flashoffset = (!attacker) ? this.muzzleflashoffsetsmirror[(int)attackerdata.UnitType].Next() : this.muzzleflashoffsets[(int)attackerdata.UnitType].Next();
						flashoffset.Scale(new Vector2(Main.Instance.SpriteScale, Main.Instance.SpriteScale));
						GameObject flash = EntityFactory.CreateParticles(this, "FX Comic MuzzleFlash Pistol BANG" + resourceSuffix, gameobjects[index].transform.position.ToVector2() + flashoffset);
						// The z rotation points the flash at the opponent: +90 for the attacker
						// and -90 for the mirrored defender.
						flash.transform.rotation = Quaternion.Euler(new Vector3(-90f, 0f, attacker ? 90f : -90f));
						break;
					}
					case UnitType.RocketLauncher:
					case UnitType.Cruiser:
					case UnitType.HeavySoldier:
					{
						audiosource.PlayOneShot(FSoundManager.GetAudioClip("RocketFire"), FSoundManager.volume);
						iTween.PunchPosition(gameobjects[index], iTween.Hash(new object[]
						{
							"time",
							0.25f,
							"amount",
							new Vector3(15f, 0f, 0f)
						}));
						Vector2 flashoffset = (!attacker) ? this.muzzleflashoffsetsmirror[(int)attackerdata.UnitType].Next() : this.muzzleflashoffsets[(int)attackerdata.UnitType].Next();
						flashoffset.Scale(new Vector2(Main.Instance.SpriteScale, Main.Instance.SpriteScale));
						GameObject flash = EntityFactory.CreateParticles(this, "FX Comic MuzzleFlash WOOSH" + resourceSuffix, gameobjects[index].transform.position.ToVector2() + flashoffset);
						if (attackerdata.UnitType == UnitType.RocketLauncher)
						{
							// Rocket launchers use 110 instead of 90, which angles their flash
							// further.
							flash.transform.rotation = Quaternion.Euler(new Vector3(-90f, 0f, attacker ? 110f : -110f));
						}
						else
						{
							flash.transform.rotation = Quaternion.Euler(new Vector3(-90f, 0f, attacker ? 90f : -90f));
						}
						break;
					}
					case UnitType.AntiAircraftTank:
					case UnitType.FighterAircraft:
					{
						audiosource.PlayOneShot(FSoundManager.GetAudioClip("heavy-machine-gun"), FSoundManager.volume);
						if (attackerdata.UnitType == UnitType.AntiAircraftTank)
						{
							iTween.ShakePosition(gameobjects[index], iTween.Hash(new object[]
							{
								"time",
								1f,
								"amount",
								new Vector3(15f, 0f, 0f)
							}));
						}
						// Both offsets are drawn when the shot plays. The second flash follows 0.2
						// s later through its own tracked invoker. These offsets are not scaled
						// here because `CreateMuzzleflashFX` applies `SpriteScale` itself.
						Vector2 flashoffset = (!attacker) ? this.muzzleflashoffsetsmirror[(int)attackerdata.UnitType].Next() : this.muzzleflashoffsets[(int)attackerdata.UnitType].Next();
						Vector2 secondflashoffset = (!attacker) ? this.muzzleflashoffsetsmirror[(int)attackerdata.UnitType].Next() : this.muzzleflashoffsets[(int)attackerdata.UnitType].Next();
						this.CreateMuzzleflashFX(gameobjects, index, "FX Comic MuzzleFlash Machine Gun BANG", attacker, flashoffset);
						this.invokers.Add(EventManager.Instance.InvokeInTime(0.2f, delegate
						{
							this.CreateMuzzleflashFX(gameobjects, index, "FX Comic MuzzleFlash Machine Gun BANG", attacker, secondflashoffset);
						}));
						break;
					}
					case UnitType.Soldier:
					case UnitType.Jeep:
					{
						audiosource.PlayOneShot(FSoundManager.GetAudioClip("machine-gun"), FSoundManager.volume);
						iTween.ShakePosition(gameobjects[index], iTween.Hash(new object[]
						{
							"time",
							1f,
							"amount",
							new Vector3(15f, 0f, 0f)
						}));
						Vector2 flashoffset = (!attacker) ? this.muzzleflashoffsetsmirror[(int)attackerdata.UnitType].Next() : this.muzzleflashoffsets[(int)attackerdata.UnitType].Next();
						flashoffset.Scale(new Vector2(Main.Instance.SpriteScale, Main.Instance.SpriteScale));
						GameObject flash = EntityFactory.CreateParticles(this, "FX Comic MuzzleFlash Machine Gun BANG" + resourceSuffix, gameobjects[index].transform.position.ToVector2() + flashoffset);
						flash.transform.rotation = Quaternion.Euler(new Vector3(-90f, 0f, attacker ? 90f : -90f));
						break;
					}
					case UnitType.Bomber:
					{
						audiosource.PlayOneShot(FSoundManager.GetAudioClip("bombdrop"), FSoundManager.volume);
						// The bomb starts at a fixed offset from the aircraft. It falls 300 units
						// and is destroyed when the move completes. Meanwhile a 0.25 s rotate
						// tween reports each update through the "updaterotateanim" message.
						Vector3 bombstart = gameobjects[index].transform.position + new Vector3(50f, -10f, 0f);
						GameObject bomb = gameobjects[index].CreateChild("bomb");
						bomb.transform.position = bombstart;
						bomb.AddComponent<OnDestroyComponent>();
						FSpriteComponent bombsprite = bomb.AddComponent<FSpriteComponent>();
						bombsprite.spriteID = "bomb.png";
						bombsprite.Parent = ((!attacker) ? this.defenderbombscontainer : this.attackerbombscontainer);
						bombsprite.Sprite.anchorX = 0.2f;
						bombsprite.Sprite.anchorY = 0.5f;
						// Moves the bomb behind the sprites container inside its side's bombs
						// container.
						bombsprite.Container.MoveToBack();
						bombsprite.ChangeSprite("bomb.png");
						iTween.MoveTo(bomb, iTween.Hash(new object[]
						{
							"position",
							bombstart + new Vector3(0f, -300f, 0f),
							"easetype",
							iTween.EaseType.easeInSine,
							"oncomplete",
							"Destroy"
						}));
						iTween.RotateTo(bomb, iTween.Hash(new object[]
						{
							"rotation",
							new Vector3(0f, 90f, 0f),
							"time",
							0.25f,
							"easetype",
							iTween.EaseType.linear,
							"onupdate",
							"updaterotateanim"
						}));
						break;
					}
					case UnitType.BattleShip:
					{
						// The lowered pitch stays on this side's source until the next
						// `CreateExplosion` resets it.
						audiosource.pitch = 0.5f;
						audiosource.PlayOneShot(FSoundManager.GetAudioClip("FX_Explosion_03"), FSoundManager.volume);
						iTween.PunchPosition(gameobjects[index], iTween.Hash(new object[]
						{
							"time",
							0.25f,
							"amount",
							new Vector3(15f, 0f, 0f)
						}));
						Vector2 flashoffset = (!attacker) ? this.muzzleflashoffsetsmirror[(int)attackerdata.UnitType].Next() : this.muzzleflashoffsets[(int)attackerdata.UnitType].Next();
						flashoffset.Scale(new Vector2(Main.Instance.SpriteScale, Main.Instance.SpriteScale));
						GameObject flash = EntityFactory.CreateParticles(this, "FX Comic MuzzleFlash Pistol POW" + resourceSuffix, gameobjects[index].transform.position.ToVector2() + flashoffset);
						flash.transform.rotation = Quaternion.Euler(new Vector3(-90f, 0f, attacker ? 90f : -90f));
						break;
					}
					case UnitType.Submarine:
					{
						audiosource.PlayOneShot(FSoundManager.GetAudioClip("waves_01"), FSoundManager.volume);
						Vector3 torpedostart = gameobjects[index].transform.position + new Vector3(50f, 35f, 0f);
						GameObject torpedo = gameobjects[index].CreateChild("bomb");
						torpedo.transform.position = torpedostart;
						torpedo.AddComponent<OnDestroyComponent>();
						FSpriteComponent torpedosprite = torpedo.AddComponent<FSpriteComponent>();
						torpedosprite.spriteID = "bomb.png";
						torpedosprite.Parent = ((!attacker) ? this.defenderbombscontainer : this.attackerbombscontainer);
						torpedosprite.Container.MoveToBack();
						torpedosprite.ChangeSprite("bomb.png");
						// The torpedo travels 500 units toward the opponent: rightward from the
						// attacker, leftward from the mirrored defender. It is destroyed when the
						// move ends.
						if (attacker)
						{
							iTween.MoveTo(torpedo, iTween.Hash(new object[]
							{
								"position",
								torpedostart + new Vector3(500f, 0f, 0f),
								"easetype",
								iTween.EaseType.easeInSine,
								"oncomplete",
								"Destroy"
							}));
						}
						else
						{
							iTween.MoveTo(torpedo, iTween.Hash(new object[]
							{
								"position",
								torpedostart + new Vector3(-500f, 0f, 0f),
								"easetype",
								iTween.EaseType.easeInSine,
								"oncomplete",
								"Destroy"
							}));
						}
						break;
					}
					case UnitType.HeavyTank:
					{
						audiosource.pitch = 0.5f;
						audiosource.PlayOneShot(FSoundManager.GetAudioClip("FX_Explosion_10"), FSoundManager.volume);
						iTween.PunchPosition(gameobjects[index], iTween.Hash(new object[]
						{
							"time",
							0.25f,
							"amount",
							new Vector3(15f, 0f, 0f)
						}));
						Vector2 flashoffset = (!attacker) ? this.muzzleflashoffsetsmirror[(int)attackerdata.UnitType].Next() : this.muzzleflashoffsets[(int)attackerdata.UnitType].Next();
						flashoffset.Scale(new Vector2(Main.Instance.SpriteScale, Main.Instance.SpriteScale));
						GameObject flash = EntityFactory.CreateParticles(this, "FX Comic MuzzleFlash Pistol BANG" + resourceSuffix, gameobjects[index].transform.position.ToVector2() + flashoffset);
						flash.transform.rotation = Quaternion.Euler(new Vector3(-90f, 0f, attacker ? 90f : -90f));
						break;
					}
					case UnitType.Artillery:
					{
						audiosource.PlayOneShot(FSoundManager.GetAudioClip("FX_Explosion_03"), FSoundManager.volume);
						iTween.PunchPosition(gameobjects[index], iTween.Hash(new object[]
						{
							"time",
							0.25f,
							"amount",
							new Vector3(15f, 0f, 0f)
						}));
						Vector2 flashoffset = (!attacker) ? this.muzzleflashoffsetsmirror[(int)attackerdata.UnitType].Next() : this.muzzleflashoffsets[(int)attackerdata.UnitType].Next();
						flashoffset.Scale(new Vector2(Main.Instance.SpriteScale, Main.Instance.SpriteScale));
						GameObject flash = EntityFactory.CreateParticles(this, "FX Comic MuzzleFlash Pistol BANG" + resourceSuffix, gameobjects[index].transform.position.ToVector2() + flashoffset);
						flash.transform.rotation = Quaternion.Euler(new Vector3(-90f, 0f, attacker ? 110f : -110f));
						break;
					}
					}
				}));
			}
		}
		return timer;
	}

	/// <summary>
	/// Spawns a muzzle flash at the sprite's position plus `pos`, after scaling `pos` by
	/// `SpriteScale`. It is rotated to face the opponent, using the same angles as the inline
	/// flashes.
	/// </summary>
	protected void CreateMuzzleflashFX(List<GameObject> gameobjects, int index, string fx, bool attacker, Vector2 pos)
	{
		string resourceSuffix = Futile.resourceSuffix;
		if (Main.Instance.IsLD || Main.Instance.IsLDHD)
		{
			resourceSuffix = string.Empty;
		}
		pos.Scale(new Vector2(Main.Instance.SpriteScale, Main.Instance.SpriteScale));
		GameObject flash = EntityFactory.CreateParticles(this, fx + resourceSuffix, gameobjects[index].transform.position.ToVector2() + pos);
		flash.transform.rotation = Quaternion.Euler(new Vector3(-90f, 0f, attacker ? 90f : -90f));
	}

	public override void HandleAddedToStage()
	{
		// Skip Replay is shown and focusable only during a replay, and focus is rebuilt to match.
		this.btnSkipReplay.isVisible = Game.Instance.IsReplay;
		base.focuslist.Clear();
		base.focuslist.Add(this.btnSkip);
		if (this.btnSkipReplay.isVisible)
		{
			base.focuslist.Add(this.btnSkipReplay);
		}
		base.HandleAddedToStage();
		// Splits the screen: the main camera takes the left half and the second camera the right
		// half. `HandleRemovedFromStage` undoes both changes.
		Futile.instance.CameraHolder.GetComponent<Camera>().rect = new Rect(0f, 0f, 0.5f, 1f);
		this.camera.enabled = true;
		MusicManager.Instance.PlayMusic(MusicManager.Instance.InGameMusic, 0.2f, false);
		// The Back event acts as Skip while the page is shown. The handler is removed using a new
		// delegate of the same target and method, which delegate equality treats as the same
		// handler.
		EventManager.Instance.OnBack += new SimpleDelegate(this.OnSkip);
	}

	public override void HandleRemovedFromStage()
	{
		EventManager.Instance.OnBack -= new SimpleDelegate(this.OnSkip);
		base.HandleRemovedFromStage();
		this.camera.enabled = false;
		// Returns the main camera to full screen after the second camera is turned off.
		Futile.instance.CameraHolder.GetComponent<Camera>().rect = new Rect(0f, 0f, 1f, 1f);
	}
}
