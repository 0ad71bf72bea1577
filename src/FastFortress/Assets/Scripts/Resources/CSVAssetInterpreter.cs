/*
 * Loads every kind of game definition through DataLoader and indexes each by lowercase name in
 * shared static dictionaries. It also checks definition IDs and turns spreadsheet cell strings
 * into building data. SetupDicts does the loading in one blocking pass. SetupDictsCO is a
 * coroutine that yields after each asynchronous load and whenever the frame budget has elapsed.
 * Both build every dictionary with BuildDict, then split the loaded traits into resource, building
 * and terrain trait dictionaries, and finish with the event dictionary. The parsing helpers below
 * read resource_dict, building_dict, traits_dict and resource_trait_dict, so one of the setup
 * methods must have run before them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cat;
using Newtonsoft.Json.Linq;
using UnityEngine;
using C = System.Collections.IEnumerator;

public partial class CSVAssetInterpreter
{
    /// <summary>
    /// Looks up buildingName by exact name in allBuildings; if it is absent, otherTier is 0 and
    /// neither error can fire. Two tier mismatches are logged: being buildable on that building,
    /// and needing it as a neighbour through a RequiresOne_Terrain_def_ trait, while sitting in a
    /// lower grouped tier. Only the buildable case affects the result. For example, bDef at
    /// group-tier 1 with trait "Buildable_X", where X is at group-tier 2, logs an error and still
    /// returns true.
    /// </summary>
    private static bool CheckBuildableRequirement(List<BuildingDefinition> allBuildings, BuildingDefinition bDef, string buildingName)
    {
        BuildingDefinition otherDef = allBuildings.FirstOrDefault(b => b.name == buildingName);
        int otherTier = otherDef != null ? otherDef.tier.GroupedTier : 0;

        if(bDef.buildableTrait.name == "Buildable_" + buildingName && bDef.tier.GroupedTier < otherTier)
        {
            Cat.Debug.LogError(string.Format("{0}: Buildable on {1}, which is at group-tier {2} while this is at {3}",
                bDef.name, buildingName, otherTier, bDef.tier.GroupedTier));
        }
        if(bDef.traits.Any(x => x.name.Contains("RequiresOne_Terrain_def_" + buildingName.ToLower())) && bDef.tier.GroupedTier < otherTier)
        {
            Cat.Debug.LogError(string.Format("{0}: Neighs {1}, which is at  group-tier {2} while this is at {3}",
                bDef.name, buildingName, otherTier, bDef.tier.GroupedTier));
        }
        return bDef.buildableTrait.name == "Buildable_" + buildingName;
    }
    /// <summary>
    /// Replace strips every occurrence of "trait_", not only a prefix. A key that is empty
    /// afterwards returns null with notFound left false, so callers can tell a blank cell from an
    /// unknown name.
    /// </summary>
    private static ResourceType ExtractResource(string key, out bool notFound)
    {
        notFound = false;

        key = key.Replace("trait_", "");
        if (key.IsNullOrEmpty())
            return null;

        // resource_dict is keyed by lowercase names (see BuildDict), and key is not lowercased
        // here.
        ResourceType resType = resource_dict.SafeGet(key);

        if (resType == null)
            notFound = true;

        // Only a found type is passed through FilterTools; a miss returns null with notFound set.
        if (resType != null)
            resType = FilterTools(resType);
        return resType;
    }

    /// <summary>
    /// A trait-or-class resource expands to every resource carrying that trait or one of its
    /// upgraded traits. Any other resource becomes a one-element list.
    /// </summary>
    private static List<ResourceType> ExtractResources(ResourceType resType)
    {
        if (resType.IsTraitOrClass)
        {
            var trait = resource_trait_dict.SafeGet(resType.name.ToLower());
            return GetAllResourceTypesForTrait(trait as ResourceTagTrait);
        }

        return new List<ResourceType>() { resType };
    }

    /// <summary>
    /// For example, "Trait-Forest" becomes "forest_terraintrait"; the prefix is removed after
    /// lowercasing, so any case of "Trait-" matches.
    /// </summary>
    private static string ToTerrainTrait(string str)
    {
        return str.ToLower().Replace("trait-", "") + "_terraintrait";
    }

    /// <summary>
    /// Null entries are skipped. Each affinity or pavement trait subtracts its balance bonus. The
    /// value is clamped to at least 0 after every trait, or to at least 1 at a trait with a TrisH
    /// or TrisV condition grid. For example, 3 with one affinity trait of bonus 2 gives 1; a second
    /// such trait would give -1, clamped to 0.
    /// </summary>
    private static int AdjustProductionOutputOnTraits(BuildingDefinition def, int prodOut1V)
    {
        foreach (BuildingTrait t in def.traits)
        {
            if (t == null)
                continue;
            if (t is AffinityBuilding_BuildingTrait ||
                t is AffinityTerrain_BuildingTrait ||
                t is ConnectedWithPavement_BuildingTrait)
            {
                prodOut1V -= t.MaxOutputBonusForBalance;
            }
            if (t.conditionGridType == SelectionGridTypeEnum.TrisH || t.conditionGridType == SelectionGridTypeEnum.TrisV)
            {
                prodOut1V = Mathf.Max(1, prodOut1V);
            }
            prodOut1V = Mathf.Max(0, prodOut1V);
        }
        return prodOut1V;
    }

    #region Setup Dicts
    /// <summary>
    /// Each asynchronous loader fills the Pointer's reference, and the dictionary is built only
    /// after the loader's coroutine has been yielded on. Compared with SetupDicts, it does not call
    /// GConfig.Define, and job_dict is built without automatic ID assignment.
    /// </summary>
    public static C SetupDictsCO()
    {
        // Clears the loader's lists first, so definitions from an earlier setup are not mixed in.
        DataLoader.ClearLists();

        #region Resources
        Pointer<List<ResourceType>> ptrResources = new Pointer<List<ResourceType>>();
        yield return DataLoader.LoadAllResourceDefinitionsCO(ptrResources);
        resource_dict = BuildDict(ptrResources.reference, true);
        #endregion
        #region Buildings
        Pointer<List<BuildingDefinition>> ptrBuildings = new Pointer<List<BuildingDefinition>>();
        yield return DataLoader.LoadAllBuildingDefinitionsCO(ptrBuildings);
        building_dict = BuildDict(ptrBuildings.reference);
        #endregion

        #region Terrain
        Pointer<List<TerrainDefinition>> ptrTerrains = new Pointer<List<TerrainDefinition>>();
        yield return DataLoader.LoadAllTerrainDefinitionsCO(ptrTerrains);
        terrain_dict = BuildDict(ptrTerrains.reference, true);
        #endregion

        #region Creatures
        Pointer<List<CreatureDefinition>> ptrCreatures = new Pointer<List<CreatureDefinition>>();
        yield return DataLoader.LoadAllCreatureDefinitionsCO(ptrCreatures);
        creature_dict = BuildDict(ptrCreatures.reference, true);
        #endregion
        #region Jobs
        Pointer<List<JobDefinition>> ptrJobs = new Pointer<List<JobDefinition>>();
        yield return DataLoader.LoadAllJobDefinitionsCO(ptrJobs);
        job_dict = BuildDict(ptrJobs.reference, true);
        #endregion
        #region Classes
        Pointer<List<RaceDefinition>> ptrRaces = new Pointer<List<RaceDefinition>>();
        yield return DataLoader.LoadAllRaceDefinitionsCO(ptrRaces);
        race_dict = BuildDict(ptrRaces.reference, true);

        Pointer<List<ClassDefinition>> ptrClasses = new Pointer<List<ClassDefinition>>();
        yield return DataLoader.LoadAllClassDefinitionsCO(ptrClasses);
        class_dict = BuildDict(ptrClasses.reference, true);
        #endregion
        #region Morphs
        Pointer<List<MorphDefinition>> ptrMorphs = new Pointer<List<MorphDefinition>>();
        yield return DataLoader.LoadAllMorphDefinitionsCO(ptrMorphs);
        morph_dict = BuildDict(ptrMorphs.reference, true, true);
        #endregion

        #region VIP
        Pointer<List<VipDefinition>> ptrVIPs = new Pointer<List<VipDefinition>>();
        yield return DataLoader.LoadAllVIPDefinitionsCO(ptrVIPs);
        vip_dict = BuildDict(ptrVIPs.reference, true, true);
        #endregion

        #region Elders
        Pointer<List<ElderDefinition>> ptrElders = new Pointer<List<ElderDefinition>>();
        yield return DataLoader.LoadAllElderDefinitionsCO(ptrElders);
        elder_dict = BuildDict(ptrElders.reference, true);
        #endregion

        #region Events
        Pointer<List<EventClass>> ptrEClasses = new Pointer<List<EventClass>>();
        yield return DataLoader.LoadAllEventClassesCO(ptrEClasses);
        eclasses_dict = BuildDict(ptrEClasses.reference);
        #endregion

        #region Scales
        Pointer<List<ScaleDefinition>> ptrScales = new Pointer<List<ScaleDefinition>>();
        yield return DataLoader.LoadAllScaleDefinitionsCO(ptrScales);
        scales_dict = BuildDict(ptrScales.reference, true);
        #endregion

        // Out-structures have only a blocking loader, so one extra frame is yielded afterwards if
        // the frame budget has been used.
        outstructs_dict = BuildDict(DataLoader.LoadAllOutStructuresDefinitions());
        if (Game.I.mapController.CheckFrameElapsed())
            yield return null;
        #region Special States
        Pointer<List<BuildingSpecialStateDefinition>> ptrBSS = new Pointer<List<BuildingSpecialStateDefinition>>();
        yield return DataLoader.LoadAllBuildingSpecialStateDefinitionsCO(ptrBSS);
        building_ss_dict = BuildDict(ptrBSS.reference, true);

        Pointer<List<CreatureSpecialStateDefinition>> ptrCSS = new Pointer<List<CreatureSpecialStateDefinition>>();
        yield return DataLoader.LoadAllCreatureSpecialStateDefinitionsCO(ptrCSS);
        creature_ss_dict = BuildDict(ptrCSS.reference, true);
        #endregion

        Pointer<List<TraitDefinition>> allTraitsPtr = new Pointer<List<TraitDefinition>>();
        yield return DataLoader.LoadAllTraitsCO(allTraitsPtr);
        // The trait list is kept for the split into per-kind trait dictionaries near the end.
        List<TraitDefinition> allTraits = allTraitsPtr.reference;
        if (Game.I.mapController.CheckFrameElapsed())
            yield return null;
        traits_dict = BuildDict(allTraits, true, true);

        if (Game.I.mapController.CheckFrameElapsed())
            yield return null;

        Pointer<List<LabelDefinition>> ptrLabels = new Pointer<List<LabelDefinition>>();
        yield return DataLoader.LoadAllLabelDefinitionsCO(ptrLabels);
        labels_dict = BuildDict(ptrLabels.reference);

        gods_dict = BuildDict(DataLoader.LoadAllGodDefinitions());
        if (Game.I.mapController.CheckFrameElapsed())
            yield return null;

        rules_dict = BuildDict(DataLoader.LoadAllRulesDefinitions());
        if (Game.I.mapController.CheckFrameElapsed())
            yield return null;

        Pointer<List<MechanicDefinition>> mechanic_ref = new Pointer<List<MechanicDefinition>>();
        yield return DataLoader.LoadAllMechanicsDefinitionsCO(mechanic_ref);
        mechanic_dict = BuildDict(mechanic_ref.reference);

        // Fresh dictionaries replace any earlier ones. Dictionary.Add throws if two traits share a
        // lowercase name.
        resource_trait_dict = new Dictionary<string, ResourceTrait>();
        building_trait_dict = new Dictionary<string, BuildingTrait>();
        terrain_trait_dict = new Dictionary<string, TerrainTrait>();

        foreach (TraitDefinition t in allTraits)
        {
            // The type checks run in this order, so each trait goes into at most one dictionary;
            // traits of none of these kinds stay only in traits_dict.
            if (t is ResourceTrait)
                resource_trait_dict.Add(t.name.ToLower(), t as ResourceTrait);
            else if (t is BuildingTrait)
                building_trait_dict.Add(t.name.ToLower(), t as BuildingTrait);
            else if (t is TerrainTrait)
                terrain_trait_dict.Add(t.name.ToLower(), t as TerrainTrait);
        }
        if (Game.I.mapController.CheckFrameElapsed())
            yield return null;

        // The event dictionary is filled last.
        SetupEventDict();
    }

    /// <summary>
    /// Runs without yielding and defines GConfig before anything is loaded.
    /// </summary>
    public static void SetupDicts()
    {
        GConfig.Define();
        DataLoader.ClearLists();

        #region All Definitions
        #region Resources
        resource_dict = BuildDict(DataLoader.LoadAllResourceDefinitions(), true);
        #endregion
        #region Buildings
        building_dict = BuildDict(DataLoader.LoadAllBuildingDefinitions());
        #endregion
        #region Terrain
        terrain_dict = BuildDict(DataLoader.LoadAllTerrainDefinitions(), true);
        #endregion
        #region Creatures
        creature_dict = BuildDict(DataLoader.LoadAllCreatureDefinitions(), true);
        #endregion
        #region Jobs
        // Unlike the coroutine path, zero job IDs can be given suggested values here.
        job_dict = BuildDict(DataLoader.LoadAllJobDefinitions(),true, true);
        #endregion
        #region Classes
        race_dict = BuildDict(DataLoader.LoadAllRaceDefinitions(), true);
        class_dict = BuildDict(DataLoader.LoadAllClassDefinitions(), true);
        #endregion
        #region Morphs
        morph_dict = BuildDict(DataLoader.LoadAllMorphDefinitions(), true, true);
        #endregion
        #region Vips
        vip_dict = BuildDict(DataLoader.LoadAllVIPDefinitions(), true, true);
        #endregion
        #region Elders
        elder_dict = BuildDict(DataLoader.LoadAllElderDefinitions(), true);
        #endregion
        #region Events
        eclasses_dict = BuildDict(DataLoader.LoadAllEventClasses());
        #endregion
        #region Scales
        scales_dict = BuildDict(DataLoader.LoadAllScaleDefinitions(), true);
        #endregion
        outstructs_dict = BuildDict(DataLoader.LoadAllOutStructuresDefinitions());
        #region Special States
        building_ss_dict = BuildDict(DataLoader.LoadAllBuildingSpecialStateDefinitions(), true);
        creature_ss_dict = BuildDict(DataLoader.LoadAllCreatureSpecialStateDefinitions(), true);
        #endregion
        List<TraitDefinition> allTraits = DataLoader.LoadAllTraits();
        traits_dict = BuildDict(allTraits, true, true);
        labels_dict = BuildDict(DataLoader.LoadAllLabelDefinitions());
        gods_dict = BuildDict(DataLoader.LoadAllGodDefinitions());
        rules_dict = BuildDict(DataLoader.LoadAllRulesDefinitions());
        mechanic_dict = BuildDict(DataLoader.LoadAllMechanicsDefinitions());

        #endregion
        resource_trait_dict = new Dictionary<string, ResourceTrait>();
        building_trait_dict = new Dictionary<string, BuildingTrait>();
        terrain_trait_dict = new Dictionary<string, TerrainTrait>();

        foreach (TraitDefinition t in allTraits)
        {
            if (t is ResourceTrait)
                resource_trait_dict.Add(t.name.ToLower(), t as ResourceTrait);
            else if (t is BuildingTrait)
                building_trait_dict.Add(t.name.ToLower(), t as BuildingTrait);
            else if (t is TerrainTrait)
                terrain_trait_dict.Add(t.name.ToLower(), t as TerrainTrait);
        }

        SetupEventDict();
    }
    /// <summary>
    /// Reuses and clears an existing dictionary. Keys are names as written, not lowercased, and
    /// there are no ID checks. Fixed events are added second, so one sharing a name with a regular
    /// event replaces it.
    /// </summary>
    static void SetupEventDict()
    {
        if (event_dict == null)
            event_dict = new Dictionary<string, EventDefinition>();
        else
            event_dict.Clear();

        foreach (EventDefinition d in DataLoader.LoadAllEventDefinitions())
        {
            event_dict[d.name] = d;
        }
        foreach (EventDefinition fd in DataLoader.LoadAllFixedEventDefinitions())
        {
            event_dict[fd.name] = fd;
        }
    }
    #endregion

    #region Building
    /// <summary>
    /// Costs of zero or less add nothing. From tier index 4 up, the cost is scaled by multiplier
    /// and by expBase raised to 1 plus the tiers above 4. For example, cost 10, multiplier 1,
    /// expBase 1.5 and tierIndex 5 give floor(10 * 1.5^2) = 22. Below tier 4, only the multiplier
    /// applies, as in 3 * 1.5 = 4.5, which floors to 4.
    /// </summary>
    static void AddBuildingCost(BuildingDefinition def, int cost, string resTypeName, float expBase = 1f, float multiplier = 1f)
    { 
        if (cost <= 0)
            return;

        float expo = expBase;
        if (def.tierIndex >= 4)
        {
            int tierExp = def.tierIndex - 4;
            cost = Mathf.FloorToInt(cost * multiplier * Mathf.Pow(expo,1*(1+tierExp)));
        }
        else
        {
            float mca = cost;
            // A cost of exactly 2 keeps its value and skips the multiplier.
            if (mca == 2)
                mca = 2f;
            else
            {
                mca *= multiplier;
            }
            
            cost = Mathf.FloorToInt(mca);
        }
        // resTypeName is looked up as given, so it needs to match the lowercase resource keys.
        def.buildCost.Add(new Resource(resource_dict.SafeGet(resTypeName), cost));
    }
    #endregion


    #region GENERIC HELPERS
    /// <summary>
    /// Walks the values in dictionary order and raises a zero or already-seen ID until it is free
    /// among the IDs seen so far. A later definition may then collide with it and be raised in
    /// turn. For example, IDs 5, 5, 6 become 5, 6, 7.
    /// </summary>
    private static void FixUIDs<T>(Dictionary<string, T> dict) where T: GameElementDefinition
    {
        HashSet<int> seenIds = new HashSet<int>();
        foreach (T def in dict.Values)
        {
            if(def.ID == 0 || seenIds.Contains(def.ID))
            {
                do
                {
                    def.ID += 1;
                } while (seenIds.Contains(def.ID));
            }
            seenIds.Add(def.ID);
        }
    }
    /// <summary>
    /// Later entries with the same lowercase name replace earlier ones in the result. Every ID is
    /// recorded, but a repeat is reported only for game definitions whose expansion is not NONE,
    /// and only those are queued for suggestions. The first ID 0 is recorded silently, so only
    /// later zero IDs reach the NO ID message. Event classes are reported the same way but never
    /// queued.
    /// </summary>
    private static Dictionary<string, T> BuildDict<T>(List<T> list, bool suggestIDs = false, bool autoSetIDsIfZero = false) where T : UnityEngine.Object
    {
        HashSet<int> ids = new HashSet<int>();
        Dictionary<string, T> new_dict = new Dictionary<string, T>();
        string mlog = string.Empty;

        List<T> notSetIds = new List<T>();
        foreach (T t in list)
        {
            #region Checking IDs uniqueness
            GameElementDefinition geDef = t as GameElementDefinition;
            if (geDef != null)
            {
                if (ids.Contains(geDef.ID))
                {
                    if (geDef.expansion != GameExpansion.NONE)
                    {
                        if (string.IsNullOrEmpty(mlog))
                            mlog = $"Loading issues with {geDef.DefType}";
                        if (geDef.ID == 0)
                            mlog += "\nNO ID for " + geDef.name;
                        else
                        {
                            mlog += "\nDuplicated ID for " + geDef.name;
                            // Lists the other definitions with this ID that match the active
                            // expansions, for the log message.
                            IEnumerable<T> sameIdOthers = list.Where(x => ((x as GameElementDefinition).ID == geDef.ID &&
                                x != geDef && (x as GameElementDefinition).MatchesExpansions));
                            string foundInWhichOthers = sameIdOthers.ToJoinedString();
                            mlog += " found in: " + foundInWhichOthers;
                        }
                        notSetIds.Add(t);
                    }
                }
                ids.Add(geDef.ID);
            }
            else
            {
                EventClass eclass = t as EventClass;
                if (eclass != null)
                {
                    if (ids.Contains(eclass.ID))
                    {
                        if (string.IsNullOrEmpty(mlog))
                            mlog = "Loading issues with EventClass";
                        if (eclass.ID == 0)
                            mlog += "\nNO ID for " + eclass.name;
                        else
                        {
                            mlog += "\nDuplicated ID for " + eclass.name;
                            IEnumerable<T> sameIdOthers = list.Where(x => ((x as EventClass).ID == eclass.ID &&
                                x != eclass));
                            string foundInWhichOthers = sameIdOthers.ToJoinedString();
                            mlog += " found in: " + foundInWhichOthers;
                        }

                    }
                    ids.Add(eclass.ID);
                }
            }
            #endregion

            new_dict[t.name.ToLower()] = t;
        }

        // Each queued definition is offered the first ID at or above its own that no loaded or
        // earlier-suggested definition uses. For example, with IDs {0, 1, 2} taken, a repeated 1
        // is offered 3. The suggestion is reserved so the next queued item gets a different one.
        if (suggestIDs)
        {
            foreach (T n in notSetIds)
            {
                GameElementDefinition goDef = n as GameElementDefinition;
                if (goDef != null)
                {
                    int sugg = goDef.ID;
                    while (ids.Contains(sugg)) sugg++;
                    UnityEngine.Debug.LogWarning("Suggesting ID " + sugg.ToString() + " for " + goDef.name);
                    ids.Add(sugg);
                    // Only a zero ID is overwritten, and the definition is passed to SetDirty;
                    // repeated non-zero IDs only get a warning.
                    if (autoSetIDsIfZero && goDef.ID == 0)
                    {
                        goDef.ID = sugg;
                        SetDirty(goDef);
                    }
                }
            }
        }

        // All issues for this list are reported together in one error.
        if (!(mlog.IsNullOrEmpty()))
            UnityEngine.Debug.LogError(mlog);

        return new_dict;
    }
    #endregion

    /// <summary>
    /// Matches exact, case-sensitive cell text; any other value, including null, falls back to
    /// Inside.
    /// </summary>
    static BuildingDefinition.WorkPositioning ParseWorkPositioning(string value)
    {
        BuildingDefinition.WorkPositioning pos = BuildingDefinition.WorkPositioning.Inside;
        switch(value)
        {
            case "WorkInside":
                pos = BuildingDefinition.WorkPositioning.Inside;
                break;
            case "Terrain":
                pos = BuildingDefinition.WorkPositioning.AtTerrain;
                break;
            case "InOut":
                pos = BuildingDefinition.WorkPositioning.InOutFlow;
                break;
            case "Herd":
                pos = BuildingDefinition.WorkPositioning.Herding;
                break;
            case "Hunting":
                pos = BuildingDefinition.WorkPositioning.Hunting;
                break;
        }
        return pos;
    }
    /// <summary>
    /// Uses the shared static relatedTraits list, which is cleared on every call. The break adds
    /// each resource once even when it carries several related traits. Result order follows
    /// resource_dict.
    /// </summary>
    static List<ResourceType> GetAllResourceTypesForTrait(ResourceTrait trait)
    {
        List<ResourceType> foundResources = new List<ResourceType>();
        relatedTraits.Clear();
        relatedTraits.Add(trait);
        relatedTraits.AddRange(trait.UpgradedTraits);

        foreach (ResourceType rDef in resource_dict.Values)
        {
            foreach (ResourceTrait rt in relatedTraits)
            {
                if (rDef.HasTrait(rt))
                {
                    foundResources.Add(rDef);
                    break;
                }
            }
        }

        return foundResources;
    }
    static void CheckTrait(string[,] csvGrid, int i, int csv_index, BuildingDefinition def)
    {
        string trait_name = csvGrid[i, csv_index];
        string trait_nums1 = csvGrid[i, csv_index + 1];
        string trait_nums2 = csvGrid[i, csv_index + 2];
        string trait_nums3 = csvGrid[i, csv_index + 3];
        string trait_nums4 = csvGrid[i, csv_index + 4];

        if (trait_name == "TODO")
            return;
        if (string.IsNullOrEmpty(trait_name))
            return;
        if (trait_name.StartsWith("-"))
            return;
        TraitDefinition def_t = RegenerateTrait(new string[] { trait_name, trait_nums1, trait_nums2, trait_nums3, trait_nums4 });

        // A cure trait is dropped when its cured special state does not match the active
        // expansions.
        if(def_t is CuresCreatures_BuildingTrait)
        {
            CuresCreatures_BuildingTrait trCurC = def_t as CuresCreatures_BuildingTrait;
            if (!trCurC.specificCuredCSS.MatchesExpansions)
                return;
        }
        // The as cast gives null for a trait that is not a building trait, and that null is still
        // added; AdjustProductionOutputOnTraits skips null entries.
        def.traits.Add(def_t as BuildingTrait);
    }
    /// <summary>
    /// The cell is lowercased to match traits_dict keys. An unknown name logs both errors, because
    /// null is not a BuildingTrait; a non-building trait logs one error and is not added.
    /// </summary>
    static void CheckTagTrait(string[,] csvGrid, int i, int csv_index, BuildingDefinition def)
    {
        string trait_name = csvGrid[i, csv_index];
        trait_name = trait_name.ToLower();
        if (string.IsNullOrEmpty(trait_name))
            return;
        if (trait_name.StartsWith("-"))
            return;

        TraitDefinition t = traits_dict.SafeGet(trait_name);
        if (t == null)
            UnityEngine.Debug.LogError($"Could not find trait named {trait_name}");
        if (!(t is BuildingTrait))
            UnityEngine.Debug.LogError($"Not a BuildingTrait: {trait_name}");
        else
            def.traits.Add((BuildingTrait)t);
    }

    /// <summary>
    /// Replaces any earlier list with one switch for each non-empty cell, so there are at most two.
    /// </summary>
    static void HandlePrerequisiteSwitches(BuildingDefinition def, string p1, string p2)
    {
        def.prerequisiteSwitches = new List<BuildingDefinitionSwitch>();

        AddPrerequisite(def,p1);
        AddPrerequisite(def,p2);
    }
    /// <summary>
    /// An empty string adds nothing. A "tag_" prefix, in any case, makes a tag switch with an empty
    /// definitions array; for example, "Tag_Farm" gives tag "farm". Any other text becomes a
    /// one-slot array looked up in building_dict.
    /// </summary>
    private static void AddPrerequisite(BuildingDefinition def, string p)
    {
        if (p == "")
            return;

        BuildingDefinitionSwitch pds = new BuildingDefinitionSwitch();
        // The switch joins the list before it is filled.
        def.prerequisiteSwitches.Add(pds);

        List<string> prereqDefNames = new List<string>();

        string pp = p.ToLower();
        if (pp.Length >= 4 && pp.Substring(0, 4).CompareTo("tag_") == 0)
        {
            pds.BuildingTag = pp.Substring(4, pp.Length - 4);
        }
        else
        {
            prereqDefNames.Add(p);
        }

        pds.definitions = new BuildingDefinition[prereqDefNames.Count];
        for (int it = 0; it < prereqDefNames.Count; it++)
        {
            string prereq1 = prereqDefNames[it].ToLower();

            // An unknown building only logs a warning, and its slot in definitions stays null.
            if (!building_dict.ContainsKey(prereq1))
            {
                Cat.Debug.LogWarning($"Could not find building_def prerequisite for {prereq1}");
                continue;
            }
            pds.definitions[it] = building_dict[prereq1];
        }
    }
    /// <summary>
    /// Heat and cold swap by sign: positive heat or negative cold give "heat_bad_gem", and the
    /// reverse gives "cold_good_gem". Heat or cold with value 0 falls through unchanged. The six
    /// listed scales gain "_good_gem" when positive and "_bad_gem" otherwise, including 0, so
    /// "Faith" with -1 gives "faith_bad_gem". Any other name is returned lowercased.
    /// </summary>
    private static string FilterScales(string inStr, int inValue)
    {
        inStr = inStr.ToLower();
        if (inStr == "heat" && inValue > 0 || inStr == "cold" && inValue < 0)
        {
            return "heat_bad_gem";
        }
        else if (inStr == "cold" && inValue > 0 || inStr == "heat" && inValue < 0)
        {
            return "cold_good_gem";
        }
        if (inStr == "health" || inStr == "serenity" || inStr == "warfare" ||
             inStr == "faith" || inStr == "nature" || inStr == "corruption")
        {
            if (inValue > 0)
            {
                inStr += "_good_gem";
            }
            else
            {
                inStr += "_bad_gem";
            }
        }
        return inStr;
    }
    private static GameExpansion StringToGameExpansion(string s)
    {
        GameExpansion gexp = GameExpansion.NONE;
        // An enum member name, or a number that Enum.TryParse accepts, is used directly. Otherwise
        // the spreadsheet labels below are mapped, and unknown text gives NONE.
        if (Enum.TryParse(s, out gexp))
            return gexp;

        switch (s)
        {
            case "Base":
                gexp = GameExpansion.BASE;
                break;
            case "Nobles":
                gexp = GameExpansion.NOBLES;
                break;
            case "Expansion 1":
                gexp = GameExpansion.WARFARE;
                break;
            case "Expansion 2":
                gexp = GameExpansion.FAITH;
                break;
            case "Experimental":
                gexp = GameExpansion.Experimental;
                break;
            case "Secret":
                gexp = GameExpansion.SECRET;
                break;
            default:
                gexp = GameExpansion.NONE;
                break;
        }
        return gexp;
    }
    /// <summary>
    /// Parsing ignores case. A failure logs the text and returns UNDEFINED instead of throwing.
    /// </summary>
    static BuildingType StringToBuildingType(string s)
    {
        BuildingType tp = BuildingType.UNDEFINED;

        string str = s;
        try
        {
            tp = (BuildingType) Enum.Parse(typeof(BuildingType), str, true);
        }
        catch
        {
            Cat.Debug.LogError("Cannot find BuildingType " + str);
        }
        return tp;
    }
    /// <summary>
    /// The member name is the first type followed by an underscore and the lowercased cell, parsed
    /// ignoring case; for example, type X with "Mill" tries "X_mill". A failure logs and returns
    /// UNDEFINED.
    /// </summary>
    static BuildingType2 StringToBuildingType2(BuildingType btype1, string s)
    {
        s = s.ToLower();
        string str = string.Format("{0}_{1}", btype1, s);
        BuildingType2 tp = BuildingType2.UNDEFINED;
        try
        {
            tp = (BuildingType2) Enum.Parse(typeof(BuildingType2), str, true);
        }
        catch
        {
            Cat.Debug.LogError("Cannot find BuildingType2 " + str);
        }
        return tp;
    }
    /// <summary>
    /// Splits on '-' and lowercases each part, so "Wood-Stone" gives ["wood", "stone"]. Empty
    /// parts, as from "a--b", are kept.
    /// </summary>
    static List<string> StringToBuildingTags(string s)
    {
        List<string> list = new List<string>(s.Split('-')).ConvertAll(x => x.ToLower());
        return list;
    }
    /// <summary>
    /// Each of these getters returns a fixed value, false or null.
    /// </summary>
    static bool TEST_SINGLE => false;
    static EventDefinition TEST_SINGLE_EVENT => null;
    static bool EVENTS_PARSE_LOGICS => false;
    static bool EVENTS_UPDATE_LOGICS => false;
    static bool EVENTS_CHECK_EXISTING_DEFS => false;
}
