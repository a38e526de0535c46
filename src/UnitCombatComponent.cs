/*
 * Finds and resolves a unit's attacks on the tile map. CheckForAttacks walks outward ring by ring
 * up to AttackRangeMax, records enemies it can damage in targetunits and, for a local side, places
 * tappable target markers and pulsing overlays. Tapping a marker calls StartFight, which computes
 * attack and counter damage and stores them in an action dictionary for ExecuteAction.
 * ExecuteAction then sends Damage messages, either at once or after a delay and an optional fight
 * animation.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pending fight between two units as collected by VisitSectors; Start runs it through the
/// attacker's own UnitCombatComponent.
/// </summary>
public struct UnitFight {

    public GameObject attacker;
    public GameObject defender;
    public int distance;
    public bool counterattack;

    public void Start() {
        var combat = attacker.GetComponent<UnitCombatComponent>();
        combat.StartFight(attacker, defender, distance, counterattack);
    }

}

public class UnitCombatComponent : MonoBehaviorWithUnitData {
	
	/// <summary>
	/// Tappable target markers for the local player; CheckForAttacks uses their count to decide
	/// whether any target exists.
	/// </summary>
	protected List<GameObject> targets = new List<GameObject>();
    /// <summary>
    /// Every attackable enemy found by the last traversal, including enemies that got no marker.
    /// </summary>
    protected List<UnitFight> targetunits = new List<UnitFight>();
    /// <summary>
    /// Attack overlays on in-range sectors that have no marker; Update pulses their alpha.
    /// </summary>
    protected List<GameObject> attackoverlays = new List<GameObject>();
    
    /// <summary>
    /// The delayed attack waiting in ExecuteAction, kept so that OnDisable can cancel it; null when
    /// nothing is waiting.
    /// </summary>
    protected Invoker attackinvoker;

    public List<UnitFight> TargetUnits {
        get {return targetunits;}
    }

    public event SimpleDelegate OnAttackFinished;

    protected float time;

    public void Start() {
        EventManager.Instance.OnStartTurn += OnStartTurn;
    }

    /// <summary>
    /// Cancelling the pending attack first stops delayed Damage messages and OnAttackFinished after
    /// the component is gone.
    /// </summary>
    public void OnDisable() {

        if (attackinvoker != null) {
            attackinvoker.Cancel();
        }

        DestroyTargets();
        ClearAttackFinishedEvent();

        EventManager.Instance.OnStartTurn -= OnStartTurn;
    }

    /// <summary>
    /// At the start of its team's turn a unit may attack again; HasMoved is not reset here.
    /// </summary>
    public void OnStartTurn(Team playerteam) {
        if (playerteam == UnitData.Team) {

            UnitData.HasAttacked = false;   
        }
    }

    /// <summary>
    /// Destroys every marker and overlay GameObject and empties all three lists, so targetunits
    /// also loses its fights.
    /// </summary>
    protected void DestroyTargets() {
		foreach (var target in targets) {
			Destroy(target);
		}

        foreach (var overlay in attackoverlays) {
            Destroy(overlay);
        }

		targets.Clear();
        targetunits.Clear();
        attackoverlays.Clear();
	}

    /// <summary>
    /// Removes each subscriber one by one, leaving the event with no listeners.
    /// </summary>
    public void ClearAttackFinishedEvent() {
        if (OnAttackFinished != null) {
            var invocs = OnAttackFinished.GetInvocationList();
            foreach (var invoc in invocs) {
                OnAttackFinished -= (SimpleDelegate)invoc;
            }
        }
    }

    public void CheckForAttacks(TileSector currentSector) {

        // A transporter whose carried units have all moved, or that carries none, reports
        // NoTargets and stops.
        if (UnitData.IsTransporter) {
            bool hasunmovedcargo = false;
            foreach (var child in UnitData.CarriedUnits) {
                var unitdata = child.GetUnitData();
                if (!unitdata.HasMoved) {
                    hasunmovedcargo = true;
                }
            }

            // can only unload if no targets 
            if (!hasunmovedcargo) {
                gameObject.SendMessage("NoTargets");
                return;
            }
        }

		DestroyTargets();

		// Each pair is a sector and its distance from the unit; the search starts at the unit's
		// own sector at distance 0.
		var childlist = new List<Pair<TileSector, int>>();
		childlist.Add(new Pair<TileSector, int>(currentSector, 0));

        var iscomputer = Game.Instance.GetCurrentPlayer().team != UnitData.Team;
        // For a team that is not the current player, sectors in reach are only highlighted. A unit
        // with AttackRangeMax 1 also seeds each sector it can move to at distance 0, so the
        // highlight covers tiles reachable by moving and then attacking.
        if (iscomputer) {
            TileMap.Instance.SectorTraversal((TileSector s)=>s.UnHighlight());
            if (UnitData.AttackRangeMax == 1) {
                var movablesectors = GameObjectExtensions.GetUnitMove(gameObject).GetMoveableSectors();
                movablesectors.ForEach(s => {
                    s.SetHighLightColor(Color.red);
                    s.Hightlight();
                    childlist.Add(new Pair<TileSector, int>(s, 0));
                });
            }
            EnemyVisitSectors(childlist);
        } else if (!UnitData.IsTransported) {
    		// Transported units skip the search and reach NoTargets below.
    		VisitSectors(childlist);
        }

        // Markers are made only by VisitSectors, for a local team and outside replays, so
        // computer-side, transported and replayed units always report NoTargets here, even when
        // targetunits is not empty.
        if (targets.Count == 0) {
            gameObject.SendMessage("NoTargets");
        } else if (!iscomputer && targetunits.Count > 0) {
            // focus on the first target, if any

            var target = targetunits[0];
            // The cursor jumps to the defender of the first fight, which is the first enemy the
            // traversal reached.
            var defendersector = GameObjectExtensions.GetUnitMove(target.defender).CurrentSector;
            TileMap.Instance.MoveCursor(defendersector.MapX, defendersector.MapY);
        }
	}

    /// <summary>
    /// Handles one ring of sectors per call, then recurses with their neighbours at distance plus
    /// one. A sector whose Distance is not -1 counts as visited, so Distance must be -1 everywhere
    /// before the first call; duplicates within a ring are skipped the same way. With
    /// AttackRangeMin 2 and AttackRangeMax 3, rings 0 and 1 are only passed through, rings 2 and 3
    /// are checked for enemies, and ring 3 adds no neighbours.
    /// </summary>
    protected void VisitSectors(List<Pair<TileSector, int>> openlist) {
        var islocal = Game.Instance.IsLocalPlayer(UnitData.Team);
        var iscurrentplayer = Game.Instance.GetCurrentPlayer().IsLocalPlayer;

        var childlist = new List<Pair<TileSector, int>>();
		foreach (var pair in openlist) {
			var sector = pair.First;
			var distance = pair.Second;
			if (sector.Distance == -1) {
				sector.Distance = distance;

                // still in range ? Then add target
				if (distance >= UnitData.AttackRangeMin) {
					var enemygo = sector.Unit;
					if (enemygo != null) {
						var enemydata = enemygo.GetComponent<UnitDataComponent>();

                        bool targetadded = false;

						// Only a visible enemy can become a target, and only for a unit that is
						// not a transporter and has not yet attacked.
						if (enemydata.Team != UnitData.Team && !UnitData.IsTransporter && !UnitData.HasAttacked && enemydata.IsVisible) {

							// BaseDamage is keyed first by attacker type and then by defender
							// type; a missing or zero entry means this pair cannot fight.
							var damages = Data.BaseDamage[UnitData.UnitType.ToString()] as Dictionary<string, object>;
							var damage = damages.GetFieldValue<int>(enemydata.UnitType.ToString(), 0);
							if (damage > 0) {
                                ConsoleLog.Log("Add Target " + enemygo.ToString());
                                targetunits.Add(new UnitFight() { attacker = gameObject, defender = enemygo, distance = distance});

                                if (islocal) {
                                    var health_us = gameObject.GetComponent<HealthComponent>();
                                    var health_enemy = enemygo.GetComponent<HealthComponent>();

                                    var comb_damage = ComputeDamage(gameObject, enemygo, health_us.health, health_enemy.health, distance);
                                    // The marker shows the damage as a share of the enemy's
                                    // current health: 35 damage against 70 health shows 50.
                                    var percent = (int)(((float)comb_damage / health_enemy.health) * 100);

                                    if (!Game.Instance.IsReplay) {
                                        targets.Add(EntityFactory.CreateTarget(TileMap.Instance.Overlaylayer, sector.GetPosition(), () => StartFight(gameObject, enemygo, distance), percent));
                                        targetadded = true;
                                    }
                                }
                            }
						}
                        
                        // empty infantry are only for dropping
                        if (!targetadded && (sector.Sectortype != SectorType.City || distance > UnitData.MoveRange || !UnitData.IsInfantry)) {
                            if (!UnitData.IsTransporter && iscurrentplayer && !Game.Instance.IsReplay) {
                                attackoverlays.Add(EntityFactory.CreateSectorOverlay(OverlayType.Attack, TileMap.Instance.Overlaylayer, sector.GetPosition()));
                            }
                        }
					} else {

                        // empty infantry are only for dropping
                        if (sector.Sectortype != SectorType.City || distance > UnitData.MoveRange || !UnitData.IsInfantry) {
                            if (!UnitData.IsTransporter && iscurrentplayer && !Game.Instance.IsReplay) {
                                attackoverlays.Add(EntityFactory.CreateSectorOverlay(OverlayType.Attack, TileMap.Instance.Overlaylayer, sector.GetPosition()));
                            }
                        }
                    }
				}

                // prepare next step
				if (distance < UnitData.AttackRangeMax) {
					var list = TileMap.Instance.GetNeighbors(sector);
					foreach (var n in list) {
						childlist.Add(new Pair<TileSector, int>(n, distance + 1));
					}
				}
			}
		}

		if (childlist.Count > 0) {
			VisitSectors(childlist);
		}
			
	}

    /// <summary>
    /// Walks the same rings as VisitSectors for a team that is not the current player. It only
    /// paints in-range sectors red and, on hard difficulty, adds 1 to each one's Weight, with no
    /// markers and no fights. Because every seed starts at distance 0, the rings grow from all
    /// seeded sectors at once.
    /// </summary>
    protected void EnemyVisitSectors(List<Pair<TileSector, int>> openlist) {
        var childlist = new List<Pair<TileSector, int>>();
        foreach (var pair in openlist) {
            var sector = pair.First;
            var distance = pair.Second;
            if (sector.Distance == -1) {
                sector.Distance = distance;

                // still in range ? Then add target
                if (distance >= UnitData.AttackRangeMin) {
                    sector.SetHighLightColor(Color.red);
                    sector.Hightlight();

                    if (Game.Instance.Gameinfos.difficulty == Difficulty.DifficultyHard) {
                        sector.Weight += 1;
                    }
                }

                // prepare next step
                if (distance < UnitData.AttackRangeMax) {
                    var list = TileMap.Instance.GetNeighbors(sector);
                    foreach (var n in list) {
                        childlist.Add(new Pair<TileSector, int>(n, distance + 1));
                    }
                }
            }
        }

        if (childlist.Count > 0) {
            EnemyVisitSectors(childlist);
        }
            
    }

    public void Update() {
        // With no overlays the clock resets, so the next set of overlays starts at alpha 0.5.
        if (attackoverlays.Count == 0) {
            time = 0;
            return;
        }
        

        time += Time.smoothDeltaTime;

        // This equals 0.5 - sin(2πt)/2, which repeats every second: t = 0 gives 0.5, t = 0.25
        // gives 0 and t = 0.75 gives 1.
        float alpha = 0.5f + Mathf.Sin((time * 2) * Mathf.PI + Mathf.PI) / 2;

        foreach (var overlay in attackoverlays) {
            var sprite_container = overlay.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;
            sprite_container.Container.alpha = alpha;
        }
    }

    /// <summary>
    /// Sends the first carried unit to destsector and clears the markers; an empty cargo list does
    /// nothing.
    /// </summary>
    protected void DropUnit(TileSector destsector) {
        if (UnitData.CarriedUnits.Count > 0) {
            var child = UnitData.CarriedUnits[0];
            child.GetUnitMove().StartMove(destsector);

            DestroyTargets();
        }
    }

    public int ComputeDamage(GameObject attacker, GameObject defender, float distance = 1) 
    {
        var health_us = attacker.GetComponent<HealthComponent>();
        var health_enemy = defender.GetComponent<HealthComponent>();
        return ComputeDamage(attacker, defender, health_us.health, health_enemy.health, distance);
    }

    /// <summary>
    /// Returns 0 when the distance is outside the attacker's range or the BaseDamage table has no
    /// entry for the pair. Otherwise the table value is scaled by the attacker's health in tenths,
    /// rounded up. It is then reduced by terrain defense (the table's Defense plus 1, or 0 against
    /// a plane), and that reduction shrinks as the defender loses health.
    /// </summary>
    public static int ComputeDamage(GameObject attacker, GameObject defender, float attackerHP, float defenderHP, float distance = 1) 
    {
        var unitdata = attacker.GetComponent<UnitDataComponent>();
        var enemydata = defender.GetComponent<UnitDataComponent>();
        

        if (distance < unitdata.AttackRangeMin || distance > unitdata.AttackRangeMax) {
            return 0;
        }


        var unittype = unitdata.UnitType;
        var enemyunittype = enemydata.UnitType;

        var defenderFullHp = 100;

        var sector = defender.GetComponent<UnitMoveComponent>().CurrentSector;
        var infos = Data.BaseDamage[unittype.ToString()] as Dictionary<string, object>;
        var terraininfos = Data.TerrainInfos[sector.Sectortype.ToString()] as Dictionary<string, object>;
        var terrainDefense = terraininfos.GetFieldValue<int>("Defense", 0) + 1;

        if (enemydata.IsPlane) {
            terrainDefense = 0;
        }
        
        float unitDefenseBonus = 1;
        float unitAttackBonus = 1;
        
        var tabledamage = infos.GetFieldValue<int>(enemyunittype.ToString(), 0);
        if (tabledamage == 0) {
            return 0;
        }

        // Example: a table value of 50 with the attacker at 100 health gives step 10 and base 50;
        // at 55 health the step is 6 and the base is 30.
        var attackStepRatio = Mathf.CeilToInt(attackerHP / 10f);

        var baseDmg = tabledamage * unitAttackBonus / unitDefenseBonus * (attackStepRatio / 10f);
        // The defender's missing health in tens, rounded up: 100 health gives 0, and 40 health
        // gives 6.
        var bmd = Mathf.Ceil((defenderFullHp - defenderHP) * 0.1f);
        // With base 50 and terrainDefense 3, a defender at full health takes 50 - 15 = 35, and one
        // at 40 health takes 50 - 3*(5 - 3) = 44.
        float defenseBonus = terrainDefense * (baseDmg * 0.1f - (baseDmg*0.01f) * bmd);
        int finalDamage = (int)Mathf.Max(0, baseDmg - defenseBonus);

        return finalDamage;
    }


    /// <summary>
    /// Does nothing if this unit has already attacked or the distance is outside its range. Counter
    /// damage is computed only if the defender survives, using its remaining health and its own
    /// range. So a defender at 30 health hit for 35 deals no counter, and neither does a defender
    /// with AttackRangeMax 1 hit from distance 2.
    /// </summary>
    public void StartFight(GameObject attacker, GameObject defender, int distance, bool immediate = false, bool counterattack = false) 
    {
        if (UnitData.HasAttacked) {
            return;
        }

        if (distance < UnitData.AttackRangeMin || distance > UnitData.AttackRangeMax) {
            return;
        }

        var unitdata = attacker.GetComponent<UnitDataComponent>();
        var enemydata = defender.GetComponent<UnitDataComponent>();

        var health_us = attacker.GetComponent<HealthComponent>();
        var health_enemy = defender.GetComponent<HealthComponent>();
        
        enemydata.HasAttacked = false;

		var finalDamage = ComputeDamage(attacker, defender, health_us.health, health_enemy.health, distance);
        int counterDamage = 0;
        if ((health_enemy.health - finalDamage) > 0) {
            counterDamage = ComputeDamage(defender, attacker, health_enemy.health - finalDamage, health_us.health, distance);
        }

        var attackaction = new Dictionary<string, object>();

        attackaction["uid"] = UnitData.unitID;
        attackaction["type"] = (int)ActionType.ActionAttackUnit;
        attackaction["aid"] = unitdata.unitID;
        attackaction["did"] = enemydata.unitID;
        attackaction["dist"] = distance;
        attackaction["ad"] = finalDamage;
        attackaction["cd"] = counterDamage;

        Game.Instance.AddAction(attackaction);

        ExecuteAction(attackaction);
    }

    /// <summary>
    /// Applies an attack with this GameObject as the attacker and unit did as the defender, and
    /// throws if that id is unknown. A missing ad is recomputed from current health, and a cd of 0
    /// is recomputed when the defender survives; both values are written back into the dictionary.
    /// </summary>
    public void ExecuteAction(Dictionary<string, object> playeraction, bool scroll = false, bool immediate = false) {
        var distance = playeraction.GetFieldValue<int>("dist", 0);

        var defenderid = playeraction.GetFieldValue<int>("did", 0);

        var attacker = gameObject;
        var defender = Game.Instance.GetUnitById(defenderid);
        if (defender == null) {
            throw new System.Exception("Could not find unit with id : " + defenderid);
        }

        if (scroll) {
            var move = attacker.GetComponent<UnitMoveComponent>();
            Main.Instance.Gamepage.ScrollTo(move.CurrentSector.MapX, move.CurrentSector.MapY);
        }

        var attackerData = attacker.GetUnitData();
        var defenderData = defender.GetUnitData();

        var health_us = attacker.GetComponent<HealthComponent>();
        var health_enemy = defender.GetComponent<HealthComponent>();
        defenderData.HasAttacked = false;

        var finalDamage = playeraction.GetFieldValue("ad", ComputeDamage(attacker, defender, health_us.health, health_enemy.health, distance));

        var counterDamage = playeraction.GetFieldValue<int>("cd", 0);
        if (counterDamage == 0) {
            if ((health_enemy.health - finalDamage) > 0) {
                counterDamage = ComputeDamage(defender, attacker, health_enemy.health - finalDamage, health_us.health, distance);
            }
        }

        ConsoleLog.Log("Unit (" + attackerData.unitID + ", " + attackerData.Team + ") Attack Unit (" + defenderData.unitID + ", " + defenderData.Team + ") Damage=" + finalDamage + " CounterDamage=" + counterDamage);

        playeraction["ad"] = finalDamage;
        playeraction["cd"] = counterDamage;

        // The markers are cleared, and the attacker is marked as having moved and attacked, greyed
        // and deselected before any damage lands.
        DestroyTargets();

        UnitData.HasAttacked = true;
        UnitData.HasMoved = true;
        UnitData.SetUnactive();

        EventManager.Instance.SelectObject(null);

        // With immediate set, the damage messages go out now and OnAttackFinished is not raised;
        // otherwise they wait 0.5 seconds.
        if (immediate) {
            defender.SendMessage("Damage", new DamageInfo() { damage = finalDamage, immediate = immediate});
            ConsoleLog.Log(attackerData.UnitType + "(" + attackerData.unitID + ") Attack Unit " + defenderData.UnitType + "(" + defenderData.unitID + ")");

            if (counterDamage > 0) {
                attacker.SendMessage("Damage", new DamageInfo() { damage = counterDamage, immediate = immediate});
                ConsoleLog.Log(defenderData.UnitType + "(" + defenderData.unitID + ") Attack Unit " + attackerData.UnitType + "(" + attackerData.unitID + ")");
            }
        } else {
            attackinvoker = EventManager.Instance.InvokeInTime(0.5f, () => {
                // Cleared first so that OnDisable no longer cancels an invoker that has already
                // fired.
                attackinvoker = null;

                var action = new System.Action(() => {
                    // Defender damage is sent before counter damage, and OnAttackFinished fires
                    // after both.
                    defender.SendMessage("Damage", new DamageInfo() { damage = finalDamage, immediate = immediate});
                    ConsoleLog.Log(attackerData.UnitType + "(" + attackerData.unitID + ") Attack Unit " + defenderData.UnitType + "(" + defenderData.unitID + ")");

                    if (counterDamage > 0) {
                        attacker.SendMessage("Damage", new DamageInfo() { damage = counterDamage, immediate = immediate});
                        ConsoleLog.Log(defenderData.UnitType + "(" + defenderData.unitID + ") Attack Unit " + attackerData.UnitType + "(" + attackerData.unitID + ")");
                    }

                    if (OnAttackFinished != null) {
                        OnAttackFinished();
                    }
                    
                });

                // With fight animations on, the fight page receives the action and the fight is
                // shown instead of the action running here.
                if (Data.fightanimations) {
                    Main.Instance.Unitfightpage.InitFight(attacker, defender, finalDamage, counterDamage, action);
                    Main.Instance.Gamepage.ShowUnitFight();
                } else {
                    action();
                }
    		});
		}
    }

}
