/*
 * Runs a numbered tutorial as a series of speech bubbles over the map. Each step's position, size
 * and unit or building id come from the matching row of Data.TutorialText, and its text comes from
 * the "TUTO" language key. UpdateStep is the only way the step changes. It clears the previous
 * step's touch targets, closes the bubble and runs that step's setup. The setup may lock or unlock
 * parts of the game page, or hook one-shot game events (move finished, attack finished, turn
 * start, unit created, capture, damage) that call UpdateStep again. Then it shows the new bubble.
 * The tutoopen flag lets late callbacks ignore events once Release has run.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using FuturePortPackCore;
using FutilePackCore;
using Facebook.MiniJSON;


/// <summary>
/// Registers itself as a single-touch target while a bubble is shown, so a tap anywhere can advance
/// the tutorial.
/// </summary>
public class TutorialPopup : FSingleTouchableInterface, FCapturedTouchableInterface
{


	/// <summary>
	/// Most recent bubble built by UpdateStep. Show, Close and the step 13 touch handler use it,
	/// and it stays null until the first bubble is shown.
	/// </summary>
	protected FSpeechBubble bubble;
	protected FPseudoHtmlText tutotext;
	protected FToucheableLabel btnprev;
	protected FToucheableLabel btnnext;
	/// <summary>
	/// The same text and button nodes are passed as the content of every bubble, so each new bubble
	/// reuses them.
	/// </summary>
	protected FContainer bubblecontainer = new FContainer();
	/// <summary>
	/// Zero until the first UpdateStep, which clamps it to 1 or higher.
	/// </summary>
	protected int step = 0;

	/// <summary>
	/// Touch targets created for the current step. They are destroyed whenever the step changes and
	/// on Release.
	/// </summary>
	protected List<GameObject> stepobjects = new List<GameObject>();

	/// <summary>
	/// Set by UpdateStep and cleared by Release. Each touch and event handler returns early when it
	/// is false.
	/// </summary>
	protected bool tutoopen;

	public TutorialPopup () {
		// These starting x and y values are replaced in UpdateStep from the bubble size before any
		// bubble is shown.
		float textwidth = 650 * Main.Instance.SpriteScale;
		FTextParams tutostyle = new FTextParams (); tutostyle.kerningOffset = 5;
		tutotext = new FPseudoHtmlText(Main.Instance.MainFont, (int)(32 * Main.Instance.SpriteScale), "tutotext",tutostyle, 650 * Main.Instance.SpriteScale, PseudoHtmlTextAlign.CENTER, 1.0f, this);
		btnprev = new FToucheableLabel(Main.Instance.MainFont, "PREV", (int)(32*Main.Instance.SpriteScale), "Click");
		btnprev.alignment = FLabelAlignment.Left;
		btnprev.color = Color.black;
		btnprev.x = -(textwidth/2)*Main.Instance.SpriteScale;
		btnprev.y = -60;
		btnnext = new FToucheableLabel(Main.Instance.MainFont, "NEXT", (int)(32*Main.Instance.SpriteScale), "Click");
		btnnext.color = Color.black;
		btnnext.alignment = FLabelAlignment.Right;
		btnnext.x = (textwidth/2)*Main.Instance.SpriteScale;
		btnnext.y = -60;
		// With anchorX at 1, the label's right edge sits on its x, mirroring PREV, which grows
		// rightward from the left side.
		btnnext.anchorX = 1;
		bubblecontainer.AddChild(btnprev);
		bubblecontainer.AddChild(btnnext);
		bubblecontainer.AddChild(tutotext);

		btnprev.SignalPress += OnBtnPrev;
		btnnext.SignalPress += OnBtnNext;
	}
		
	/// <summary>
	/// The setter changes step without running any step setup. A later UpdateStep to the same
	/// number then does nothing, because UpdateStep only acts when the clamped step differs.
	/// </summary>
	public int Step {
		get { return step; }
		set { step = value; }
	}

	/// <summary>
	/// At step 1 this clamps back to 1, which equals the old step, so nothing happens.
	/// </summary>
	protected void OnBtnPrev(FToucheableLabel l) {
		UpdateStep(step-1);
	}
	protected void OnBtnNext(FToucheableLabel l) {
		UpdateStep(step+1);
	}


	/// <summary>
	/// Before showing, the manager's visible area is set to the screen inset by 100 on each side,
	/// e.g. a 1280x720 screen gives Rect(100, 100, 1080, 520).
	/// </summary>
	protected FSpeechBubble ShowBubble(Vector2 pos, float width, float height) {
		float border = 100;
		FSpeechBubbleManager.Instance.defaultVisibleArea = new Rect(border, border, Futile.screen.width - border*2,  Futile.screen.height - border*2);
		return FSpeechBubbleManager.Instance.Show(
			bubblecontainer, 
			width, 
			height, 
			FSpeechBubbleManager.Instance.defaultContentMarginX, 
			FSpeechBubbleManager.Instance.defaultContentMarginY, 
			pos, 
			50, 
			50, 
			FSpeechBubbleManager.Instance.defaultBackgroundColor,
			FSpeechBubbleManager.Instance.defaultContainer,
			FSpeechBubbleManager.Instance.defaultVisibleArea
		);
	}

	/// <summary>
	/// Moves the tutorial to nextstep and rebuilds its UI. Touch handlers, event handlers and
	/// Release all come back through here.
	/// </summary>
	public void UpdateStep(int nextstep)
	{
		tutoopen = true;
		int oldstep = step;
		// Clamps to the table, e.g. with 33 rows, 34 becomes 33 and 0 becomes 1.
		step = Math.Max (1, Math.Min (nextstep, Data.TutorialText.Count));

		// A call that lands on the current step changes nothing, not even the bubble.
		if (oldstep != step) {
			ConsoleLog.Log ("Tutorial UpdateStep " + step.ToString ());
			foreach (GameObject go in stepobjects) {
				GameObject.Destroy (go);
			}
			stepobjects.Clear ();

			Close ();
			// The scroll lock is lifted only around the jump to the origin and then set again, so
			// every step starts from the same scroll position.
			Main.Instance.Gamepage.ScrollLock = false;
			Main.Instance.Gamepage.ScrollJumpTo (0, 0);
			Main.Instance.Gamepage.ScrollLock = true;
			// Row whose "Step" field matches the step as text. Fields missing from it read as 0.
			Dictionary<string,object> data = Data.GetItemFromList (Data.TutorialText, "Step", step.ToString ());
			Vector2 mappos = new Vector2 (data.GetFieldValue ("PosX", 0), data.GetFieldValue ("PosY", 0));
			// Tile coordinates become positions, e.g. tile (3,2) with TileSize 64 and offset
			// (32,32) gives (224,160).
			Vector2 pos = new Vector2 (mappos.x * TileMap.Instance.TileSize + EntityFactory.offset.x, mappos.y * TileMap.Instance.TileSize + EntityFactory.offset.y);
			float width = data.GetFieldValue ("Width", 0) * Main.Instance.SpriteScale;
			float height = data.GetFieldValue ("Height", 0) * Main.Instance.SpriteScale;
			int unitid = data.GetFieldValue("UnitID",0);
			btnnext.isVisible = true;
			// From step 20 on, PREV stays hidden so the player cannot step back past that point.
			btnprev.isVisible = step < 20;

			// Steps with no case of their own, such as 10, 14, 28 and 31, clear the selection and
			// hide the menu.
			switch (step) {
			default:
				EventManager.Instance.SelectObject (null);
				Main.Instance.Gamepage.LockMenu (GamePage.MenuState.Hidden);
				// no specific step actions
				break;
			// The opening steps clear the selection and lock both info panels.
			case 1:
			case 2:
				EventManager.Instance.SelectObject (null);
				Main.Instance.Gamepage.LockMenu (GamePage.MenuState.Hidden);
				Main.Instance.Gamepage.Lockunitinfos = true;
				Main.Instance.Gamepage.Lockterraininfos = true;
				break;
			case 4:
			case 5:
				Main.Instance.Gamepage.LockMenu (GamePage.MenuState.Hidden);
				Main.Instance.Gamepage.Lockunitinfos = true;
				Main.Instance.Gamepage.Lockterraininfos = true;
				break;
			// NEXT is hidden, so only the "Select Me" marker drawn over the unit can advance the
			// step. The marker's position adds the map container's position to the unit's
			// position.
			case 3:
			case 11:
				TileMap.Instance.MoveCursor ((int)mappos.x, (int)mappos.y);
				Main.Instance.Gamepage.Lockunitinfos = true;
				Main.Instance.Gamepage.Lockterraininfos = true;
				Main.Instance.Gamepage.LockMenu (GamePage.MenuState.Hidden);
				btnnext.isVisible = false;
				GameObject soldierunit = Game.Instance.GetUnitById (unitid);
				GameObject infobulle = EntityFactory.CreateInfoBulle (Futile.stage, soldierunit.transform.position + Main.Instance.Gamepage.MapContainer.GetPosition ().ToVector3(), "Select Me");
				ToucheableComponent ctoouche = infobulle.AddComponent<ToucheableComponent> ();
				ctoouche.expansionAmount = 30;
				ctoouche.touchpriority = 20;
				ctoouche.OnTouch += () => {
					UnityEngine.Object.Destroy(infobulle);
					EventManager.Instance.SelectObject(soldierunit);
					UpdateStep(step+1);
				};
				stepobjects.Add(infobulle);

				break;
			// The bubble moves to the right side of the screen, below the middle. The unit info
			// panel is unlocked, the unit is selected anew after clearing the selection, and the
			// panel is moved to Position2.
			case 6:
				GameObject infounit = Game.Instance.GetUnitById (unitid);
				pos = new Vector2 (Futile.screen.width - 150 * Main.Instance.SpriteScale, Futile.screen.halfHeight - 150 * Main.Instance.SpriteScale);
				Main.Instance.Gamepage.Lockunitinfos = false;
				Main.Instance.Gamepage.Unitinfosstate = GamePage.MenuState.Hidden;
				Main.Instance.Gamepage.LockMenu (GamePage.MenuState.Hidden);
				EventManager.Instance.SelectObject(null);
				EventManager.Instance.SelectObject(infounit);
				Main.Instance.Gamepage.CheckMoveUnitInfos (GamePage.MenuState.Position2);
				break;
			// Same pattern as step 6 for the terrain panel, with the bubble above the middle.
			case 7:
				TileMap.Instance.MoveCursor ((int)mappos.x, (int)mappos.y);
				GameObject terrainunit = Game.Instance.GetUnitById (unitid);
				pos = new Vector2 (Futile.screen.width - 150 * Main.Instance.SpriteScale, Futile.screen.halfHeight + 150 * Main.Instance.SpriteScale);
				Main.Instance.Gamepage.Lockunitinfos = false;
				Main.Instance.Gamepage.Lockterraininfos = false;
				Main.Instance.Gamepage.Terraininfosstate = GamePage.MenuState.Hidden;
				Main.Instance.Gamepage.LockMenu (GamePage.MenuState.Hidden);
				EventManager.Instance.SelectObject(null);
				EventManager.Instance.SelectObject(terrainunit);
				Main.Instance.Gamepage.CheckMoveTerrainInfos (GamePage.MenuState.Position2);
				break;
			case 16:
				Main.Instance.Gamepage.LockMenu (GamePage.MenuState.Hidden);
				break;
			// The "Move here" marker is placed at pos less the map offset. Touching it sends a
			// ground touch at the step's tile and then advances.
			case 8:
				TileMap.Instance.MoveCursor ((int)mappos.x, (int)mappos.y);
				btnnext.isVisible = false;
				Main.Instance.Gamepage.LockMenu (GamePage.MenuState.Hidden);

				GameObject infobulle2 = EntityFactory.CreateInfoBulle (Futile.stage, pos - EntityFactory.offset, "Move here");
				ToucheableComponent ctoouche2 = infobulle2.AddComponent<ToucheableComponent> ();
				ctoouche2.expansionAmount = 30;
				ctoouche2.touchpriority = 20;
				ctoouche2.OnTouch += () => {
					EventManager.Instance.TouchGround((int)mappos.x, (int)mappos.y);
					UnityEngine.Object.Destroy(infobulle2);
					UpdateStep(step+1);
				};
				stepobjects.Add(infobulle2);
				break;
			// An invisible target at the step position sends the ground touch and advances.
			case 9:
				btnnext.isVisible = false;
				Main.Instance.Gamepage.LockMenu (GamePage.MenuState.Hidden);
				GameObject invisible1 = EntityFactory.CreateInvisibleObject (Futile.stage, pos);
				ToucheableComponent ctoouch = invisible1.AddComponent<ToucheableComponent> ();
				ctoouch.expansionAmount = 30;
				ctoouch.touchpriority = 20;
				ctoouch.OnTouch += () => {
					if(!tutoopen) { return; }
					EventManager.Instance.TouchGround((int)mappos.x, (int)mappos.y);
					UnityEngine.Object.Destroy(invisible1);
					UpdateStep(step+1);
				};
				stepobjects.Add(invisible1);
				break;
			// Here the ground touch alone does not advance. The step changes when the data unit
			// finishes moving, and that handler then clears every move-finished subscriber on the
			// unit.
			case 12:
			case 30:
				TileMap.Instance.MoveCursor ((int)mappos.x, (int)mappos.y);
				btnnext.isVisible = false;
				Main.Instance.Gamepage.LockMenu (GamePage.MenuState.Hidden);
				GameObject invisible2 = EntityFactory.CreateInvisibleObject (Futile.stage, pos);
				ToucheableComponent ctoouch2 = invisible2.AddComponent<ToucheableComponent> ();
				ctoouch2.expansionAmount = 30;
				ctoouch2.touchpriority = 20;
				ctoouch2.OnTouch += () => {
					if(!tutoopen) { return; }
					EventManager.Instance.TouchGround((int)mappos.x, (int)mappos.y);
				};
				stepobjects.Add(invisible2);
				// wait for movement finish to go to next step
				GameObject unitgameobject = Game.Instance.GetUnitById (unitid);
				UnitMoveComponent unitmove = unitgameobject.GetUnitMove ();
				unitmove.OnMoveFinished += () => {
					if(!tutoopen) { return; }
					UpdateStep(step+1);
					unitmove.ClearMoveFinishedEvent();
				};
				break;
			// Touching removes the bubble at once and hooks the enemy's attack-finished event
			// before starting the first entry of TargetUnits. The step advances only when the
			// attack ends.
			case 13:
				TileMap.Instance.MoveCursor ((int)mappos.x, (int)mappos.y);
				btnnext.isVisible = false;
				Main.Instance.Gamepage.LockMenu (GamePage.MenuState.Hidden);
				GameObject enemygameobject = Game.Instance.GetUnitById (unitid);
				UnitCombatComponent enemycombat = enemygameobject.GetComponent<UnitCombatComponent> ();
				GameObject invisible3 = EntityFactory.CreateInvisibleObject (Futile.stage, pos);
				ToucheableComponent ctoouch3 = invisible3.AddComponent<ToucheableComponent> ();
				ctoouch3.expansionAmount = 30;
				ctoouch3.touchpriority = 20;
				ctoouch3.OnTouch += () => {
					if(!tutoopen) { return; }
					bubble.RemoveFromContainer();
					GameObject.Destroy(invisible3);
					enemycombat.OnAttackFinished += () => {
						if(!tutoopen) { return; }
						enemycombat.ClearAttackFinishedEvent();
						UpdateStep(step+1);
					};
					enemycombat.TargetUnits[0].Start();
				};
				stepobjects.Add(invisible3);
				break;
			// Unlocks the menu and bumps the end-turn button. NextStep advances at the next turn
			// start and unsubscribes itself.
			case 15:
				EventManager.Instance.OnStartTurn += NextStep;
				Main.Instance.Gamepage.UnlockMenu(GamePage.MenuState.Position2);
				btnnext.isVisible = false;
				Main.Instance.Gamepage.BumpEndTurnBtn();
				break;
			// Scripted sequence with fixed ids rather than data. Unit 3 moves to sector (11,3),
			// then unit 2 checks attacks from its own sector and starts the first target. When
			// that attack ends, the turn is ended and the next turn start advances the step. No
			// bubble is shown for this step.
			case 17:
				Main.Instance.Gamepage.LockMenu (GamePage.MenuState.Hidden);
				btnnext.isVisible = false;
				GameObject unitgameobject2 = Game.Instance.GetUnitById (3);
				GameObject enemygameobject2 = Game.Instance.GetUnitById (2);
				UnitMoveComponent unitmove2 = unitgameobject2.GetUnitMove ();
				unitmove2.OnMoveFinished += () => {
					if(!tutoopen) { return; }
					UnitCombatComponent unitcombat = enemygameobject2.GetComponent<UnitCombatComponent> ();
					unitcombat.CheckForAttacks(enemygameobject2.GetUnitMove().CurrentSector);
					unitcombat.OnAttackFinished += () => {
						if(!tutoopen) { return; }
						unitcombat.ClearAttackFinishedEvent();
						EventManager.Instance.OnStartTurn += NextStep;
						EventManager.Instance.EndTurn();
					};
					unitcombat.TargetUnits[0].Start();
				};
				unitmove2.StartMove(TileMap.Instance.GetSector(11,3));
				break;
			// The bubble sits at unit 1's position. EndAITurn stays subscribed after this step, so
			// every later Axis turn is ended, until Release removes it.
			case 18:
				Main.Instance.Gamepage.LockMenu (GamePage.MenuState.Hidden);
				pos = Game.Instance.GetUnitById (1).transform.position;
				EventManager.Instance.OnStartTurn += EndAITurn;
				break;
			case 19:
				TileMap.Instance.MoveCursor ((int)mappos.x, (int)mappos.y);
				btnnext.isVisible = false;
				GameObject soldier = Game.Instance.GetUnitById (unitid);
				Main.Instance.Gamepage.LockMenu (GamePage.MenuState.Hidden);
				GameObject invisible4 = EntityFactory.CreateInvisibleObject (Futile.stage, pos);
				ToucheableComponent ctoouch4 = invisible4.AddComponent<ToucheableComponent> ();
				ctoouch4.expansionAmount = 50;
				ctoouch4.touchpriority = 20;
				ctoouch4.OnTouch += () => {
					if(!tutoopen) { return; }
					EventManager.Instance.SelectObject(soldier);
					GameObject.Destroy(invisible4);
					UpdateStep(step+1);
				};
				stepobjects.Add(invisible4);
				break;
			// Only the first move of unit 0 swaps the ground target for one that sends an action
			// to the data building. Damage to that building advances the step, and both PREV and
			// NEXT stay hidden.
			case 20:
				TileMap.Instance.MoveCursor ((int)mappos.x, (int)mappos.y);
				Main.Instance.Gamepage.LockMenu (GamePage.MenuState.Hidden);
				GameObject targetbuilding = Game.Instance.GetBuildingById (unitid);
				BuildingComponent targetcmpt = targetbuilding.GetComponent<BuildingComponent>();
				btnprev.isVisible = false;
				btnnext.isVisible = false;
				GameObject invisible8 = EntityFactory.CreateInvisibleObject (Futile.stage, pos);
				ToucheableComponent ctoouch8 = invisible8.AddComponent<ToucheableComponent> ();
				ctoouch8.expansionAmount = 30;
				ctoouch8.touchpriority = 20;
				ctoouch8.OnTouch += () => {
					if(!tutoopen) { return; }
					EventManager.Instance.TouchGround((int)mappos.x, (int)mappos.y);
				};
				stepobjects.Add(invisible8);
				GameObject firstunit = Game.Instance.GetUnitById (0);
				UnitMoveComponent firstunitmove = firstunit.GetUnitMove ();
				// Like step 12, the handler clears all move-finished subscribers on the unit, so only
				// this move creates the touch target and later moves of unit 0 do not.
				firstunitmove.OnMoveFinished += () => {
					UnityEngine.Object.Destroy(invisible8);
					GameObject invisible9 = EntityFactory.CreateInvisibleObject (Futile.stage, pos);
					ToucheableComponent ctoouch9 = invisible9.AddComponent<ToucheableComponent> ();
					ctoouch9.expansionAmount = 30;
					ctoouch9.touchpriority = 20;
					ctoouch9.OnTouch += () => {
						if(!tutoopen) { return; }

						// Same action dictionary as steps 21 and 22, with the building id taken
						// from the step's data.
						Dictionary<string,object> item = new Dictionary<string, object> ();
						item ["bid"] = unitid;
						item ["type"] = 3;
						item ["uid"] = 0;
						item ["d"] = 10;
						targetcmpt.ExecuteAction (item, false, false);
					};
					stepobjects.Add(invisible9);
					firstunitmove.ClearMoveFinishedEvent();
				};
				targetcmpt.OnDamage += (o) => {
					targetcmpt.ClearDamageEvent();
					UpdateStep (step + 1);
				};
				break;
			// Capturing the data building advances the step. At 22, NEXT stays visible, so either
			// a tap or the capture can move on.
			case 21:
			case 22:
				btnprev.isVisible = false;
				if (step == 21) {
					btnnext.isVisible = false;
				}
				Main.Instance.Gamepage.UnlockMenu(GamePage.MenuState.Position1);
				GameObject building = Game.Instance.GetBuildingById (unitid);
				BuildingComponent buildcmpt = building.GetComponent<BuildingComponent>();
				buildcmpt.OnCapture += (o) => {
					buildcmpt.ClearCaptureEvent();
					UpdateStep (step + 1);
				};
				GameObject invisible5 = EntityFactory.CreateInvisibleObject (Futile.stage, pos);
				ToucheableComponent ctoouch5 = invisible5.AddComponent<ToucheableComponent> ();
				ctoouch5.expansionAmount = 30;
				ctoouch5.touchpriority = 20;
				ctoouch5.OnTouch += () => {
					if(!tutoopen) { return; }

					Dictionary<string,object> item = new Dictionary<string, object> ();
					item ["bid"] = unitid;
					item ["type"] = 3;
					item ["uid"] = 0;
					item ["d"] = 10;
					buildcmpt.ExecuteAction (item, false, false);
				};
				stepobjects.Add(invisible5);
				break;
			// The building is selected after advancing, so the next step's setup does not undo
			// that selection.
			case 23:
			case 25:
				TileMap.Instance.MoveCursor ((int)mappos.x, (int)mappos.y);
				btnnext.isVisible = false;
				Main.Instance.Gamepage.LockMenu (GamePage.MenuState.Hidden);
				GameObject Building = Game.Instance.GetBuildingById (unitid);
				GameObject invisible6 = EntityFactory.CreateInvisibleObject (Futile.stage, pos);
				ToucheableComponent ctoouch6 = invisible6.AddComponent<ToucheableComponent> ();
				ctoouch6.expansionAmount = 30;
				ctoouch6.touchpriority = 20;
				ctoouch6.OnTouch += () => {
					if(!tutoopen) { return; }
					UpdateStep(step+1);
					EventManager.Instance.SelectObject(Building);
				};
				stepobjects.Add(invisible6);
				break;
			// Waits for any unit to be created. The handler unsubscribes itself.
			case 24:
			case 26:
				btnnext.isVisible = false;
				Main.Instance.Gamepage.LockMenu (GamePage.MenuState.Hidden);
				Game.Instance.OnUnitCreate += NextStepOnUnitCreate;
				break;
			// Unlocks the menu and advances at the next turn start.
			case 27:
				Main.Instance.Gamepage.UnlockMenu(GamePage.MenuState.Position1);
				EventManager.Instance.OnStartTurn += NextStep;
				btnnext.isVisible = false;
				break;
			// A touch sends the ground touch, selects the data unit and advances.
			case 29:
				TileMap.Instance.MoveCursor ((int)mappos.x, (int)mappos.y);
				btnnext.isVisible = false;
				Main.Instance.Gamepage.LockMenu (GamePage.MenuState.Hidden);
				GameObject unit = Game.Instance.GetUnitById (unitid);
				GameObject invisible7 = EntityFactory.CreateInvisibleObject (Futile.stage, pos);
				ToucheableComponent ctoouch7 = invisible7.AddComponent<ToucheableComponent> ();
				ctoouch7.expansionAmount = 30;
				ctoouch7.touchpriority = 20;
				ctoouch7.OnTouch += () => {
					if(!tutoopen) { return; }
					EventManager.Instance.TouchGround((int)mappos.x, (int)mappos.y);
					EventManager.Instance.SelectObject(unit);
					UpdateStep(step+1);
				};
				stepobjects.Add(invisible7);
				break;
			// Unlocks the menu and both info panels.
			case 32:
				Main.Instance.Gamepage.UnlockMenu(GamePage.MenuState.Position1);
				Main.Instance.Gamepage.Lockunitinfos = false;
				Main.Instance.Gamepage.Lockterraininfos = false;
				Main.Instance.Gamepage.ScrollLock = false;
				break;
			// Closes without showing a new bubble.
			case 33:
				Close ();

				break;
			}

			// The bubble is shown for every step except 17 and 33. Buttons sit 25 inside each
			// bubble edge, a third of the height down, e.g. width 500 and height 300 place them at
			// x ±225 and y -100.
			if (step != 17 && step != 33) {
				bubble = ShowBubble (pos, width, height);
				tutotext.SetTextAndWidth(
					"<style text-color='#000000'>" + Language.Get("TUTO" + step.ToString()) + "</style>",
					bubble.width
				);
				btnprev.x = -(bubble.width-50)/2;
				btnnext.x = (bubble.width-50)/2;
				btnprev.y = -height/3;
				btnnext.y = -height/3;
				Show ();
			}

		}

	}
	/// <summary>
	/// Unsubscribes before advancing, so a single turn start moves the tutorial only one step.
	/// </summary>
	protected void NextStep(Team t) {
		EventManager.Instance.OnStartTurn -= NextStep;
		UpdateStep (step + 1);
	}
	protected void StartTurnEndTurn(Team t) {
		EventManager.Instance.OnStartTurn -= StartTurnEndTurn;
		EventManager.Instance.EndTurn ();
	}

	
	/// <summary>
	/// Ends only Axis turns, and does so one frame later. It stays subscribed.
	/// </summary>
	protected void EndAITurn(Team t) {
		if (t == Team.Axis) {
			EventManager.Instance.InvokeNextFrame (EventManager.Instance.EndTurn);
		}
	}

	/// <summary>
	/// Fires for one created unit only, then unsubscribes.
	/// </summary>
	protected void NextStepOnUnitCreate(object o) {
		Game.Instance.OnUnitCreate -= NextStepOnUnitCreate;
		UpdateStep (step + 1);
	}


	/// <summary>
	/// Runs each logic step while a bubble is open. It is ignored while the fight page is visible,
	/// and joystick buttons 0 or 5 advance only when NEXT is shown.
	/// </summary>
	protected void UpdateInputs(float dt)
	{
		// fix if fight
		if (Main.Instance.Unitfightpage.isVisible) {
			return;
		}

		if (Input.GetKeyDown (KeyCode.JoystickButton0) || Input.GetKeyDown (KeyCode.JoystickButton5)) {
			if (btnnext.isVisible) {
				OnBtnNext (null);
				return;
			}
		}
		if (Input.GetKeyDown(KeyCode.JoystickButton1) || Input.GetKeyDown(KeyCode.JoystickButton4)) {
			OnBtnPrev(null);
		}
	}

	/// <summary>
	/// Needs bubble to be set first. Each Show adds one UpdateInputs subscription and a touch
	/// target, which the matching Close removes; UpdateStep always closes before showing.
	/// </summary>
	public void Show()
	{
		EventManager.Instance.StepLogic += UpdateInputs;
		Main.Instance.Gamepage.ScrollLock = true;
		Futile.stage.AddChild(bubble);
		FSpeechBubbleManager.TransitionPop(bubble);
		Futile.touchManager.AddSingleTouchTarget(this);
	}

	/// <summary>
	/// The null check lets Close run before any bubble has been shown, as on the first UpdateStep.
	/// </summary>
	public void Close()
	{
		EventManager.Instance.StepLogic -= UpdateInputs;
		Main.Instance.Gamepage.ScrollLock = false;
		if (bubble != null) {
			FSpeechBubbleManager.TransitionFadeOut (bubble, 0.2f);
		}
		Futile.touchManager.RemoveSingleTouchTarget(this);
	}

	/// <summary>
	/// Ends the tutorial, removes its turn hooks and returns the game page to normal use.
	/// </summary>
	public void Release() {
		tutoopen = false;
		foreach(GameObject go in stepobjects) {
			GameObject.Destroy(go);
		}
		stepobjects.Clear ();
		// Also sweeps any leftover object named "InvisibleObject" over the next frames.
		Main.Instance.StartCoroutine (CheckInvisibleObjects ());
		EventManager.Instance.OnStartTurn -= NextStep;
		EventManager.Instance.OnStartTurn -= EndAITurn;
		// The final bubble and its step objects are torn down by moving to a step beyond the last.
		// UpdateStep sets tutoopen again, so it is cleared once more for queued callbacks to ignore.
		UpdateStep (Data.TutorialText.Count + 1);
		tutoopen = false;
		Close ();
		EventManager.Instance.OnStartTurn -= EndAITurn;
		Main.Instance.Gamepage.Lockunitinfos = false;
		Main.Instance.Gamepage.Lockterraininfos = false;
		Main.Instance.Gamepage.UnlockMenu (GamePage.MenuState.Hidden);
	}

	/// <summary>
	/// Finds and destroys one object per frame. The loop ends after the first frame in which Find
	/// returns null.
	/// </summary>
	public IEnumerator CheckInvisibleObjects() {
		GameObject go = null;
		do {
			go = GameObject.Find ("InvisibleObject");
			UnityEngine.Object.Destroy(go);
			ConsoleLog.Log ("An InvisibleObject was remaining");
			yield return new WaitForEndOfFrame ();
		} while (go != null);
	}
	
	
	/// <summary>
	/// Returning true keeps the touch so its end reaches HandleSingleTouchEnded. At step 33 the
	/// touch is declined.
	/// </summary>
	public bool HandleSingleTouchBegan(FTouch touch)
	{
		switch (step) {
		case 33:
			return false;
		default:
			break;
		}
		return true;
	}

	public void HandleSingleTouchMoved(FTouch touch)
	{

	}

	/// <summary>
	/// A tap anywhere acts like NEXT while that button is visible.
	/// </summary>
	public void HandleSingleTouchEnded(FTouch touch)
	{
		if (btnnext.isVisible) {
			UpdateStep (step + 1);
		}
	}

	public void HandleSingleTouchCanceled(FTouch touch)
	{

	}

	public int touchPriority {
		get { return 10; }	
	}
}
