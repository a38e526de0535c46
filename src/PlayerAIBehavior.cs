/*
 * Plays one computer-controlled player's turn on a tile map. When the turn-start event names this
 * player's team, StartTurn collects the player's units that can still act, the visible enemies and
 * the building state, and AIBuy spends credits at empty owned buildings. On hard difficulty,
 * StepAIFlee runs first and pulls weak or threatened units toward owned buildings; StepAI then
 * makes one decision per run, records move, attack or capture actions through Game.AddAction and
 * passes them to Game.PlayTurn with a callback that starts the next step. The lists filled in
 * StartTurn are shared by every step and shrink as units act; once empty, a one-second timer ends
 * the turn.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PlayerAIBehavior : MonoBehaviour
{
    /// <summary>
    /// Passive skips buying, searches a smaller radius for enemies to approach and always draws
    /// from the easy skip bag in StepAI.
    /// </summary>
    public enum AIBehavior
    {
        Passive,
        Active,
        NumAIBehaviors
    }
    /// <summary>
    /// Target count per unit type, indexed by the UnitType value; AIBuy wants a type while the
    /// player owns fewer units of it than this entry.
    /// </summary>
    protected int[] defaultbuild;
    protected Coroutine coroutine;
    protected PlayerAI player;
    /// <summary>
    /// Started by FinishTurn with one second; its event is wired to EventManager.EndTurn in the
    /// constructor, so firing it ends this player's turn.
    /// </summary>
    protected TimeTrigger trigger = new TimeTrigger();
    /// <summary>
    /// Own units that have not attacked, filled in StartTurn; steps remove each unit once it acts
    /// or is passed over, and StepAI finishes the turn when the list is empty.
    /// </summary>
    protected List<GameObject> unitstomove = new List<GameObject>();
    /// <summary>
    /// Visible enemy units gathered in StartTurn. Attacked defenders are removed again by the death
    /// and destroy handlers added in StepAI.
    /// </summary>
    protected List<GameObject> enemies = new List<GameObject>();
    protected HashSet<GameObject> watchedenemies = new HashSet<GameObject>();
    /// <summary>
    /// Handles from EventManager.InvokeNextFrame, kept so Release can cancel a deferred start that
    /// has not run yet.
    /// </summary>
    protected List<Invoker> invokers = new List<Invoker>();
    /// <summary>
    /// Deferred work run and cleared by Update. Steps queue their coroutine starts here rather than
    /// starting them from inside the running coroutine.
    /// </summary>
    protected List<Action> nextframeactions = new List<Action>();
    /// <summary>
    /// Set in StartTurn when an enemy unit stands on the player's headquarters; UnitOnHQDie clears
    /// it when that unit dies.
    /// </summary>
    protected bool hqunderattack = false;
    protected GameObject hqgameobject = null;
    protected GameObject unitonhq = null;
    protected GameObject enemyhqgo = null;
    /// <summary>
    /// Cleared in StartTurn on easy and normal once the player owns at least half of all buildings;
    /// it gates both capture branches of StepAI.
    /// </summary>
    protected bool shouldcapture = true;
    protected ShuffleBag<bool> sb_easy = new ShuffleBag<bool>();
    protected ShuffleBag<bool> sb_normal = new ShuffleBag<bool>();
    protected AIBehavior behavior = AIBehavior.Active;

    /// <summary>
    /// Runs when the component is created and subscribes at once to turn starts. By the Add counts,
    /// the easy bag holds true four times against one false, and the normal bag one true against
    /// two false; true from these bags makes a unit idle.
    /// </summary>
    public PlayerAIBehavior()
    {
        sb_easy.Add(true, 4);
        sb_easy.Add(false, 1);
        sb_normal.Add(true, 1);
        sb_normal.Add(false, 1);
        sb_normal.Add(false, 1);
        EventManager.Instance.OnStartTurn += OnStartTurn;
        trigger.OnEvent += EventManager.Instance.EndTurn;
        defaultbuild = new int[] { 6, 4, 3, 2, 2, 1, 2, 1, 1, 1, 0, 0, 0, 0, 0, 0 };
    }

    public AIBehavior Behavior
    {
        get { return behavior; }
        set { behavior = value; }
    }

    public PlayerAI Player
    {
        get { return player; }
        set { player = value; }
    }
    /// <summary>
    /// Stops the running steps, flee included, their queued callbacks and the end-turn timer, and
    /// detaches from turn events, so this opponent no longer acts.
    /// </summary>
    public void Release()
    {
        TileSector.Lockhighlight = false;
        StopCoroutine("AIBuy");
        StopCoroutine("PlayTurn");
        StopCoroutine("StepAI");
        StopCoroutine("StepAIFlee");
        StopCoroutine("PlayTurnFlee");
        trigger.Stop();
        EventManager.Instance.OnStartTurn -= OnStartTurn;
        foreach (Invoker invoker in invokers)
            invoker.Cancel();
        invokers.Clear();
        nextframeactions.Clear();
    }
    /// <summary>
    /// Handler on the HQ occupier's death. It reads unitonhq, so that field must still hold the
    /// unit it was attached to.
    /// </summary>
    private void UnitOnHQDie(object o)
    {
        HealthComponent healthcomp = unitonhq.GetComponent<HealthComponent>();
        healthcomp.OnDie -= UnitOnHQDie;
        hqunderattack = false;
        healthcomp = null;
    }
    /// <summary>
    /// Called one frame after this player's turn starts. The move and weight data of every sector
    /// is reset first, then per unit, so each CheckForAttacks call starts from clean move data.
    /// </summary>
    private void StartTurn()
    {
        Main.Instance.Gamepage.ShowSandGlass();
        Game.Instance.IsAIPlaying = true;
        TileSector.Lockhighlight = true;
        TileMap.Instance.SectorTraversal((s) =>
        {
            s.ResetMoveData();
            s.ResetWeightsData();
        });
        unitstomove.Clear();
        enemies.Clear();
        // Drops the handles of the deferred calls that led here; Release can no longer cancel
        // those.
        invokers.Clear();
        foreach (GameObject go in Game.Instance.UnitsList.ToArray())
        {
            UnitMoveComponent movecomp = go.GetComponent<UnitMoveComponent>();
            UnitDataComponent datacomp = go.GetComponent<UnitDataComponent>();
            UnitCombatComponent combatcomp = go.GetComponent<UnitCombatComponent>();
            // Units inside a transporter are not listed, neither as own units nor as enemies.
            if (datacomp.IsTransported)
                continue;
            TileMap.Instance.SectorTraversal((s) =>
            {
                s.ResetMoveData();
            });
            // Fills the unit's TargetUnits, as the log line after it reads; the flee and attack
            // steps treat those fights as attacks possible from where the unit stands.
            go.SendMessage("CheckForAttacks", movecomp.CurrentSector);

            ConsoleLog.Log("unit " + datacomp.UnitType.ToString() + "(" + datacomp.unitID.ToString() + ") has " + combatcomp.TargetUnits.Count.ToString() + " targets");
            if (datacomp.Team == Player.team && !datacomp.HasAttacked)
                unitstomove.Add(go);
            if (datacomp.Team != Player.team && !datacomp.IsTransported)
            {
                // Because && binds tighter than ||, an enemy is skipped when it is an empty
                // transporter, or is not visible, or is transparent.
                if (datacomp.IsTransporter && datacomp.CarriedUnits.Count == 0 || !datacomp.IsVisible || datacomp.IsTransparent)
                    continue;
                enemies.Add(go);
            }
        }
        int ownedbuildings = 0;
        hqunderattack = false;
        shouldcapture = true;
        foreach (GameObject go in Game.Instance.BuildingsList.ToArray())
        {
            BuildingComponent buildingcomp = go.GetComponent<BuildingComponent>();
            if (buildingcomp.Team == player.team)
            {
                // hqgameobject is only assigned when a unit stands on the player's HQ, so on other
                // turns it keeps the value from an earlier turn.
                if (buildingcomp.Type == BuildingType.HeadQuarters && buildingcomp.Sector.Unit != null)
                {
                    hqgameobject = go;
                    if (buildingcomp.Sector.Unit.GetUnitData().Team != player.team)
                    {
                        BuildingComponent hq = hqgameobject.GetComponent<BuildingComponent>();
                        unitonhq = hq.Sector.Unit;
                        HealthComponent healthcomp = unitonhq.GetComponent<HealthComponent>();
                        healthcomp.OnDie += UnitOnHQDie;
                        hqunderattack = true;
                    }
                }
                ownedbuildings++;
            }
            else if (buildingcomp.Type == BuildingType.HeadQuarters)
            {

                enemyhqgo = go;
            }

            // Checked with the running count after each building. Example: with 10 buildings, the
            // limit is 10 / 2 = 5, so the fifth owned building seen turns capturing off; with 7
            // buildings integer division gives 3. The <= relies on the order of the Difficulty
            // values.
            if (Game.Instance.Gameinfos.difficulty <= Difficulty.DifficultyNormal && ownedbuildings >= Game.Instance.BuildingsList.Count / 2)
            {
                //at least half of the buildings are owned by player
                shouldcapture = false;
            }
        }
        StartCoroutine("AIBuy");
    }
    /// <summary>
    /// Coroutine started by StartTurn. It decides what to buy, places at most one purchase per
    /// empty owned building, yields after each such building and then starts the flee step on hard
    /// difficulty or the regular step otherwise.
    /// </summary>
    private IEnumerator AIBuy()
    {
        //count units on map
        if (Behavior != AIBehavior.Passive)
        {
            // Sized UnitType.NumTypes (16) to match defaultbuild. Every UnitType value must be below it.
            int[] unitcount = new int[(int)UnitType.NumTypes];
            int[] enemyunitcount = new int[(int)UnitType.NumTypes];

            foreach (GameObject go in unitstomove.ToArray())
                unitcount[(int)go.GetUnitData().UnitType]++;
            foreach (GameObject go in enemies.ToArray())
                enemyunitcount[(int)go.GetUnitData().UnitType]++;

            List<UnitType> tobuy = new List<UnitType>();
            // A type is wanted when the enemy fields more of it or the default build is not met.
            // Example: own 1 and enemy 3 adds it; own 2, enemy 0 and default 2 does not. Each type
            // is added at most once.
            for (int i = 0; i < (int)UnitType.NumTypes; i++)
            {
                if (unitcount[i] < enemyunitcount[i])
                {
                    tobuy.Add((UnitType)i);
                }
                else if (unitcount[i] < defaultbuild[i])
                {
                    tobuy.Add((UnitType)i);
                }
            }

            // Under HQ attack, one anti-aircraft tank and one soldier are bought first at the
            // factory and camp nearest the HQ, when those buildings are the player's and empty.
            if (hqunderattack)
            {
                GameObject closestfactorygo = GetClosestBuilding(BuildingType.Factory);
                GameObject closestcampgo = GetClosestBuilding(BuildingType.Camp);
                if (closestfactorygo != null)
                {
                    BuildingComponent closestfactory = closestfactorygo.GetComponent<BuildingComponent>();

                    //friendly factory without unit inside
                    if (closestfactory.Team == player.team && closestfactory.Sector.Unit == null)
                    {
                        // BuyUnit places the new unit on the sector, so this factory counts as
                        // occupied and the loop below skips it.
                        if (BuyUnit(UnitType.AntiAircraftTank, closestfactory.Sector))
                        {
                            tobuy.Remove(UnitType.AntiAircraftTank);
                        }
                    }
                }

                if (closestcampgo != null)
                {
                    BuildingComponent closestcamp = closestcampgo.GetComponent<BuildingComponent>();
                    if (closestcamp.Team == player.team && closestcamp.Sector.Unit == null)
                    {
                        if (BuyUnit(UnitType.Soldier, closestcamp.Sector))
                        {
                            tobuy.Remove(UnitType.Soldier);
                        }
                    }
                }
            }

            //spend money for buy units
            foreach (GameObject go in Game.Instance.BuildingsList.ToArray())
            {
                BuildingComponent building = go.GetComponent<BuildingComponent>();
                // An occupied building cannot produce; this includes buildings that received a
                // unit a moment earlier.
                if (building.Team == Player.team && building.Sector.Unit == null)
                {
                    switch (building.Type)
                    {
                        case BuildingType.Camp:
                            // Takes the first wanted type this building kind can produce and the
                            // player can afford; an unaffordable type is passed over for the next
                            // one in the list.
                            foreach (UnitType ut in tobuy.ToArray())
                            {
                                if (ut == UnitType.Soldier || ut == UnitType.HeavySoldier)
                                {
                                    if (BuyUnit(ut, building.Sector))
                                    {
                                        tobuy.Remove(ut);
                                        break;
                                    }
                                }
                            }
                            break;
                        case BuildingType.Factory:
                            foreach (UnitType ut in tobuy.ToArray())
                            {
                                if (ut == UnitType.RocketLauncher || ut == UnitType.LightTank || ut == UnitType.HeavyTank || ut == UnitType.Artillery || ut == UnitType.AntiAircraftTank || ut == UnitType.APC)
                                {
                                    if (BuyUnit(ut, building.Sector))
                                    {
                                        tobuy.Remove(ut);
                                        break;
                                    }
                                }
                            }
                            break;
                        case BuildingType.Airfield:
                            foreach (UnitType ut in tobuy.ToArray())
                            {
                                if (ut == UnitType.FighterAircraft || ut == UnitType.Bomber || ut == UnitType.TransportAircraft)
                                {
                                    if (BuyUnit(ut, building.Sector))
                                    {
                                        tobuy.Remove(ut);
                                        break;
                                    }
                                }

                            }
                            break;

                    }
                    yield return null;
                }
            }
        }
        if (Game.Instance.Gameinfos.difficulty == Difficulty.DifficultyHard)
            StartFleeCoroutine();
        else
            StartAICoroutine();
    }
    /// <summary>
    /// Reads the price from Data.UnitInfos, with 0 when the field is absent. When credits suffice,
    /// it deducts them, records a spawn action with a fresh unit id and creates the unit at once;
    /// returns false and changes nothing when credits are short.
    /// </summary>
    private bool BuyUnit(UnitType unittype, TileSector sector)
    {
        Dictionary<string, object> unitinfo = Data.UnitInfos[unittype.ToString()] as Dictionary<string, object>;
        int price = unitinfo.GetFieldValue("Price", 0);
        if (Player.credits >= price)
        {
            Player.credits -= price;
            Dictionary<string, object> action = new Dictionary<string, object>();
            action["type"] = (int)ActionType.ActionSpawnUnit;
            // Post-increment: the action takes the current counter value and the game's counter
            // moves on for the next unit.
            action["uid"] = Game.Instance.UnitNumber++;
            action["utp"] = (int)unittype;
            action["utm"] = (int)Player.team;
            action["x"] = sector.MapX;
            action["y"] = sector.MapY;
            action["p"] = price;
            Game.Instance.AddAction(action);
            // Storing the created unit on the sector is what later occupancy checks in AIBuy see.
            sector.Unit = Game.Instance.ExecuteCreateUnitAction(action, true);
            ConsoleLog.Log("PlayerAI buy unit " + unittype.ToString());
            return true;
        }
        return false;
    }

    /// <summary>
    /// Starts StepAI on the next frame through EventManager; the handle is kept for Release. Also
    /// passed as the continuation to Game.PlayTurn.
    /// </summary>
    private void StartAICoroutine()
    {
        invokers.Add(EventManager.Instance.InvokeNextFrame(() =>
        {
            StartCoroutine("StepAI");
        }));
    }
    /// <summary>
    /// Same as StartAICoroutine but for StepAIFlee; it is the continuation of PlayTurnFlee, so flee
    /// steps repeat until none is needed.
    /// </summary>
    private void StartFleeCoroutine()
    {
        invokers.Add(EventManager.Instance.InvokeNextFrame(() =>
        {
            StartCoroutine("StepAIFlee");
        }));
    }

    /// <summary>
    /// Picks at most one unit per run to retreat. A unit flees when its health is 30 or less, or
    /// when any current fight would end with the counterattack dropping its health to zero or
    /// below. The chosen unit leaves unitstomove, so repeated runs go through different units.
    /// </summary>
    public IEnumerator StepAIFlee()
    {
        ConsoleLog.Log("StepAIFlee");
        GameObject unitmustflee = null;
        foreach (GameObject go in unitstomove.ToArray())
        {
            UnitCombatComponent unitcombat = go.GetComponent<UnitCombatComponent>();
            HealthComponent health = go.GetComponent<HealthComponent>();
            if (health.health <= 30)
            {
                unitmustflee = go;
                break;
            }
            else if (unitcombat.TargetUnits.Count>0)
            {
                foreach (UnitFight fight in unitcombat.TargetUnits.ToArray())
                {
                    HealthComponent unithealth = fight.attacker.GetComponent<HealthComponent>();
                    HealthComponent enemyhealth = fight.defender.GetComponent<HealthComponent>();
                    int damage = unitcombat.ComputeDamage(fight.attacker, fight.defender, fight.distance);
                    int counterDamage = 0;
                    // The counterattack is computed with the defender's health after the hit.
                    // Example: defender at 50 taking 30 answers as a 20-health unit; if the hit
                    // reaches 50 or more, no counter is counted.
                    if (enemyhealth.health - damage > 0)
                    {
                        counterDamage = UnitCombatComponent.ComputeDamage(fight.defender, fight.attacker, enemyhealth.health - damage, unithealth.health, fight.distance);
                    }
                    if (unithealth.health - counterDamage <= 0)
                    {
                        unitmustflee = go;
                        break;
                    }
                }
            }
            if (unitmustflee != null)
                break;
        }
        if (unitmustflee != null)
        {
            try
            {
                unitstomove.Remove(unitmustflee);
                UnitDataComponent unitdata = unitmustflee.GetComponent<UnitDataComponent>();
                UnitMoveComponent unitmove = unitmustflee.GetComponent<UnitMoveComponent>();
                int closest = 999;
                TileSector movesector = null;
                List<TileSector> lpath = null;
                // Among owned buildings that FindPath reaches with a non-empty path, the one
                // nearest by map distance is the destination.
                foreach (GameObject bgo in Game.Instance.BuildingsList.ToArray())
                {
                    BuildingComponent building = bgo.GetComponent<BuildingComponent>();
                    if (building.Team == unitdata.Team)
                    {
                        List<TileSector> path = unitmove.FindPath(unitmove.CurrentSector, building.Sector, 20);
                        if (path != null && path.Count > 0)
                        {
                            int dist = TileMap.Instance.GetDistance(building.Sector, unitmove.CurrentSector);
                            if (dist < closest)
                            {
                                closest = dist;
                                movesector = building.Sector;
                                lpath = path;
                            }
                        }
                    }
                }
                if (movesector != null && lpath != null)
                {
                    TileSector[] path = lpath.ToArray();
                    TileSector[] movablesectors = unitmove.GetMoveableSectors(false).ToArray();

                    movesector = null;
                    // Walks the path from its destination end backward and stops at the first
                    // sector the unit can reach this turn; the test runs for path[1] at the latest
                    // before the loop ends.
                    int i = path.Length - 1;
                    bool contains = false;
                    do
                    {
                        movesector = path[i--];
                        contains = false;
                        foreach(TileSector s in movablesectors)
                        {
                            if (s == movesector)
                            {
                                contains = true;
                                break;
                            }
                        }
                    }
                    while (i > 0 && !contains);

                    // Follows parent links back while the chosen sector holds another unit, so the
                    // move ends on a free sector or on the unit's own.
                    while (movesector != null && movesector.Unit != null && movesector != unitmove.CurrentSector)
                        movesector = movesector.parent;
                    if (movesector != null)
                    {
                        List<object> actions = new List<object>();
                        
                        Dictionary<string, object> action = new Dictionary<string, object>();
                        action["uid"] = unitdata.unitID;
                        action["type"] = (int)ActionType.ActionMoveUnit;
                        action["fromx"] = unitmove.CurrentSector.MapX;
                        action["fromy"] = unitmove.CurrentSector.MapY;
                        action["tox"] = movesector.MapX;
                        action["toy"] = movesector.MapY;
                        actions.Add(action);
                        Game.Instance.AddAction(action);
                        
                        nextframeactions.Add(() =>
                        {
                            StartCoroutine("PlayTurnFlee", actions);
                        });
                    }
                    else
                        StartFleeCoroutine();
                }
                else
                    StartFleeCoroutine();
                ConsoleLog.Log("Unit " + unitdata.unitID.ToString() + " has to flee");
            }
            catch (Exception e)
            {
                ConsoleLog.Log("Flee exception 2 " + e.Message + " " + e.StackTrace);
                StartAICoroutine();
            }
            yield return null;
        }
        else
        {
            ConsoleLog.Log("No unit has to flee");
            StartAICoroutine();
        }
    }
    /// <summary>
    /// One decision per run, in this order: a best attack on the HQ occupier, a batch of captures
    /// by infantry standing on foreign buildings, a best attack on any visible enemy, and otherwise
    /// one unit approaching the nearest enemy or idling. The chosen actions are handed to PlayTurn
    /// with StartAICoroutine as continuation; the turn finishes when unitstomove is empty.
    /// </summary>
    private IEnumerator StepAI()
    {
        ConsoleLog.Log("Begin StepAI: " + unitstomove.Count + " units to move with " + enemies.Count + " enemies");
        int maxdamage = 0;
        UnitFight? fighttoattack;
        fighttoattack = null;
        TileSector movesector = null;
        // Only entered while hqunderattack is set; UnitOnHQDie clears it when the occupier dies,
        // and later runs skip this block.
        if (hqunderattack)
        {
            BuildingComponent hq = hqgameobject.GetComponent<BuildingComponent>();
            GameObject enemygo = hq.Sector.Unit;
            UnitMoveComponent enemymove = enemygo.GetUnitMove();

            foreach (GameObject go in unitstomove.ToArray())
            {
                UnitDataComponent unitdata = go.GetComponent<UnitDataComponent>();
                UnitMoveComponent unitmove = go.GetComponent<UnitMoveComponent>();
                UnitCombatComponent unitcombat = go.GetComponent<UnitCombatComponent>();
                bool needtomove = true;
                if (unitdata.IsTransported || unitdata.IsTransporter)
                    continue;

                //is the unit already attacking enemy unit
                if (unitcombat.TargetUnits.Count > 0)
                {
                    foreach (UnitFight fight in unitcombat.TargetUnits.ToArray())
                    {
                        if (fight.defender == enemygo)
                        {

                            int damage = unitcombat.ComputeDamage(fight.attacker, fight.defender, fight.distance);
                            // Fights already set up by CheckForAttacks need no move, so movesector
                            // is cleared to attack from where the unit stands.
                            if (damage > 0 && damage > maxdamage)
                            {
                                fighttoattack = fight;
                                maxdamage = damage;
                                movesector = null;
                            }
                            needtomove = false;
                            break;
                        }
                    }
                }
                //only melee attack
                if (needtomove && !unitdata.IsRangedUnit)
                {
                    TileSector[] sectors = unitmove.GetMoveableSectors(false).ToArray();
                    TileSector[] targetsectors = TileMap.Instance.GetNeighbors(enemymove.CurrentSector, unitdata.AttackRangeMin, unitdata.AttackRangeMax).ToArray();

                    TileSector farthest = null;
                    int fardist = 0;
                    foreach (TileSector reachable in sectors)
                    {
                        foreach (TileSector attackspot in targetsectors)
                        {
                            if (reachable == attackspot)
                            {
                                int dist = TileMap.Instance.GetDistance(enemymove.CurrentSector, attackspot);
                                if (dist > fardist)
                                {
                                    fardist = dist;
                                    farthest = reachable;
                                }
                            }
                        }
                    }
                    if (farthest != null)
                    {
                        // Damage is estimated at distance 1 for ranking, while the recorded fight
                        // keeps the real distance of the chosen spot.
                        int damage = unitcombat.ComputeDamage(go, enemygo, 1);
                        if (damage > 0 && damage > maxdamage)
                        {
                            fighttoattack = new UnitFight() { attacker = go, defender = enemygo, distance = fardist };
                            maxdamage = damage;
                            movesector = farthest;
                        }
                    }
                }
                yield return null;
            }
        }
        // When any capture is found, the run ends here and a HQ attack chosen above is dropped;
        // the next run chooses again with the capturing units removed.
        if (shouldcapture)
        {
            List<object> actions = new List<object>();
            List<GameObject> playedunits = new List<GameObject>();
            //all units that can capture carefully
            foreach (GameObject go in unitstomove.ToArray())
            {
                UnitDataComponent unitdata = go.GetComponent<UnitDataComponent>();
                UnitMoveComponent unitmove = go.GetComponent<UnitMoveComponent>();
                HealthComponent unithealth = go.GetComponent<HealthComponent>();

                if (!unitdata.IsInfantry)
                    continue;
                if (unitmove.CurrentSector.Building == null)
                    continue;
                GameObject building = unitmove.CurrentSector.Building;
                BuildingComponent buildingcomponent = building.GetComponent<BuildingComponent>();
                if (buildingcomponent.Team != unitdata.Team && !unitdata.HasAttacked)
                {
                    Dictionary<string, object> captureaction = new Dictionary<string, object>();
                    captureaction["bid"] = buildingcomponent.bID;
                    captureaction["type"] = (int)ActionType.ActionCapture;
                    captureaction["uid"] = unitdata.unitID;
                    // Capture strength is health in tenths, cut down by integer division: health
                    // 75 gives 7.
                    captureaction["d"] = unithealth.health / 10;
                    actions.Add(captureaction);
                    Game.Instance.AddAction(captureaction);
                    playedunits.Add(go);
                }
                yield return null;
            }
            if (actions.Count > 0)
            {
                foreach (GameObject go in playedunits.ToArray())
                    unitstomove.Remove(go);
                nextframeactions.Add(() =>
                {
                    StartCoroutine("PlayTurn", actions);
                });
                yield break;
            }
        }
        // Skipped when the HQ block already chose an attack; otherwise every visible enemy is
        // paired with every idle unit and the pairing with the highest damage wins.
        if (fighttoattack == null)
        {
            //enemies to attack in move range
            foreach (GameObject enemygo in enemies.ToArray())
            {
                HealthComponent enemyhealth = enemygo.GetComponent<HealthComponent>();
                UnitDataComponent enemydata = enemygo.GetComponent<UnitDataComponent>();
                UnitMoveComponent enemymove = enemygo.GetComponent<UnitMoveComponent>();

                if (!enemydata.IsVisible)
                    continue;
                foreach (GameObject go in unitstomove.ToArray())
                {
                    HealthComponent unithealth = go.GetComponent<HealthComponent>();
                    UnitDataComponent unitdata = go.GetComponent<UnitDataComponent>();
                    UnitMoveComponent unitmove = go.GetComponent<UnitMoveComponent>();
                    UnitCombatComponent unitcombat = go.GetComponent<UnitCombatComponent>();
                    bool needtomove = true;
                    if (unitdata.IsTransported || unitdata.IsTransporter || unitdata.HasAttacked)
                        continue;
                    //Ignore the combat has no effect
                    Dictionary<string, object> attackerbasedamage = Data.BaseDamage[unitdata.UnitType.ToString()] as Dictionary<string, object>;
                    int chartDmg = attackerbasedamage.GetFieldValue(enemydata.UnitType.ToString(), 0);
                    if (chartDmg == 0)
                        continue;
                    int damage = unitcombat.ComputeDamage(go, enemygo, 1);
                    //Is the unit already attack this target
                    if (unitcombat.TargetUnits.Count > 0)
                    {
                        foreach (UnitFight fight in unitcombat.TargetUnits.ToArray())
                        {
                            if (fight.defender == enemygo)
                            {
                                damage = unitcombat.ComputeDamage(fight.attacker, fight.defender, fight.distance);
                                if (damage > 0 && damage > maxdamage)
                                {
                                    fighttoattack = fight;
                                    maxdamage = damage;
                                    movesector = null;
                                }
                                needtomove = false;
                                break;
                            }
                        }
                    }
                    //Is the enemy in range
                    int distance = Math.Abs(enemymove.CurrentSector.MapX - unitmove.CurrentSector.MapX) + Math.Abs(enemymove.CurrentSector.MapY - unitmove.CurrentSector.MapY);
                    if (needtomove && !unitdata.IsRangedUnit && unitdata.Behavior != AIUnitBehavior.BehaviorStay && distance <= unitdata.MoveRange + unitdata.AttackRangeMax && damage > 0)
                    {
                        TileSector[] sectors = unitmove.GetMoveableSectors(false).ToArray();
                        TileSector[] targetsectors = TileMap.Instance.GetNeighbors(enemymove.CurrentSector, unitdata.AttackRangeMin, unitdata.AttackRangeMax).ToArray();

                        TileSector farthest = null;
                        int fardist = 0;
                        foreach (TileSector reachable in sectors)
                        {
                            foreach (TileSector attackspot in targetsectors)
                            {
                                if (reachable == attackspot)
                                {
                                    ConsoleLog.Log("s1: " + reachable.MapPos.ToString() + " == s2: " + attackspot.MapPos.ToString());
                                    int dist = TileMap.Instance.GetDistance(enemymove.CurrentSector, attackspot);
                                    if (dist > fardist)
                                    {
                                        fardist = dist;
                                        farthest = reachable;
                                    }
                                }
                            }
                        }
                        // The damage compared here is the estimate from distance 1 unless an
                        // existing fight against this enemy replaced it above.
                        if (farthest != null && damage > maxdamage)
                        {
                            fighttoattack = new UnitFight() { attacker = go, defender = enemygo, distance = fardist };
                            maxdamage = damage;
                            movesector = farthest;
                        }
                    }
                }
                yield return null;
            }
        }
        // The move, when needed, is recorded before the attack, so PlayTurn applies them in that
        // order.
        if (fighttoattack != null)
        {
            List<object> actions = new List<object>();
            UnitFight fight = fighttoattack.Value;
            GameObject attacker = fight.attacker;
            GameObject defender = fight.defender;

            UnitDataComponent attackerData = attacker.GetComponent<UnitDataComponent>();
            UnitMoveComponent attackerMove = attacker.GetComponent<UnitMoveComponent>();
            UnitDataComponent defenderData = defender.GetComponent<UnitDataComponent>();
            HealthComponent attackerhealth = attacker.GetComponent<HealthComponent>();
            HealthComponent defenderHealth = defender.GetComponent<HealthComponent>();
            OnDestroyComponent defenderondestroy = defender.GetComponent<OnDestroyComponent>();

            if (movesector != null)
            {
                Dictionary<string, object> action = new Dictionary<string, object>();
                action["uid"] = attackerData.unitID;
                action["type"] = (int)ActionType.ActionMoveUnit;
                action["fromx"] = attackerMove.CurrentSector.MapX;
                action["fromy"] = attackerMove.CurrentSector.MapY;
                action["tox"] = movesector.MapX;
                action["toy"] = movesector.MapY;
                actions.Add(action);
                Game.Instance.AddAction(action);
            }

            // Keeps the enemies list from holding the defender once it dies or is destroyed. The
            // handlers are added once per defender, however often it is attacked.
            if (watchedenemies.Add(defender))
            {
                defenderHealth.OnDie += (object o) =>
                {
                    GameObject go = o as GameObject;
                    enemies.Remove(go);
                };
                defenderondestroy.OnDestroyEvent += () => { enemies.Remove(defender); };
            }
            int counterDamage = 0;
            // Attack and counter damage are decided here and stored in the action, with the
            // counter based on the defender's remaining health as in the flee check.
            int finalDamage = UnitCombatComponent.ComputeDamage(attacker, defender, attackerhealth.health, defenderHealth.health, fighttoattack.Value.distance);
            if (defenderHealth.health - finalDamage > 0)
            {
                counterDamage = UnitCombatComponent.ComputeDamage(defender, attacker, defenderHealth.health - finalDamage, attackerhealth.health, fighttoattack.Value.distance);
            }
            {//attack action
                Dictionary<string, object> action = new Dictionary<string, object>();
                action["uid"] = attackerData.unitID;
                action["type"] = (int)ActionType.ActionAttackUnit;
                action["aid"] = attackerData.unitID;
                action["did"] = defenderData.unitID;
                action["dist"] = fighttoattack.Value.distance;
                action["ad"] = finalDamage;
                action["cd"] = counterDamage;
                actions.Add(action);
                Game.Instance.AddAction(action);
            }
            // The attacker is done for this turn whatever the result of the fight.
            unitstomove.Remove(attacker);
            if (actions == null)
                throw new Exception("PlayerAI actions null! WTF? ");
            nextframeactions.Add(() =>
            {
                StartCoroutine("PlayTurn", actions);
            });
        }
        else
        {
            // Hard difficulty never skips; passive behavior always uses the easy bag, and active
            // behavior uses the bag of the current difficulty.
            bool skipattack = false;
            if (behavior == AIBehavior.Passive)
            {
                skipattack = sb_easy.Next();
            }
            else
            {
                if (Game.Instance.Gameinfos.difficulty == Difficulty.DifficultyEasy)
                {
                    skipattack = sb_easy.Next();
                }
                else if (Game.Instance.Gameinfos.difficulty == Difficulty.DifficultyNormal)
                {
                    skipattack = sb_normal.Next();
                }
            }

            if (unitstomove.Count == 0)
            {
                FinishTurn();
                yield break;
            }

            // Takes units in list order; the unit is removed before any check, so every run in
            // this branch shrinks the list by one.
            GameObject unitgo = unitstomove[0];
            UnitDataComponent unitdata = unitgo.GetComponent<UnitDataComponent>();
            UnitMoveComponent unitmove = unitgo.GetComponent<UnitMoveComponent>();
            HealthComponent unithealth = unitgo.GetComponent<HealthComponent>();

            TileSector enemysector = null;
            GameObject closestenemy = null;
            int closest = 255;

            unitstomove.RemoveAt(0);

            // Units that already moved, drew a skip, are told to stay or carry the default
            // behavior value do nothing, and the next step is started.
            if (unitdata.HasMoved || skipattack || 
                unitdata.Behavior == AIUnitBehavior.BehaviorStay || unitdata.Behavior == default(AIUnitBehavior))
            {
                nextframeactions.Add(StartAICoroutine);
                yield break;
            }
            // Search radius for enemies: at least 22 tiles, or 10 for passive behavior, or the
            // unit's move range when larger.
            int distmax = Math.Max(22, unitdata.MoveRange);
            if (behavior == AIBehavior.Passive)
                distmax = Math.Max(10, unitdata.MoveRange);
            TileSector[] path = null;
            foreach (GameObject enemygo in enemies.ToArray())
            {
                UnitDataComponent enemydata = enemygo.GetComponent<UnitDataComponent>();
                UnitMoveComponent enemymove = enemygo.GetComponent<UnitMoveComponent>();
                Dictionary<string, object> attackerbasedamage = Data.BaseDamage[unitdata.UnitType.ToString()] as Dictionary<string, object>;
                int chartDmg = attackerbasedamage.GetFieldValue(enemydata.UnitType.ToString(), 0);
                // An enemy counts when this unit can damage it, or always when the unit is a
                // transporter carrying units; only the nearest one FindPath reaches within the
                // radius is kept.
                if (chartDmg > 0 || (unitdata.IsTransporter && unitdata.CarriedUnits.Count > 0))
                {
                    int dist = TileMap.Instance.GetDistance(enemymove.CurrentSector, unitmove.CurrentSector);
                    if (dist < closest && dist <= distmax)
                    {
                        
                        List<TileSector> lpath = unitmove.FindPath(unitmove.CurrentSector, enemymove.CurrentSector, 20);
                        if (lpath != null && lpath.Count > 0)
                        {
                            path = lpath.ToArray();
                            closest = dist;
                            closestenemy = enemygo;
                            enemysector = enemymove.CurrentSector;
                        }
                    }
                }
                yield return null;
            }

            //closest cappable building or transporter with free space
            int bid = -1;
            // For infantry, an empty non-owned building or an own transporter with room replaces
            // the target sector only when closer than the enemy found, since closest is shared;
            // choosing a transporter resets bid to -1.
            if (unitdata.IsInfantry && shouldcapture)
            {
                foreach (GameObject go in Game.Instance.BuildingsList.ToArray())
                {
                    BuildingComponent building = go.GetComponent<BuildingComponent>();
                    if (building.Team != Player.team && building.Sector.Unit == null)
                    {
                        int dist = TileMap.Instance.GetDistance(building.Sector, unitmove.CurrentSector);
                        if (dist < closest)
                        {
                            closest = dist;
                            enemysector = building.Sector;
                            bid = building.bID;
                        }
                    }
                }
                foreach (GameObject go in unitstomove.ToArray())
                {
                    UnitDataComponent transportdata = go.GetComponent<UnitDataComponent>();
                    UnitMoveComponent transportmove = go.GetComponent<UnitMoveComponent>();
                    if (transportdata.IsTransporter && transportdata.CarriedUnits.Count < transportdata.TransportCapacity)
                    {
                        int dist = TileMap.Instance.GetDistance(transportmove.CurrentSector, unitmove.CurrentSector);
                        if (dist < closest)
                        {
                            closest = dist;
                            enemysector = transportmove.CurrentSector;
                            bid = -1;
                        }
                    }
                }
            }

            // The move always follows the path toward the nearest enemy; a chosen building or
            // transporter sector only matters if that move happens to end on it.
            if (closestenemy != null && path != null)
            {
                TileSector[] movablesectors = unitmove.GetMoveableSectors(false).ToArray();
                List<object> actions = new List<object>();

                movesector = null;
                int i = path.Length - 1;
                bool contains = false;
                do
                {
                    movesector = path[i--];
                    contains = false;
                    foreach (TileSector s in movablesectors)
                    {
                        if (s == movesector)
                        {
                            contains = true;
                            break;
                        }
                    }
                }
                while (i > 0 && !contains);
                bool checksectorweight = false;
                // On hard difficulty, melee units also back away from sectors whose weight is
                // above 1.
                if (!unitdata.IsRangedUnit && Game.Instance.Gameinfos.difficulty == Difficulty.DifficultyHard)
                {
                    checksectorweight = true;
                }
                while (movesector != null && (movesector.Unit != null || (checksectorweight && movesector.Weight > 1)) && movesector != unitmove.CurrentSector)
                    movesector = movesector.parent;
                if (movesector != null && movesector != unitmove.CurrentSector)
                {
                    Dictionary<string, object> action = new Dictionary<string, object>();
                    action["uid"] = unitdata.unitID;
                    action["type"] = (int)ActionType.ActionMoveUnit;
                    action["fromx"] = unitmove.CurrentSector.MapX;
                    action["fromy"] = unitmove.CurrentSector.MapY;
                    action["tox"] = movesector.MapX;
                    action["toy"] = movesector.MapY;
                    actions.Add(action);
                    Game.Instance.AddAction(action);
                }

                //after move : if is infantry check if building is here
                if (bid >= 0 && movesector == enemysector && unitdata.IsInfantry)
                {
                    Dictionary<string, object> captureaction = new Dictionary<string, object>();
                    captureaction["bid"] = bid;
                    captureaction["type"] = (int)ActionType.ActionCapture;
                    captureaction["uid"] = unitdata.unitID;
                    captureaction["d"] = unithealth.health / 10;
                    actions.Add(captureaction);
                    Game.Instance.AddAction(captureaction);
                }

                int actioncount = actions.Count;
                if (actioncount > 0)
                {
                    ConsoleLog.Log("Play actions " + actioncount.ToString());
                    nextframeactions.Add(() =>
                    {
                        StartCoroutine("PlayTurn", actions);
                    });
                }
                else
                {
                    ConsoleLog.Log("no actions to play");
                    nextframeactions.Add(StartAICoroutine);
                }
            }
            else if (unitmove.CurrentSector.Building != null)
            {
                List<object> actions = new List<object>();
                TileSector[] neighbors = TileMap.Instance.GetNeighbors(unitmove.CurrentSector).ToArray();
                foreach (TileSector s in neighbors)
                {
                    if (s.Unit == null)
                    {
                        Dictionary<string, object> action = new Dictionary<string, object>();
                        action["uid"] = unitdata.unitID;
                        action["type"] = (int)ActionType.ActionMoveUnit;
                        action["fromx"] = unitmove.CurrentSector.MapX;
                        action["fromy"] = unitmove.CurrentSector.MapY;
                        action["tox"] = s.MapX;
                        action["toy"] = s.MapY;
                        actions.Add(action);
                        Game.Instance.AddAction(action);
                        break;
                    }
                }
                if (actions.Count > 0)
                    nextframeactions.Add(() =>
                    {
                        StartCoroutine("PlayTurn", actions);
                    });
                else
                    nextframeactions.Add(StartAICoroutine);
            }
            else
                nextframeactions.Add(StartAICoroutine);
        }
    }
    /// <summary>
    /// Takes the argument as object, as given by StartCoroutine by name, and casts it to
    /// List&lt;object&gt;.
    /// </summary>
    public IEnumerator PlayTurn(object actions)
    {
        return PlayTurn(actions as List<object>);
    }
    public IEnumerator PlayTurnFlee(object actions)
    {
        return PlayTurnFlee(actions as List<object>);
    }
    public IEnumerator PlayTurn(List<object> actions)
    {
        // Plays the recorded actions for the current turn index and passes StartAICoroutine to
        // Game.PlayTurn as the continuation.
        return Game.Instance.PlayTurn(Game.Instance.Turnindex, actions, StartAICoroutine, false, false);
    }
    public IEnumerator PlayTurnFlee(List<object> actions)
    {
        // As PlayTurn, but continues with StartFleeCoroutine so fleeing is checked again.
        return Game.Instance.PlayTurn(Game.Instance.Turnindex, actions, StartFleeCoroutine, false, false);
    }
    /// <summary>
    /// Returns the building of the given type nearest the player's HQ, or null when none exists; it
    /// does not check the team, which callers do. Needs hqgameobject to be set.
    /// </summary>
    protected GameObject GetClosestBuilding(BuildingType type)
    {
        int closest = 999;
        GameObject chosengo = null;
        foreach (GameObject go in Game.Instance.BuildingsList.ToArray())
        {
            if (go != hqgameobject)
            {
                BuildingComponent building = go.GetComponent<BuildingComponent>();
                BuildingComponent hq = hqgameobject.GetComponent<BuildingComponent>();
                if (building.Type != type)
                    continue;
                int dist = TileMap.Instance.GetDistance(building.Sector, hq.Sector);
                if (dist < closest)
                {
                    closest = dist;
                    chosengo = go;
                }
            }
        }
        return chosengo;
    }
    /// <summary>
    /// Returns the unit in unitstomove nearest to the sector, or null when the list is empty; ties
    /// keep the first one found.
    /// </summary>
    protected GameObject GetClosestUnitToMove(TileSector sector)
    {
        int closest = 999;
        GameObject chosengo = null;
        foreach (GameObject go in unitstomove.ToArray())
        {
            UnitMoveComponent unitmove = go.GetComponent<UnitMoveComponent>();
            int dist = TileMap.Instance.GetDistance(unitmove.CurrentSector, sector);
            if (dist < closest)
            {
                closest = dist;
                chosengo = go;
            }
        }
        return chosengo;
    }
    /// <summary>
    /// Releases the highlight lock and the AI flag, then starts the one-second timer whose event
    /// ends the turn.
    /// </summary>
    private void FinishTurn()
    {
        TileSector.Lockhighlight = false;
        Game.Instance.IsAIPlaying = false;
        trigger.Start(1.0f);
    }
    /// <summary>
    /// Only this player's team starts the AI, and StartTurn runs one frame later; the handle is
    /// kept so Release can cancel it.
    /// </summary>
    private void OnStartTurn(Team playerteam)
    {
        if (playerteam == Player.team)
            invokers.Add(EventManager.Instance.InvokeNextFrame(StartTurn));
    }
    /// <summary>
    /// Runs every action queued since the last frame, in order, then empties the queue.
    /// </summary>
    void Update()
    {
        if (nextframeactions.Count > 0)
        {
            foreach (Action action in nextframeactions)
                action();
            nextframeactions.Clear();
        }
    }
}
