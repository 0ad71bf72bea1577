/*
 * Keeps the registry of creatures in the current session and builds new creatures from loaded
 * definitions. The static LoadDataCO has to finish before any definition lookup, because every
 * lookup reads the static list it fills. Initialise has to run before Add, Clear or any query,
 * because it creates the registry list. All SpawnCreature overloads end in the position-based
 * overload, which picks a prefab and component type from the definition's traits, then sets up
 * childhood, age and optional starting traits. Several queries return one reused list per method,
 * and the next call of that same method clears and refills it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cat;
using Newtonsoft.Json;
using Cat.Localization;
using UnityEngine;
using Debug = Cat.Debug;

public class CreaturesHandler : MonoBehaviour, IClearable {
    /// <summary>
    /// Gates the diagnostic log lines in the lifecycle, registry and occupy/free methods.
    /// </summary>
    bool VERBOSE;

    /// <summary>
    /// Each shortcut goes through GetDefinitionByName, so it is answered from the cache after the
    /// first hit and is null if no definition has that name.
    /// </summary>
    public CreatureDefinition PipDefinition => GetDefinitionByName("Pip");
    public CreatureDefinition PipChildDefinition => GetDefinitionByName("PipChild");
    public CreatureDefinition ElderDefinition => GetDefinitionByName("Elder");

    public GameObject pipoPrefab;
    public GameObject elderPrefab;
    public GameObject animalPrefab;
    public GameObject machinePrefab;
    public GameObject creaturePrefab;

    /// <summary>
    /// Each entry is spawned, in order, right after the Elder when a new game starts.
    /// </summary>
    public CreatureDefinition[] DEBUG_CREATURES_TO_SPAWN;

    public CreatureTrait pipoTrait;
    public CreatureTrait workerTrait;
    public CreatureTrait farmAnimalTrait;
    public CreatureTrait animalTrait;
    public CreatureTrait machineTrait;
    public CreatureTrait childTrait;
    public CreatureTrait elderTrait;
    public CreatureTrait soulTrait;

    /// <summary>
    /// Static, so every handler instance shares it; it stays null until LoadDataCO completes, and
    /// any lookup before that throws on Count.
    /// </summary>
    static List<CreatureDefinition> allCreatureDefinitions;
    /// <summary>
    /// Created by Initialise; holds only creatures passed to Add and leaves through Remove or
    /// Clear.
    /// </summary>
    List<Creature> allCreatures;
    /// <summary>
    /// Set when a child worker spawns inside the village; only Clear resets it.
    /// </summary>
    public bool _childWasSeen;

    [Header("Cheat")]
    public bool cheatSpawnPipOnly;

    /// <summary>
    /// Static and shared by every running AnyCreatureIsStillMovingCO, so concurrent waits add their
    /// frame times to the same counter.
    /// </summary>
    static float waitCounter;

    public List<CreatureDefinition> GetAllDefinitions() {
        return allCreatureDefinitions;
    }

    /// <summary>
    /// Keyed by the exact string passed in, while matching ignores case, so "pip" and "Pip" become
    /// two entries for one definition; misses are not cached, so an unknown name rescans the list
    /// on every call.
    /// </summary>
    Dictionary<string, CreatureDefinition> creatureDefCache = new Dictionary<string, CreatureDefinition>();
    public CreatureDefinition GetDefinitionByName(string n) {
        if (n == null) return null;

        if (creatureDefCache.TryGetValue(n, out var cachedDefinition)) {
            return cachedDefinition;
        }

        for (var i = 0; i < allCreatureDefinitions.Count; i++) {
            var definition = allCreatureDefinitions[i];
            if (definition.name.Equals(n, StringComparison.InvariantCultureIgnoreCase)) {
                creatureDefCache[n] = definition;
                return definition;
            }
        }

        return null;
    }

    /// <summary>
    /// Linear scan with no cache that returns the first definition with a matching ID, or null.
    /// </summary>
    public CreatureDefinition GetDefinitionByID(int id) {
        for (var i = 0; i < allCreatureDefinitions.Count; i++) {
            var definition = allCreatureDefinitions[i];
            if (definition.ID == id) {
                return definition;
            }
        }

        return null;
    }

    public int NCreatureDefinitions => allCreatureDefinitions.Count;

    /// <summary>
    /// Iterators cannot have out parameters, so the loader writes its result into the Pointer, and
    /// the static list is assigned only after the loader coroutine has finished.
    /// </summary>
    public static IEnumerator LoadDataCO() {
        var allCreaturesPointer = new Pointer<List<CreatureDefinition>>();
        yield return DataLoader.LoadAllCreatureDefinitionsCO(allCreaturesPointer, false);
        allCreatureDefinitions = allCreaturesPointer.reference;
    }

    public void Initialise() {
        if (VERBOSE) Debug.Log("Initialised Creatures Handler");
        allCreatures = new List<Creature>();

        // The talking counter is static on Creature, so it is reset here together with the
        // registry.
        Creature.TotalCreaturesTalking = 0;
    }

    public void Clear() {
        Debug.LogIf(VERBOSE, "ClearBuilding Creatures Handler");

        // The registry is emptied first, and then every Creature component under the world
        // transform is destroyed, including inactive ones (the true argument), so creatures that
        // were never registered are removed as well.
        allCreatures.Clear();
        _childWasSeen = false;

        Creature[] allSceneCreatures = Game.I.WorldTransform.GetComponentsInChildren<Creature>(true);
        foreach (Creature c in allSceneCreatures) {
            c.FinalDestroy();
        }
    }

    public void EndGame() {
        if (VERBOSE) Debug.Log("EndGame Creatures Handler");
    }

    /// <summary>
    /// Reused result list for GetAllAliveCreatures.
    /// </summary>
    List<Creature> GetAllAliveCreatures_cache = new List<Creature>();
    public void InitialiseNewGameStart() {
        if (VERBOSE) Debug.Log("StartGame Creatures Handler");

        // The Elder goes through the random-offset overload, so it lands one to three units from
        // the origin.
        SpawnCreature(Game.I.creaturesHandler.ElderDefinition);

        if (DEBUG_CREATURES_TO_SPAWN.HasElements()) {
            for (int i = 0; i < DEBUG_CREATURES_TO_SPAWN.Length; i++) {
                CreatureDefinition defToSpawn = DEBUG_CREATURES_TO_SPAWN[i];
                SpawnCreature(defToSpawn);
            }
        }

    }

    public List<Creature> GetAllCreatures() {
        // Walks backwards so that RemoveAt does not skip the entry that slides into the removed
        // slot. An entry whose definition read throws, such as a null reference, is logged and
        // dropped, and the editor is paused.
        for (int i = allCreatures.Count - 1; i >= 0; i--) {
            try {
                CreatureDefinition cd = allCreatures[i].definition;
            } catch (Exception e) {
                Debug.LogError("NULL CREATURE FOR SOME REASON!");
                allCreatures.RemoveAt(i);
                UnityEngine.Debug.Break();
            }
        }
        return allCreatures;
    }

    public List<Creature> GetAllAliveCreatures() {
        // Returns the shared cache list, which the next call clears, so callers should copy it if
        // they keep it.
        GetAllAliveCreatures_cache.Clear();
        foreach (Creature c in allCreatures) {
            if (c.IsAlive) GetAllAliveCreatures_cache.Add(c);
        }
        return GetAllAliveCreatures_cache;
    }

    public void Add(Creature c) {
        // The Contains guard keeps duplicates out and stops RegisterUID from running twice for the
        // same creature.
        if (allCreatures.Contains(c)) return;

        if (VERBOSE) Debug.Log($"Added {c} to Creatures Handler");
        c.RegisterUID();
        allCreatures.Add(c);

        if (c == null) {
            Debug.LogError($"ADDING A NULL CREATURE!");
        }
    }

    public void Remove(Creature c) {
        // A Pipo is also unregistered from the pips handler before it leaves this list.
        if (c is Pipo) {
            Game.I.pipsHandler.Remove(c as Pipo);
        }

        if (VERBOSE) Debug.Log($"Removed {c} from Creatures Handler");
        allCreatures.Remove(c);
    }

    public Creature SpawnLoadedCreature(int defID, bool isLoading = false, CreatureData data = null) {
        // The data argument is read for OffVillage, so callers have to pass it even though it
        // defaults to null; the position starts at zero.
        return SpawnCreature(GetDefinitionByID(defID), Vector3.zero, isLoading, data, data.OffVillage);
    }

    public Creature SpawnCreature(CreatureDefinition def, SpawnPosition spawnPosition, SpawnLevel spawnLevel, bool offVillage = false) {
        // The grid chooses the actual point from the requested position and level.
        Vector3 spawnPos = Game.I.grid.GetRandomGridPoint(spawnPosition, spawnLevel);

        return SpawnCreature(def, spawnPos, false, null, offVillage);
    }

    /// <summary>
    /// Places the creature at a random angle and distance around the origin. For example, two
    /// cosmetic rolls of 0.5 give an angle of 180 degrees and a range of 1 + 0.5 * 2 = 2, so
    /// Vector2.up becomes about (0, -2, 0).
    /// </summary>
    public Creature SpawnCreature(CreatureDefinition def, bool offVillage = false) {
        float rndAng = CRandom.I.FloatCosmetic() * 360.0f;
        Vector2 rotated = Vector2.up;
        rotated = rotated.Rotate(rndAng);

        float rndRange = 1.0f + CRandom.I.FloatCosmetic() * 2.0f;
        rotated *= rndRange;

        Vector3 randomSpawnPosition = (Vector3)rotated;

        return SpawnCreature(def, randomSpawnPosition, false, null, offVillage);
    }

    public Creature SpawnCreature(CreatureDefinition def, Vector3 pos, bool isLoading = false, CreatureData data = null, bool offVillage = false, bool wanders = false) {
        // A null definition returns null without creating anything.
        if (def == null) return null;

        var isPip = IsPipChild(def) || IsPipWorker(def);

        Creature c;
        // The branch order decides the type: the elder trait wins, then pip worker or child, then
        // animal, then machine, and anything else becomes a VillageCreature on the animal prefab.
        // Only pips and animals are counted in the birth statistics.
        if (def.HasTrait(elderTrait)) {
            c = CreateNew<Elder>(elderPrefab, def, isLoading, data);
            (c as Elder).SetElderDefinition(Game.I.elderDefinitionHandler.GetCurrentElderDefinition());
        } else if (isPip) {
            c = CreateNew<Pipo>(pipoPrefab, def, isLoading, data);
            Game.I.statisticsHandler.Increment(StatisticType.N_PIP_BORN, 1);
        } else if (def.HasTrait(animalTrait)) {
            c = CreateNew<FarmAnimal>(animalPrefab, def, isLoading, data);
            Game.I.statisticsHandler.Increment(StatisticType.N_CREATURES_BORN, 1);
        } else if (def.HasTrait(machineTrait)) {
            c = CreateNew<Creature>(machinePrefab, def, isLoading, data);
        } else { // village creature
            c = CreateNew<VillageCreature>(animalPrefab, def, isLoading, data);
        }

        // Creatures with InVillage false are skipped by GetCreaturesWithTraits and by the worker
        // village setup below.
        c.InVillage = !offVillage;

        // Runs on every spawn, loads included.
        def.SetEncountered();
        c.Initialise(pos, isLoading);

        // Only in-village workers get village setup and can raise the child-seen flag.
        if (c is Worker && !offVillage) {
            (c as Worker).InitialisePipInVillage();
            if (def.HasTrait(childTrait)) {
                _childWasSeen = true;
            }
        }

        // The most recently spawned Elder becomes the game's Elder.
        if (c is Elder) Game.I.elder = c as Elder;

        c.transform.SetParent(Game.I.WorldTransform);

        // Every child is flagged as newborn, gets full food and the child special state, and only
        // pips also show a short message.
        if (c.IsChild) {
            c.AddNotification(NotificationType.pip_newborn, true);
            if (c is Pipo) {
                ShortMessageGUI.AddMessage(LocalizationEngine.GetText("msg_pip_newborn", c.OwnName(true)), "pip_newborn", c, true);
            }
            c.SetAtMaxFood();
            c.AddSpecialState(Game.I.specialStatesHandler.ChildCSS);
            if (!(c is Pipo)) {
                // Non-pip children stay children for 3 turns minus the global FasterAnimalGrowth
                // value; for example, a value of 1 leaves 2 turns.
                int childDaysAdjusted = 3 - GameElementDefinition.ValueFromGlobalTraits<FasterAnimalGrowth_BuildingTrait>();
                c.GetSpecialState(Game.I.specialStatesHandler.ChildCSS).ForceRamainingTurns(childDaysAdjusted);
            }
        }

        // Children start at age 1, and everyone else starts at a random age from CRandom.Int(20,
        // 40).
        if (c.IsChild) c.saveData.age = 1;
        else {
            int minPipStartAge = 20;
            int maxPipStartAge = 40;
            c.saveData.age = CRandom.I.Int(minPipStartAge, maxPipStartAge);
        }

        // Traits
        if (GConfig.I.enableStartPipTraits && MonoSingleton<MechanicsHandler>.I.HasUnlocked("DynTraits_Quirks_Start")) {
            if (c is Pipo) {
                // The ?. and ?? drop null entries. Each chosen trait is cast to
                // ParameterizableTraitDefinition, so every trait that can be initial must be of
                // that type or the cast throws.
                IEnumerable<TraitDefinition> moodTraits = Game.I.traitsHandler.GetAllTraits_NoAlloc().Where(x => x?.CanBeInitialTrait ?? false);
                // Two picks, each added with value 1 and with target and condition definitions
                // resolved from the trait's declared definition types.
                for (int i = 0; i < 2; i++) {
                    ParameterizableTraitDefinition selectedTraitDef = (ParameterizableTraitDefinition)moodTraits.ChooseOne(true);

                    int value = 1;
                    GameElementDefinition targetDef;
                    ParameterizableTraitDefinition.DefineParameterizableTraitTarget(selectedTraitDef, selectedTraitDef.TargetDefType, out targetDef);
                    GameElementDefinition condDef;
                    ParameterizableTraitDefinition.DefineParameterizableTraitTarget(selectedTraitDef, selectedTraitDef.ConditionDefType, out condDef);

                    c.AddTag(selectedTraitDef, value, targetDef, condDef, null);
                }
            }
        }

        if (wanders) c.Do_Wander();
        return c;
    }

    public T CreateNew<T>(GameObject prefab, CreatureDefinition def, bool isLoading = false, CreatureData data = null) where T : Creature {
        GameObject newGameObject = GameObject.Instantiate(prefab);
        // GetComponent returns null if the prefab lacks a T, so the prefab has to carry that
        // component before SetFirstDefinition is called on it.
        T c = newGameObject.GetComponent<T>();
        c.SetFirstDefinition(def, isLoading, data);
        return c;
    }

    public T CreateNew<T>(string defName, bool isLoading = false, CreatureData data = null) where T : Creature {
        // Uses the generic creature prefab and loads the definition through DataLoader instead of
        // the cached list.
        return CreateNew<T>(creaturePrefab, DataLoader.LoadCreatureDefinition(defName), isLoading, data);
    }

    public bool IsPipWorker(CreatureDefinition def) {
        // Requires both traits; the pip trait alone is not enough.
        return def.HasTrait(pipoTrait) && def.HasTrait(workerTrait);
    }

    public bool IsPipChild(CreatureDefinition def) {
        return def.HasTrait(pipoTrait) && def.HasTrait(childTrait);
    }

    public bool HasCreatureWithTrait(CreatureTrait trait) {
        return GetFirstCreatureWithTrait(trait) != null;
    }

    public bool HasNoAliveAdultPips() {
        // Counts in-village, alive creatures that have the pip trait and neither the elder trait
        // nor the child trait.
        return GetCreaturesWithTraits(new CreatureTrait[] { pipoTrait }, new CreatureTrait[] { elderTrait, childTrait }).Count == 0;
    }

    public bool OnePipChildWasSeen() {
        return _childWasSeen;
    }

    public void OccupyCreature(Creature c, WorkAction occupyAction) {
        if (VERBOSE) Debug.Log($"Occupying a creature: {c}");
        c.SetOccupied(occupyAction);
    }

    public void FreeCreature(Creature c) {
        // The Unity implicit bool also treats destroyed objects as missing, so these return early.
        if (!c) return;
        if (VERBOSE) Debug.Log($"Freeing a creature: {c}");

        c.SetFree();
        // Marks the creature free first and then lets it choose what to do next.
        c.PerformFreeCourse();
    }

    /// <summary>
    /// Reused result list for GetCreaturesWithTraits.
    /// </summary>
    List<Creature> GetCreaturesWithTraits_cache = new List<Creature>();
    public List<Creature> GetCreaturesWithTraits(CreatureTrait[] yesTraits, CreatureTrait[] noTraits = null) {
        GetCreaturesWithTraits_cache.Clear();

        foreach (Creature c in allCreatures) {
            // Only living creatures inside the village count. An empty yesTraits array lets all of
            // them pass, and a null noTraits skips the exclusion step.
            if (c.InVillage && c.IsAlive) {
                var traitsOk = true;
                foreach (CreatureTrait yesTrait in yesTraits) {
                    if (!c.HasTrait(yesTrait)) {
                        traitsOk = false;
                        break;
                    }
                }
                if (noTraits != null) {
                    foreach (CreatureTrait noTrait in noTraits) {
                        if (c.HasTrait(noTrait)) {
                            traitsOk = false;
                            break;
                        }
                    }
                }
                if (traitsOk) {
                    GetCreaturesWithTraits_cache.Add(c);
                }
            }
        }

        return GetCreaturesWithTraits_cache;
    }

    /// <summary>
    /// Unlike GetCreaturesWithTraits, this scan ignores InVillage, so creatures outside the village
    /// can satisfy it.
    /// </summary>
    public Creature GetFirstCreatureWithTrait(CreatureTrait trait) {
        for (var i = 0; i < allCreatures.Count; i++) {
            var c = allCreatures[i];
            if (c.IsAlive && c.HasTrait(trait)) {
                return c;
            }
        }

        return null;
    }
    
    List<Creature> GetCreaturesOfDefinition_cache = new List<Creature>();
    public List<Creature> GetCreaturesOfDefinition(CreatureDefinition definition) {
        GetCreaturesOfDefinition_cache.Clear();
        foreach (Creature c in allCreatures) {
            // Matches by definition ID, while GetFirstCreatureOfDefinition compares definition
            // references.
            if (c.IsAlive && c.definition.ID == definition.ID) {
                GetCreaturesOfDefinition_cache.Add(c);
            }
        }

        return GetCreaturesOfDefinition_cache;
    }

    /// <summary>
    /// Fills a list owned by the caller and clears it first; it filters on Usable rather than
    /// IsAlive.
    /// </summary>
    public void GetUsableCreatures(CreatureDefinition definition, List<Creature> outputList) {
        outputList.Clear();
        foreach (Creature c in allCreatures) {
            if (c.Usable && c.definition.ID == definition.ID) {
                outputList.Add(c);
            }
        }
    }

    public Creature GetFirstCreatureOfDefinition(CreatureDefinition definition) {
        for (var i = 0; i < allCreatures.Count; i++) {
            var c = allCreatures[i];
            if (c.IsAlive && c.definition == definition) {
                return c;
            }
        }

        return null;
    }

    /// <summary>
    /// Flips on each run, so successive runs send drivers to x = -3, then x = +3, and so on.
    /// </summary>
    int toggledDir = 1;
    IEnumerator TestMoveDriversCO() {
        toggledDir *= -1;
        for (var iCreature = 0; iCreature < currentDrivers.Count; iCreature++) {
            currentDrivers[iCreature].Do_TravelToPoint(Vector3.right * toggledDir * 3, false, 0f, 0f);
            // Half a second passes between each driver's start.
            yield return new WaitForSeconds(0.5f);
        }
    }

    List<Creature> currentDrivers = new List<Creature>();
    public void TestCartDriving() {
        // --- TESTING:
        Creature driver1 = GetCreaturesOfDefinition(GetDefinitionByName("Pip")).FirstOrDefault((Creature c) => !c.IsDriving);
        // The cart spawns at a random offset near the origin and is loaded with three resource
        // types before it is attached.
        Creature newCart = SpawnCreature(GetDefinitionByName("Cart"));
        currentDrivers.Add(driver1);
        Debug.Log("Set driving the " + newCart.name + " by " + driver1.name);
        driver1.Do_Idle();
        newCart.Do_Idle();
        newCart.AddTransportedResource(Game.I.resourcesHandler.GetResourceTypeByName("Stone"));
        newCart.AddTransportedResource(Game.I.resourcesHandler.GetResourceTypeByName("Wood"));
        newCart.AddTransportedResource(Game.I.resourcesHandler.GetResourceTypeByName("Wheat"));
        // The cart is set riding on the driver with Walking, and the driver is then sent toward
        // the origin.
        newCart.SetRidingOn(driver1, -1, Creature.RidingType.Walking);
        driver1.Do_TravelToPoint(Vector3.zero, false, 0f, 0f);
    }

    void TestRidingAndDriving(string driverDefName, string drivenDefName) {
        // A random non-driving creature of the driver definition drives a newly spawned creature
        // of the driven definition.
        Creature driver1 = GetCreaturesOfDefinition(GetDefinitionByName(driverDefName)).Where((Creature c) => !c.IsDriving).ChooseOne();
        currentDrivers.Add(driver1);
        Creature newDriven = SpawnCreature(GetDefinitionByName(drivenDefName));
        SetRidingAndDriving(driver1, newDriven);
    }

    void TestWagon() {
        // The driver is taken first. Once it sits on the wagon it is riding, so the passenger
        // queries skip it.
        Creature driver1 = GetCreaturesOfDefinition(GetDefinitionByName("Pip")).FirstOrDefault((Creature c) => !c.IsDriving && !c.IsRiding);
        Creature driven1 = GetCreaturesOfDefinition(GetDefinitionByName("Wagon")).FirstOrDefault((Creature c) => !c.IsDriven);
        SetRidingAndDriving(driver1, driven1);
        // Each passenger is seated before the next query runs, so successive picks are different
        // Pips.
        Creature passanger1 = GetCreaturesOfDefinition(GetDefinitionByName("Pip")).FirstOrDefault((Creature c) => !c.IsRiding);
        SetPassanger(passanger1, driven1);
        Creature passanger2 = GetCreaturesOfDefinition(GetDefinitionByName("Pip")).FirstOrDefault((Creature c) => !c.IsRiding);
        SetPassanger(passanger2, driven1);
        // The horse is attached as a walking passenger rather than a sitting one.
        Creature passanger3 = GetCreaturesOfDefinition(GetDefinitionByName("Horse")).FirstOrDefault((Creature c) => !c.IsDriven);
        SetPassanger(passanger3, driven1, -1, Creature.RidingType.Walking);
        driver1.Do_TravelToPoint(Vector3.up * 3, false, 0f, 0f);
    }

    public void SetPassanger(Creature passanger, Creature ride, int specificSlotIndex = -1, Creature.RidingType ridingType = Creature.RidingType.Sitting) {
        Debug.Log("Set passanger " + passanger.name + " on " + ride.name);
        // Idling the passenger first stops its current action before it is attached to the ride.
        passanger.Do_Idle();
        passanger.SetRidingOn(ride, specificSlotIndex, ridingType);
    }

    public void SetRidingAndDriving(Creature driver, Creature ride) {
        Debug.Log("Set driving " + driver.name + " on " + ride.name);
        driver.Do_Idle();
        ride.Do_Idle();
        // The driving link is set before the driver sits on the ride.
        driver.SetDriving(ride);
        driver.SetRidingOn(ride, -1, Creature.RidingType.Sitting);
    }

    public void UnsetDriving(Creature driver, Creature driven) {
        // Both sides are cleared because each creature holds its own driving and riding state.
        driver.ClearDrivingAndRiding();
        driven.ClearDrivingAndRiding();
    }

    /// <summary>
    /// Sums over every registered creature, including dead and off-village ones. A creature whose
    /// gem query throws is logged and adds nothing.
    /// </summary>
    public int GetTotGems(ScaleDefinition scale, bool forLowering, GemSourceType gemSourceType, GameElementDefinition parameterDef = null) {
        var totGems = 0;
        List<Creature> all_creatures = allCreatures;
        for (int i = 0; i < all_creatures.Count; i++) {
            Creature creature = all_creatures[i];
            try {
                totGems += creature.GetTotGemsForScale(scale, forLowering, gemSourceType, parameterDef);
            } catch (Exception e) {
                Debug.LogError("NULL creature for some reason? " + e);
            }
        }

        return totGems;
    }

    public void GenerateGems(ScaleDefinition scale, bool forLowering) {
        // Goes through GetAllCreatures so bad entries are pruned first. Only positive totals spawn
        // gems at the creature, and forLowering picks the gem kind.
        List<Creature> creatures = GetAllCreatures();
        int nCreatures = creatures.Count;
        for (var i = 0; i < nCreatures; i++) {
            Creature creature = creatures[i];
            int totGems = creature.GetTotGemsForScale(scale, forLowering, GemSourceType.ALL);
            if (totGems > 0) {
                ScalesHandler.I.GenerateGems(totGems, scale.GetGemFor(forLowering), creature.transform);
            }
        }
    }

    /// <summary>
    /// DEBUG - random creature is spawned at the building's entrance
    /// </summary>
    public Creature SpawnCheatCreatureAt(Building building, JobDefinition forcedJobDef = null) {
        // With cheatSpawnPipOnly, the pool is narrowed to worker definitions.
        List<CreatureDefinition> all_definitions = GetAllDefinitions();
        if (cheatSpawnPipOnly) {
            all_definitions = all_definitions.LWhere((def) => def.IsWorker());
        }
        CreatureDefinition def = all_definitions.ChooseOne();
        Creature creature = SpawnCreature(def);
        if (creature is Pipo) {
            var pip = (creature as Pipo);
            JobDefinition jobDef = forcedJobDef;
            // Without a forced job, the Pipo gets a random job from all job definitions.
            if (jobDef == null) jobDef = Game.I.pipsHandler.GetAllJobDefinitions().ChooseOne();
            pip.SetJob(jobDef);
        }
        building.SpawnHere(creature);
        if (forcedJobDef != null) {
            // With a forced job, the creature is also added straight to the building's workers as
            // a Use assignment.
            building.DirectAddWorker(new ActionAssignment(WorkAction.Use), creature as Worker);
        }
        creature.PerformFreeCourse();
        return creature;
    }

    public static IEnumerator AnyCreatureIsStillMovingCO(Creature creature) {
        // Wraps the single creature in a list so that one polling loop serves both overloads.
        yield return AnyCreatureIsStillMovingCO(new List<Creature>() { creature });
    }

    public static IEnumerator AnyCreatureIsStillMovingCO(List<Creature> creatures) {

        // Polls once per frame until no creature is moving.
        while (AnyCreatureIsStillMoving(creatures)) {
            waitCounter += Time.deltaTime;
            // Every 30 accumulated seconds, each creature still moving is logged and the counter
            // restarts, so a stuck wait logs again every 30 seconds.
            if (waitCounter > 30.0f) {
                for (int i = 0; i < creatures.Count; i++) {
                    Creature c = creatures[i];
                    if (c.IsOnTheMove())
                        if (c != null) {
                            Debug.LogError("After 30 secs, " + c.name + " is still moving\n" + c.MovementStatus, c.gameObject);
                        } else {
                            Debug.LogError("After 30 secs, NULL CREATURE is still moving");
                        }
                }
                waitCounter = 0;
            }
            yield return null;
        }
        // Reset on exit so the next wait starts its timeout from zero.
        waitCounter = 0;
    }

    static bool AnyCreatureIsStillMoving(List<Creature> creatures) {
        for (int i = 0; i < creatures.Count; i++) {
            // Returns on the first moving creature.
            if (creatures[i].IsOnTheMove()) return true;
        }
        return false;
    }

    public void Pulse<T>(IEnumerable<T> creatures, bool correctOnlyIfFree = false, bool infoToo = false, PulseType pulseType = PulseType.Neutral, bool foodToo = false) where T : Creature {
        // All infos and every registered creature's pulse state are reset first, so only the given
        // creatures stay highlighted.
        Game.I.gameElementsInfosController.ResetShowInfos();
        for (int i = 0; i < allCreatures.Count; i++) {
            Creature c = allCreatures[i];
            if (c != null) {
                c.ClearPulsing();
                c.PulseInfoReset();
            }
        }
        foreach (T c in creatures) {
            // correctOnlyIfFree overrides pulseType: free creatures pulse Correct, and busy ones
            // pulse Error.
            if (correctOnlyIfFree)
                c.Pulse(c.Free ? PulseType.Correct : PulseType.Error);
            else
                c.Pulse(pulseType);
            if (infoToo) c.PulseInfo();
            if (foodToo) c.PulseFoodInfo();
        }
    }

    public void DoTravelTo(List<Creature> creatures, Vector3 targetPos, WaypointSlotPosition waypointSlotPosition = WaypointSlotPosition.Circle, bool ignoreWalkability = false, int overridenSpan = 0, bool ignorePosPicking = false) {
        // One shared set of used grids plus each creature's index and the group size are passed
        // along, so creatures in the group can be given different spots around the point.
        HashSet<int> usedGrids = new HashSet<int>();
        for (var i = 0; i < creatures.Count; i++) {
            creatures[i].Do_TravelAroundPoint(targetPos, i, waypointSlotPosition, creatures.Count, ignoreWalkability, usedGrids, overridenSpan, ignorePosPicking);
        }
    }

    public Creature GetCreatureByUID(int UID) {
        // Goes through GetAllCreatures so bad entries are pruned first, then returns the first UID
        // match or null.
        List<Creature> creatures = GetAllCreatures();
        int nCreatures = creatures.Count;
        for (var i = 0; i < nCreatures; i++) {
            Creature c = creatures[i];
            if (c.UID == UID) return c;
        }
        return null;
    }

    public string GetCreatureStatusString() {
        string toRet = "Creatures:";
        foreach (var creature in Game.I.creaturesHandler.GetAllCreatures()) {
            if (creature == null) {
                toRet += "\n NULL CREATURE";
            } else {
                // Pipo creatures are skipped. Each other creature lists its special state names
                // and whether it is free or busy.
                if (creature is Pipo) continue;

                var n = creature.name;
                if (creature.HasAnySpecialState()) {
                    n += "\n    SS: ";
                    foreach (var item in creature.specialStates) {
                        n += item.cssDef.name + " ";
                    }
                }
                n += " " + (creature.Free ? " free " : " busy ");
                toRet += "\n " + n;
            }
        }
        return toRet;
    }

}
