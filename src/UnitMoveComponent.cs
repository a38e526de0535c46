/*
 * Handles a unit's movement on the tile map. Selecting the unit floods the reachable sectors
 * outward from its own sector by terrain cost, highlights them and adds overlays for loading,
 * merging, capturing or dropping units. A first tap on a reached sector draws path arrows, and a
 * second tap on it records a move action. ExecuteAction runs that action: it repeats the reach
 * search, turns the parent chain into a path, moves occupancy at once, then steps the sprite along
 * the path on each StepLogic tick until MoveFinished. Sectors hold shared search state (parent,
 * Moves, g/f, opened/closed) that each search resets across the whole map, so two searches must
 * not overlap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnitMoveComponent : MonoBehaviorWithUnitData
{
	/// <summary>
	/// Filled by VisitSectors and returned by GetMoveableSectors. For a transported unit it is
	/// swapped for a fresh neighbor list, so callers should not keep an older reference.
	/// </summary>
	protected List<TileSector> moveable = new List<TileSector>();
	/// <summary>
	/// Raised at the very end of MoveFinished. A merge adds a handler here that destroys this unit,
	/// and ClearMoveFinishedEvent strips every handler.
	/// </summary>
	public event SimpleDelegate OnMoveFinished;
	/// <summary>
	/// Duration of one sector step, in the units of the dt passed to UpdateMove. It is also the
	/// audio fade time.
	/// </summary>
	protected const float speed = 0.25f;
	/// <summary>
	/// Cost of a diagonal step in FindPath's g value.
	/// </summary>
	protected const float SQRT2 = 1.4142135f;
	
	public TileSector CurrentSector
	{
		get { return currentsector; }
		set { currentsector = value; }
	}
	
	public TileSector TargetSector
	{
		get { return targetsector; }
	}
	
	public bool IsMoving
	{
		get { return moving; }
	}
	
	/// <summary>
	/// The sector the unit occupies. A carried unit shares its carrier's sector.
	/// </summary>
	protected TileSector currentsector;
	/// <summary>
	/// The sector the sprite is moving toward during the current step.
	/// </summary>
	protected TileSector nextsector;
	/// <summary>
	/// The chosen destination, or null when none is set. ExecuteAction may move it closer if the
	/// path is cut.
	/// </summary>
	protected TileSector targetsector;
	/// <summary>
	/// Built by backtrace with the start sector first. During a move it holds only the sectors
	/// still to enter after nextsector.
	/// </summary>
	protected List<TileSector> path;
	protected List<GameObject> patharrows = new List<GameObject>();
	/// <summary>
	/// Overlays whose alpha Update pulses. When this list is empty the pulse phase resets.
	/// </summary>
	protected List<GameObject> captureoverlays = new List<GameObject>();
	protected GameObject capturetarget;
	
	/// <summary>
	/// Open set for FindPath. openListPop scans it in full rather than using a heap.
	/// </summary>
	protected List<TileSector> openList = new List<TileSector>();
	/// <summary>
	/// Time spent in the current step. UpdateMove resets it to zero at each new sector.
	/// </summary>
	protected float timer;
	
	/// <summary>
	/// Blocks a second selection of the same unit from subscribing its handlers twice.
	/// </summary>
	protected bool selected;
	protected bool moving;
	
	protected float time;
	
	/// <summary>
	/// Only turn and selection events are subscribed here. The touch, unselect and StepLogic
	/// handlers are added later, and OnDisable removes all of them.
	/// </summary>
	public void Start()
	{
		EventManager.Instance.OnStartTurn += this.OnStartTurn;
		EventManager.Instance.OnSelectObject += this.OnSelectObject;
	}
	
	#region EVENTS
	
	/// <summary>
	/// The sector is cleared only if this unit is its occupant, because a carried unit shares the
	/// sector with its carrier and must not evict it.
	/// </summary>
	public void OnDisable()
	{
		if (currentsector.Unit == gameObject)
		{
			currentsector.Unit = null;
		}
		ClearPathArrows();
		ClearOverlays();
		ClearMoveFinishedEvent();
		DestroyCaptureTarget();
		EventManager.Instance.OnTouchGround -= this.OnTouchGround;
		EventManager.Instance.StepLogic -= this.UpdateMove;
		EventManager.Instance.OnStartTurn -= this.OnStartTurn;
		EventManager.Instance.OnSelectObject -= this.OnSelectObject;
		EventManager.Instance.OnUnSelectObject -= this.OnUnSelect;
	}
	
	public void OnStartTurn(Team playerteam)
	{
		this.UnitData.HasAttacked = false;
		this.UnitData.HasMoved = false;
		this.UnitData.SetActive();
	}
	
	public void ClearMoveFinishedEvent()
	{
		if (OnMoveFinished != null)
		{
			// GetInvocationList returns an array, so removing handlers while looping over it does
			// not disturb the loop.
			foreach (SimpleDelegate del in OnMoveFinished.GetInvocationList())
			{
				OnMoveFinished -= del;
			}
		}
	}
	
	#endregion
	
	
	/// <summary>
	/// Each tuple holds a sector, the sector it was reached from, and the range left on arrival. A
	/// sector is accepted only when the range left after paying its cost beats its stored Moves.
	/// The result is stored as Moves, the parent is recorded, and the neighbors form the next wave,
	/// which is handled recursively. Example: MoveRange 3 from the start. A cost-1 plain beside it
	/// gets Moves 2. A cost-2 forest beyond that gets 0 and expands no further.
	/// </summary>
	public void VisitSectors(List<Tuple<TileSector, TileSector, int>> openlist, Action<TileSector> actiononsector = null, bool localplayer = false)
	{
		List<Tuple<TileSector, TileSector, int>> newlist = new List<Tuple<TileSector, TileSector, int>>();
		
		foreach (var element in openlist)
		{
			TileSector sector = element.Item1;
			TileSector parent = element.Item2;
			int range = element.Item3;
			var istransporter = false;
			var carryonlyinfantry = false;
			var ismergetarget = false;
			
			if (sector.Unit != null)
			{
				var data = sector.Unit.GetComponent<UnitDataComponent>();
				var targethealth = sector.Unit.GetComponent<HealthComponent>();
				var selfhealth = gameObject.GetComponent<HealthComponent>();
				// A visible enemy blocks the sector outright. A hidden enemy is searched through
				// like a free tile; ExecuteAction later cuts the path at it.
				if (data.Team != UnitData.Team && data.IsVisible)
				{
					continue;
				}
				
				// Only a friendly unit can be boarded or merged with; a hidden enemy offers neither.
				istransporter = data.IsTransporter && data.Team == UnitData.Team;
				carryonlyinfantry = data.CarryOnlyInfantry;
				// A merge needs the same team and unit type, with both units below 100 health.
				ismergetarget = data.Team == UnitData.Team && data.UnitType == UnitData.UnitType && selfhealth.health < 100 && targethealth.health < 100;
			}
			
			var terraininfo = Data.TerrainInfos[sector.Sectortype.ToString()] as Dictionary<string, object>;
			// A cost of 0, which is also the result when the key is missing, makes the terrain
			// impassable for this move class.
			int cost = terraininfo.GetFieldValue(UnitData.MoveClass + "Cost", 0);
			
			// Because && binds tighter than ||, this reads (carry-only-infantry and self is
			// infantry) or the carrier takes anyone. Such a carrier can be entered even on terrain
			// this unit can't cross.
			bool istransportertarget = istransporter && (carryonlyinfantry && UnitData.IsInfantry || !carryonlyinfantry);
			
			if (cost > 0 || istransportertarget)
			{
				if (sector.Moves < range - cost)
				{
					// The unit's own sector is entered without paying its terrain cost.
					if (sector != CurrentSector)
					{
						range -= cost;
					}
					sector.parent = parent;
					sector.Moves = range;
					
					if (actiononsector != null)
					{
						actiononsector(sector);
					}
					
					// Only empty sectors are plain destinations. Occupied sectors are still
					// searched through, but they become destinations only when boarding, and merge
					// targets only get an overlay.
					if (sector.Unit == null)
					{
						this.moveable.Add(sector);
					}
					else if (localplayer && ismergetarget && sector != currentsector)
					{
						//add join overlay
						if (!Game.Instance.IsReplay)
						{
							// The overlay's tap is routed through TouchGround, so it follows the
							// same two-tap target and confirm flow as tapping the tile.
							captureoverlays.Add(EntityFactory.CreateJoinTarget(TileMap.Instance.Overlaylayer, sector.GetPosition(), () =>
								{
									EventManager.Instance.TouchGround(sector.MapX, sector.MapY);
								}));
						}
					}
					else if (istransportertarget)
					{
						var transportdata = sector.Unit.GetComponent<UnitDataComponent>();
						if (localplayer && transportdata.IsTransporter && transportdata.CarriedUnits.Count < transportdata.TransportCapacity)
						{
							// Infantry can board any carrier with room. Other ground units can
							// board only a TransportShip.
							if (UnitData.IsInfantry || (transportdata.UnitType == UnitType.TransportShip && UnitData.IsGroundUnit))
							{
								this.moveable.Add(sector);
								if (!Game.Instance.IsReplay)
								{
									captureoverlays.Add(EntityFactory.CreateLoadTarget(TileMap.Instance.Overlaylayer, sector.GetPosition(), () =>
										{
											EventManager.Instance.TouchGround(sector.MapX, sector.MapY);
										}));
								}
							}
						}
					}
					//add capture overlay
					if (localplayer && sector.Unit == null && sector.Sectortype == SectorType.City && this.unitdata.IsInfantry)
					{
						// This assumes every City sector has a Building.
						var targetbuilding = sector.Building.GetComponent<BuildingComponent>();
						if (targetbuilding.Team != UnitData.Team)
						{
							captureoverlays.Add(EntityFactory.CreateSectorOverlay(OverlayType.Capture, TileMap.Instance.Overlaylayer, sector.GetPosition()));
						}
					}
					
					// Neighbors are queued even if already visited. The Moves check in the next
					// wave drops any that don't improve.
					if (range > 0)
					{
						var neighbors = TileMap.Instance.GetNeighbors(sector);
						foreach (TileSector neighbor in neighbors)
						{
							newlist.Add(new Tuple<TileSector, TileSector, int>(neighbor, sector, range));
						}
					}
				}
			}
		}
		
		if (newlist.Count > 0)
		{
			VisitSectors(newlist, actiononsector, localplayer);
		}
	}
	
	/// <summary>
	/// The do/while reads sectors[0] before checking the count, so the list must not be empty when
	/// this is called.
	/// </summary>
	protected void RemoveNotMoveableSectors(List<TileSector> sectors)
	{
		// Drops sectors that are impassable for this unit's move class, or held by a unit that is
		// not a transporter. A transporter's sector is kept whatever its team or free room. The
		// list can end up empty.
		int i = 0;
		
		do
		{
			TileSector sector = sectors[i];
			var terraininfo = Data.TerrainInfos[sector.Sectortype.ToString()] as Dictionary<string, object>;
			int cost = terraininfo.GetFieldValue(UnitData.MoveClass + "Cost", 0);
			if (cost == 0 || (sector.Unit != null && !sector.Unit.GetUnitData().IsTransporter))
			{
				sectors.RemoveAt(i);
			}
			else
			{
				i++;
			}
		} while (i < sectors.Count);
	}
	
	/// <summary>
	/// Resets every sector's highlight and move data, then finds the reachable sectors. With
	/// highlight off, only the list is built. With inverted highlight, every sector is lit and the
	/// reachable ones are unlit.
	/// </summary>
	public List<TileSector> GetMoveableSectors(bool highlight = true)
	{
		bool inverthighlight = false;
		if (highlight && Data.inverthighlight)
		{
			inverthighlight = true;
		}
	
		//Unhighlight all first
		TileMap.Instance.SectorTraversal(s =>
		{
				s.SetHighLightColor(TileSector.highlightcolor);
				if (inverthighlight)
				{
					s.Hightlight();
				}
				else if (highlight)
				{
					s.UnHighlight();
				}
				s.ResetMoveData();
		});
		
		moveable.Clear();
		Action<TileSector> action = null;
		
		// A transported unit can only step off onto an adjacent sector. Setting the parent to
		// CurrentSector makes backtrace yield the two-sector path from carrier to target.
		if (UnitData.IsTransported)
		{
			//set parent to current sector
			if (highlight)
			{
				action = (s) =>
				{
					if (inverthighlight)
					{
						s.UnHighlight();
					}
					else
					{
						s.Hightlight();
					}
					s.parent = CurrentSector;
				};
			}
			else
			{
				action = (s) =>
				{
					s.parent = CurrentSector;
				};
			}
			
			moveable = TileMap.Instance.GetNeighbors(CurrentSector);
			RemoveNotMoveableSectors(moveable);
			moveable.ForEach(action);	
		}
		else
		{		
			if (highlight)
			{
				action = (s) =>
				{
					if (inverthighlight)
					{
						s.UnHighlight();
					}
					else
					{
						s.Hightlight();
					}
				};
			}
			var player = Game.Instance.GetCurrentPlayer();
			// Load, join and capture overlays are made only when the current player is local and
			// owns this unit.
			bool localplayer = player.IsLocalPlayer && player.team == UnitData.Team;
			var opentiles = new List<Tuple<TileSector, TileSector, int>>();
			
			// The null parent ends backtrace at the unit's own sector.
			opentiles.Add(new Tuple<TileSector, TileSector, int>(currentsector, null,  UnitData.MoveRange));
		
			VisitSectors(opentiles, action, localplayer);
		}
		
		return moveable;
	}
	
	public void OnSelectObject(object o)
	{
		if (o != (object)gameObject || selected)
			return;
		
		TileMap.Instance.MoveCursor(currentsector.MapX, currentsector.MapY);
		CheckCapture();
		EventManager.Instance.OnUnSelectObject += this.OnUnSelect;
		selected = true;
			
		EventManager.Instance.OnTouchGround += this.OnTouchGround;
		
		// A unit of another player, or one that has already moved, gets no reach data, so any tap
		// deselects it. It only looks for attacks.
		if (!Game.Instance.IsLocalPlayer(UnitData.Team) || UnitData.HasMoved)
		{
			TileMap.Instance.SectorTraversal(s =>
			{
				s.ResetMoveData();
			});
			
			// SendMessage delivers the call to the other components on this GameObject by method
			// name.
			gameObject.SendMessage("CheckForAttacks", CurrentSector);
			return;
		}
			
		GetMoveableSectors();
		gameObject.SendMessage("CheckForAttacks", currentsector);
	}
	
	public void OnUnSelect()
	{
		EventManager.Instance.OnUnSelectObject -= this.OnUnSelect;
		EventManager.Instance.OnTouchGround -= this.OnTouchGround;
		selected = false;
		TileMap.Instance.SectorTraversal(s =>
		{
			s.UnHighlight();
		});
		
		gameObject.SendMessage("DestroyTargets");
		DestroyCaptureTarget();
		ClearPathArrows();
		ClearOverlays();
		// While a move is running, path and targetsector are still read by UpdateMove, so they are
		// kept.
		if (!moving)
		{
			if (path != null)
			{
				path.Clear();
			}
			targetsector = null;
		}
	}
	
	protected void NoTargets()
	{
		// Ends the unit's turn only once it has moved and has no capture offer pending.
		if (UnitData.HasMoved && capturetarget == null)
		{
			UnitData.HasAttacked = true;
			if (EventManager.Instance.SelectedObject == (object)gameObject)
			{
				EventManager.Instance.SelectedObject = null;
			}
			UnitData.SetUnactive();
		}
	}
	
	public void OnTouchGround(int x, int y)
	{
		var touchedsector = TileMap.Instance.GetSector(x, y);
		
		// A tap on a sector the search never reached, or while another team owns the unit,
		// deselects it.
		if (touchedsector.parent == null || !Game.Instance.IsLocalPlayer(UnitData.Team))
		{
			EventManager.Instance.SelectObject(null);
			return;
		}
		
		if (moving)
			return;
		
		// The first tap on a sector picks it and draws arrows. A second tap on the same sector
		// starts the move.
		if (this.targetsector == null || this.targetsector != touchedsector)
		{
			SetTargetSector(touchedsector);
		}
		else
		{
			StartMove(this.targetsector);
		}
	}
	
	public void SetTargetSector(TileSector newtargetsector)
	{
		ClearPathArrows();
		targetsector = newtargetsector;
		if (targetsector.parent == null)
		{
			return;
		}
		
		// An occupied target is accepted only when infantry boards a transporter or the two units
		// can merge. Otherwise no arrows are drawn.
		if (targetsector.Unit != null)
		{
			var data = targetsector.Unit.GetComponent<UnitDataComponent>();
			var targethealth = targetsector.Unit.GetComponent<HealthComponent>();
			var selfhealth = gameObject.GetComponent<HealthComponent>();
			bool ismergetarget = targetsector.Unit.GetUnitData().UnitType == UnitData.UnitType && selfhealth.health < 100 && targethealth.health < 100;
			if (!data.IsTransporter || !UnitData.IsInfantry)
			{
				if (!ismergetarget)
				{
					return;
				}
			}
		}
		path = backtrace(targetsector);
		if (path != null && path.Count > 0)
		{
			CreatePathArrows(path);
		}
		else
		{
			targetsector = null;
		}
	}
	
	public void CheckCapture()
	{
		bool localplayer = Game.Instance.IsLocalPlayer(UnitData.Team);
		DestroyCaptureTarget();
		if (localplayer && currentsector.Sectortype == SectorType.City)
		{
			if (unitdata.UnitType == UnitType.Soldier || unitdata.UnitType == UnitType.HeavySoldier)
			{
				if (!unitdata.HasAttacked)
				{
					var building = currentsector.Building;
					var buildingcomponent = building.GetComponent<BuildingComponent>();
					var unithealth = gameObject.GetComponent<HealthComponent>();
					if (buildingcomponent.Team != UnitData.Team && !Game.Instance.IsReplay)
					{
						capturetarget = EntityFactory.CreateCaptureTarget(TileMap.Instance.Overlaylayer, currentsector.GetPosition(),
						() =>
						{
							var captureaction = new Dictionary<string, object>();
							captureaction["bid"] = buildingcomponent.bID;
							captureaction["type"] = (int)ActionType.ActionCapture;
							captureaction["uid"] = UnitData.unitID;
							// This rounds health/10 up. For example, health 95 gives 10 and health
							// 41 gives 5.
							captureaction["d"] = (unithealth.health + 9) / 10;
							
							// The action is recorded first and then applied by the building, in
							// the same form a replay would use.
							Game.Instance.AddAction(captureaction);
							buildingcomponent.ExecuteAction(captureaction);
						}, true
						);
					}
				}
			}	
		}
		if (localplayer && UnitData.IsTransporter && !UnitData.HasAttacked && UnitData.CarriedUnits.Count > 0)
		{
			// The first carried unit that can still move ends the loop, so index is its place in the
			// list. hasmovable stays false only when none of them can move.
			bool hasmovable = true;
			int index = 0;
			// Example: carried units A, which has moved, and B, which has not and has a free
			// neighbor. A leaves hasmovable false and raises index to 1. B sets it true and
			// breaks, so the drop overlay selects CarriedUnits[1].
			for (int k = 0; k < UnitData.CarriedUnits.Count; k++)
			{
				GameObject unit = UnitData.CarriedUnits[k];
				var data = unit.GetUnitData();
				if (data.HasMoved)
				{
					hasmovable = false;
				}
				// A fresh neighbor list is fetched for each unit, because RemoveNotMoveableSectors
				// edits it in place using that unit's own move class.
				var neighbors = TileMap.Instance.GetNeighbors(CurrentSector);
				unit.GetUnitMove().RemoveNotMoveableSectors(neighbors);
				if (neighbors.Count == 0)
				{
					hasmovable = false;
				}
				else if (!data.HasMoved)
				{
					hasmovable = true;
				}
				
				if (!hasmovable)
				{
					index++;
				}
				else
				{
					break;
				}
			}
			if (hasmovable && !Game.Instance.IsReplay)
			{
				captureoverlays.Add(EntityFactory.CreateDropTarget(TileMap.Instance.Overlaylayer, gameObject.transform.position,
					() => { EventManager.Instance.SelectObject(UnitData.CarriedUnits[index]); }, true));
			}
		}
	}
	
	/// <summary>
	/// A capture uses up the unit's action. It is then deselected and greyed out.
	/// </summary>
	public void DidCapture()
	{
		unitdata.HasAttacked = true;
		DestroyCaptureTarget();
		if (EventManager.Instance.SelectedObject == (object)gameObject)
		{
			EventManager.Instance.SelectedObject = null;
		}
		OnUnSelect();
		UnitData.SetUnactive();
	}
	
	protected void DestroyCaptureTarget()
	{
		if (capturetarget != null)
		{
			GameObject.Destroy(capturetarget);
			capturetarget = null;
		}
	}
	
	public void StartMove(TileSector _targetsector)
	{
		DestroyCaptureTarget();
		
		ClearPathArrows();
		
		// ExecuteAction reads only the from and to coordinates. The other keys identify the unit
		// and action type in the recorded action.
		var action = new Dictionary<string, object>();
		action["uid"] = UnitData.unitID;
		action["type"] = (int)ActionType.ActionMoveUnit;
		action["fromx"] = currentsector.MapX;
		action["fromy"] = currentsector.MapY;
		action["tox"] = _targetsector.MapX;
		action["toy"] = _targetsector.MapY;

		Game.Instance.AddAction(action);
		
		// This must be set before ExecuteAction, since MoveFinished, which can run inside it,
		// clears it again.
		moving = true;
		ExecuteAction(action);
		
		TileMap.Instance.SectorTraversal(s =>
		{
			s.UnHighlight();
		});
	}
	
	public void ExecuteAction(Dictionary<string, object> playeraction, bool scroll = false, bool immediate = false)
	{
		// Missing keys default to 0, so an incomplete action targets sector (0,0).
		int fromx = playeraction.GetFieldValue("fromx", 0);
		int fromy = playeraction.GetFieldValue("fromy", 0);
		int tox = playeraction.GetFieldValue("tox", 0);
		int toy = playeraction.GetFieldValue("toy", 0);
		targetsector = TileMap.Instance.GetSector(tox, toy);
		
		if (currentsector == targetsector)
		{
			MoveFinished();
			return;
		}
		
		if (scroll)
		{
			Main.Instance.Gamepage.ScrollTo(fromx, fromy, false);
		}
		
		ConsoleLog.Log("Move Unit " + UnitData.UnitType + "("+UnitData.unitID+") from " + fromx + "," +fromy + "  to " + tox + "," + toy); 
		
		ClearOverlays();
		DestroyCaptureTarget();
		gameObject.SendMessage("DestroyTargets");
		
		// Another unit in this sector means this unit is riding it. Unloading ends the carrier's
		// turn, and the move is a single step with no reach search.
		if (currentsector.Unit != null && currentsector.Unit != gameObject)
		{
			var carrierdata = currentsector.Unit.GetComponent<UnitDataComponent>();
			carrierdata.HasMoved = true;
			carrierdata.HasAttacked = true;
			carrierdata.SetUnactive();
			
			path = new List<TileSector>();
			path.Add(targetsector);
			this.nextsector = targetsector;
			UpdateOrienation();
			
			
			timer = 0f;
			LogicMoveUnitFromSectors(targetsector);
			if (immediate)
			{
				currentsector = targetsector;
				gameObject.transform.position = currentsector.GetPosition();
				MoveFinished();
			}
			else
			{
				EventManager.Instance.StepLogic += this.UpdateMove;
				TileMap.Instance.SectorTraversal(s =>
				{
					s.ResetMoveData();
				});
			}
			
			return;
		}
		if (UnitData.UnitType == UnitType.Submarine)
		{
			// A moving submarine is hidden from other players and drawn translucent for its owner.
			if (!Game.Instance.IsLocalPlayer(UnitData.Team))
			{
				UnitData.HideSprite();
			}
			else
			{
				UnitData.TransparentSprite();
			}
		}	
		
		// The reach search is repeated so the parent chain belongs to this unit, even in a replay
		// where no selection search ran.
		TileMap.Instance.SectorTraversal(s =>
		{
			s.ResetMoveData();
		});
		
		var player = Game.Instance.GetCurrentPlayer();
		
		bool localplayer = player.IsLocalPlayer && player.team == UnitData.Team;
		var opentiles = new List<Tuple<TileSector, TileSector, int>>();
		
		opentiles.Add(new Tuple<TileSector, TileSector, int>(currentsector, null, UnitData.MoveRange));
		
		VisitSectors(opentiles, null, localplayer);
		
		path = backtrace(targetsector);
		if (path != null && path.Count > 0)
		{
			LogPath(path);
			
			try
			{
				// The path is cut at the first enemy unit. targetsector ends on the last free tile
				// before it, so a hidden enemy ends the move early.
				for (int i = 0; i < path.Count; i++)
				{
					// Example: path S, A, B (hidden enemy), C is cut to S, A, and A becomes the
					// target. If A held a unit, trailing occupied sectors would be dropped down to
					// a single sector.
					TileSector thenode = path[i];
					if (thenode.Unit != null && thenode.Unit.GetUnitData().Team != UnitData.Team)
					{
						path.RemoveRange(i, path.Count - i);
						while (path.Count > 1 && path[path.Count - 1].Unit != null)
							path.RemoveAt(path.Count - 1);
						this.targetsector = path[path.Count - 1];
						break;
					}
					this.targetsector = thenode;
				}
				
				// The first element is the unit's own sector. After both removals, nextsector is
				// the first step and path holds the rest.
				path.Unshift(); //remove first element
				nextsector = path.Unshift();
				
				UpdateOrienation();

				timer = 0f;
				// Occupancy moves to the destination before the animation runs, so other logic
				// sees the unit there at once.
				LogicMoveUnitFromSectors(targetsector);
				if (immediate)
				{
					currentsector = targetsector;
					gameObject.transform.position = currentsector.GetPosition();
					MoveFinished();
				}
				else
				{
					EventManager.Instance.StepLogic += this.UpdateMove;
					if (gameObject.audio != null)
					{
						gameObject.audio.volume = 1f;
						gameObject.audio.Play();
					}
				}
				
				TileMap.Instance.SectorTraversal(s =>
				{
					s.ResetMoveData();
				});
			}
			catch(System.Exception ex)
			{
				ConsoleLog.Log(ex.Message + "\n" + ex.StackTrace);
				path = backtrace(targetsector);
				MoveFinished();
			}
		}
	}
	
	public void ClearPathArrows()
	{
		foreach (GameObject o in patharrows)
		{
			GameObject.Destroy(o);
		}
		patharrows.Clear();
	}
	
	protected void ClearOverlays()
	{
		foreach (GameObject o in captureoverlays)
		{
			GameObject.Destroy(o);
		}
		captureoverlays.Clear();
	}
	
	/// <summary>
	/// Interior sectors get a straight or corner arrow, chosen from their two offsets. The last
	/// sector gets a plain arrow pointing along the final step, and the first sector gets none.
	/// Example: previous (0,0), current (1,0), next (1,1). Then _current is (1,0) and _next is
	/// (0,-1), so diff is (1,-1) with squared length 2, a corner. Their sum (1,-1) has x&gt;0 and
	/// y≤0, which picks the up-left corner arrow.
	/// </summary>
	public void CreatePathArrows(List<TileSector> path)
	{
		ClearPathArrows();
		for (int i = 1; i < path.Count - 1; i++)
		{
			TileSector currentnode = path[i];
			TileSector previousnode = path[i-1];
			TileSector nextnode = path[i+1];
			string spritename = "arrow.png";
			float rot = 0f;
			
			var _current = currentnode.MapPos - previousnode.MapPos;
			var _next = currentnode.MapPos - nextnode.MapPos;
			var diff = _current - _next;
			// A straight run has opposite offsets, so diff has length 2 (squared 4). A run with no
			// x change is rotated -90.
			if (diff.sqrMagnitude >= 4) //has diff
			{
				spritename = "arrowstraight.png";
				if (Mathf.Abs(diff.x) <= float.Epsilon)
				{
					rot = -90;	
				}
			}
			else
			{
				diff = _current + _next;
				if (diff.x > 0) //left
				{
					if (diff.y > 0) //down
					{
						spritename = "arrowleftdown.png";
					}
					else
					{
						spritename = "arrowupleft.png";
					}
				}
				else
				{
					if (diff.y > 0)
					{
						spritename = "arrowdownright.png";
					}
					else //up
					{
						spritename = "arrowrightup.png";
					}
				}
			}
			
			patharrows.Add(EntityFactory.CreatePathArrow(TileMap.Instance.Overlaylayer, currentnode.GetPosition(), spritename, rot));
		}
		
		if (path.Count > 1)
		{
			float rotation = 0f;
			var final = path[path.Count - 1];
			var previous = path[path.Count - 2];
			var diff = final.MapPos - previous.MapPos;
			if (diff.x == 0)
			{
				if (diff.y < 0) //up
				{
					rotation = 90;
				}
				else //down
				{
					rotation = -90;
				}
			}
			else if (diff.x < 0) //left
			{
				rotation = 180;
			}
			
			patharrows.Add(EntityFactory.CreatePathArrow(TileMap.Instance.Overlaylayer, final.GetPosition(), "arrow.png", rotation));
			// The label appears only when the destination is empty, not when it ends on a carrier
			// or merge partner.
			if (final.Unit == null)
			{
				patharrows.Add(EntityFactory.CreateInfoBulle(TileMap.Instance.UIlayer, final.GetPosition(), 
					Language.Get("Move").Clamp(10, ".")));
			}
		}
	}
	
	protected void UpdateOrienation()
	{
		// The sprite faces left when moving toward a smaller x. Steps that keep x unchanged leave
		// the facing as it is.
		if (nextsector.x != currentsector.x) //change direction
		{
			if (nextsector.x > currentsector.x)
			{
				this.UnitData.GetSprite().Mirror = false;
			}
			else
			{
				this.UnitData.GetSprite().Mirror = true;
			}
		}
	}
	
	protected void LogicMoveUnitFromSectors(TileSector destination)
	{
		//update sectors to new values
		if (currentsector.Unit != gameObject && currentsector.Unit != null)
		{
			UnitMoveComponent carriermove = currentsector.Unit.GetComponent<UnitMoveComponent>();
			carriermove.UnloadChildUnit(gameObject);
		}
		else
		{
			currentsector.Unit = null;
		}
		
		
		if (destination.Unit != null)
		{
			var data = destination.Unit.GetComponent<UnitDataComponent>();
			var carriermove = destination.Unit.GetComponent<UnitMoveComponent>();
			
			// A unit of the same type counts as a merge. The partner is healed by this unit's
			// health plus 9, and this unit is removed and destroyed once the move finishes.
			if (data.UnitType == UnitData.UnitType)
			{
				var selfhealth = gameObject.GetComponent<HealthComponent>();
				var targethealth = destination.Unit.GetComponent<HealthComponent>();
				targethealth.Heal(selfhealth.health + 9);
				
				OnMoveFinished += () => {
					Game.Instance.UnitsList.Remove(gameObject);
					GameObject.Destroy(gameObject);
					};
			}
			else if (data.IsTransporter)
			{
				carriermove.LoadChildUnit(gameObject);
			}
		}
		else
		{
			destination.Unit = gameObject;
		}
		
		// Carried units follow the carrier's sector, so their later unloading starts from the
		// right place.
		if (UnitData.IsTransporter && UnitData.CarriedUnits.Count > 0)
		{
			foreach(GameObject unit in UnitData.CarriedUnits)
			{
				var move = unit.GetUnitMove();
				move.CurrentSector = destination;
			}
		}
	}
	
	public void LoadChildUnit(GameObject unit)
	{
		var data = unit.GetComponent<UnitDataComponent>();
		var selfhealth = gameObject.GetComponent<HealthComponent>();
		UnitData.CarriedUnits.Add(unit);
		data.IsTransported = true;
		selfhealth.RefreshCarrierIndicator();
	}
	
	public void UnloadChildUnit(GameObject unit)
	{
		var data = unit.GetComponent<UnitDataComponent>();
		var selfhealth = gameObject.GetComponent<HealthComponent>();
		UnitData.CarriedUnits.Remove(unit);
		selfhealth.RefreshCarrierIndicator();
		
		// The unit is shown again on unload. MoveFinished hides it again if it ends up loaded.
		data.ShowSprite();
		data.IsTransported = false;
	}
	
	
	/// <summary>
	/// Runs on every StepLogic tick. Example with speed 0.25 and dt 0.1: the sprite sits at 40% and
	/// then 80% of the step. At 0.3 it snaps onto nextsector and the next step starts from zero, so
	/// the extra 0.05 is not carried over.
	/// </summary>
	protected void UpdateMove(float dt)
	{
		this.timer += dt;
		
		if (this.timer <= speed)
		{
			this.timer = Mathf.Clamp(this.timer, 0f, speed);
			
			gameObject.transform.position = Vector2.Lerp(currentsector.GetPosition(), nextsector.GetPosition(), timer / speed);
		}
		else
		{
			gameObject.transform.position = nextsector.GetPosition();
			currentsector = nextsector;
			if (Game.Instance.IsReplay || Game.Instance.IsAIPlaying)
			{
				Main.Instance.Gamepage.ScrollTo(currentsector.MapX, currentsector.MapY, false);
			}
			// When no sectors remain, the handler unsubscribes itself before finishing, so it
			// stops being called.
			if (path.Count > 0)
			{
				nextsector = path.Unshift();
				this.timer = 0f;
				UpdateOrienation();
			}
			else
			{
				EventManager.Instance.StepLogic -= this.UpdateMove;
				MoveFinished();
			}
		}
	}
	
	protected void MoveFinished()
	{
		if (UnitData.IsTransported)
		{
			UnitData.HideSprite();
		}
		moving = false;
		UnitData.HasMoved = true;
		// A ranged unit that has moved can no longer attack this turn.
		if (UnitData.IsRangedUnit)
		{
			UnitData.HasAttacked = true;
		}
		
		if (selected)
		{
			ClearOverlays();
			ClearPathArrows();
			CheckCapture();
		}
		var neighbors = TileMap.Instance.GetNeighbors(currentsector);
		
		foreach(var neighbor in neighbors)
		{
			if (neighbor.Unit != null)
			{
				var data = neighbor.Unit.GetUnitData();
				// Enemies next to the stop point are revealed. A submarine that stops beside an
				// enemy is revealed as well.
				if (data.Team != UnitData.Team && !data.IsTransported)
				{
					data.ShowSprite();
					if (data.UnitType == UnitType.Submarine)
					{
						FSoundManager.PlaySound("waves_01");
					}
					if (UnitData.UnitType == UnitType.Submarine)
					{
						UnitData.ShowSprite();
						FSoundManager.PlaySound("waves_01");
					}
				}
			}
		}
		
		if (UnitData.HasAttacked)
		{
			UnitData.SetUnactive();
		}
		else
		{
			gameObject.SendMessage("CheckForAttacks", currentsector);
		}
		if (gameObject.audio != null)
		{
			iTween.AudioTo(gameObject,
				iTween.Hash(
					"volume", 0f,
					"time", speed));
		}
		
		// This runs last, after which a merged unit may already have been destroyed by its
		// handler.
		if (OnMoveFinished != null)
		{
			OnMoveFinished();
		}
	}
	
	public void Update()
	{
		if (captureoverlays.Count == 0)
		{
			time = 0;
			return;
		}
		
		time += Time.smoothDeltaTime;
		// The alpha runs from 0 to 1 once per unit of time: 0.5 at t=0, 0 at t=0.25, and 1 at
		// t=0.75.
		float alpha = 0.5f + (Mathf.Sin(time * 2f * Mathf.PI + Mathf.PI) / 2);
		foreach (GameObject o in captureoverlays)
		{
			var sprite = o.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;
			sprite.Container.alpha = alpha;
		}
	}
	
	/// <summary>
	/// Follows parent links back to a sector with no parent, then reverses the list so it runs from
	/// the start. It never returns null; a sector with no parent gives a one-element list.
	/// </summary>
	protected List<TileSector> backtrace(TileSector node)
	{
		var path = new List<TileSector>();
		while (node != null)
		{
			path.Add(node);
			node = node.parent;
		}
		path.Reverse();
		return path;
	}
	
	protected void LogPath(List<TileSector> path)
	{
		string text = string.Empty;
		foreach (TileSector sector in path)
		{
			text += sector.MapX + "," + sector.MapY + "->";		
		}
		ConsoleLog.Log(text);
	}
	
	/// <summary>
	/// Returns the sector with the lowest f and removes it. Ties keep the earlier entry. The list
	/// must not be empty.
	/// </summary>
	protected TileSector openListPop()
	{
		int minIndex = 0;
		TileSector minNode = openList[0];
		for (int i=1; i < openList.Count; i++)
		{
			TileSector thenode = openList[i];
			if (thenode.f < minNode.f) //less costly
			{
				minIndex = i;
				minNode = thenode;
			}
		}
		
		openList.RemoveAt(minIndex);
		return minNode;
	}
	
	/// <summary>
	/// A* search from startNode to endNode. Terrain cost only excludes impassable sectors and does
	/// not add to g, and units on sectors are not checked. It writes parent, the same field
	/// VisitSectors uses. It returns null when the end can't be reached.
	/// </summary>
	public List<TileSector> FindPath(TileSector startNode, TileSector endNode, int maxdistance = 20)
	{
		TileMap.Instance.SectorTraversal(s =>
		{
			s.ResetPathData();
		});
		
		openList.Clear();
		
		startNode.g = 0f;
		startNode.f = 0f;
		openList.Add(startNode);
		startNode.opened = true;
		
		while (openList.Count > 0)
		{
			TileSector thenode = openListPop();
			thenode.closed = true;
			if (thenode == endNode) //found path
				return backtrace(endNode);

			var neighbors = TileMap.Instance.GetNeighbors(thenode);

			foreach (TileSector neighbor in neighbors)
			{
				if (neighbor.closed)
					continue;
				
				var terraininfo = Data.TerrainInfos[neighbor.Sectortype.ToString()] as Dictionary<string, object>;
				int cost = terraininfo.GetFieldValue(UnitData.MoveClass + "Cost", 0);
				if (cost == 0)
					continue;
					
				int x = neighbor.MapX;
				int y = neighbor.MapY;
				
				// A step changing only x or only y costs 1. A step changing both costs SQRT2.
				float secondg = thenode.g + ((x - thenode.MapX == 0 || y - thenode.MapY == 0) ? 1 : SQRT2);
				
				int deviation = Math.Abs(x - startNode.MapX) + Math.Abs(y - startNode.MapY);
				
				// Sectors beyond maxdistance in Manhattan distance from the start are never
				// opened. Example: from (5,5), sector (15,16) is 21 away and is skipped.
				if (deviation <= maxdistance)
				{
					if (!neighbor.opened || secondg < neighbor.g)
					{
						neighbor.g = secondg;
						// The Manhattan estimate is scaled by the neighbor's Weight.
						neighbor.h = neighbor.Weight * heuristic(Mathf.Abs(x - endNode.MapX), Mathf.Abs(y - endNode.MapY));
						neighbor.f = neighbor.g + neighbor.h;
						neighbor.parent = thenode;
						
						if (!neighbor.opened)
						{
							openList.Add(neighbor);
							neighbor.opened = true;
						}
					}
				}
			}
		}
		return null;
	}
	
	protected float heuristic(int dx, int dy)
	{
		// Manhattan distance: the sum of the column and row gaps.
		return dx + dy;
	}
}
