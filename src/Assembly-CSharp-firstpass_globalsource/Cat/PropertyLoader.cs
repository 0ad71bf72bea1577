/*
 * Loads every kind of game element definition, plus event classes and hint messages, and keeps
 * them in static per-type caches so later requests reuse the same lists. Each definition type
 * follows one path: a coroutine (the CO method) hands a bundle name and its two cache pointers to
 * the generic LoadAllGameDefinitionsFromBundle, which fills the matching cache when needed and
 * then points the caller's Pointer at it. A synchronous twin wraps that coroutine in
 * CoroutineUtils.Exec and returns the pointer's list. Data comes from an AssetBundle under
 * StreamingAssets when USE_ASSET_BUNDLES is set, otherwise from a holder asset in Resources, and
 * each loaded definition list then runs through CheckPostDataDefsLoad for InitTraits and event
 * logic prefabs. Gods, rules, metas, out-structures, expansions, plain traits and achievements
 * skip the caches and call Resources.LoadAll directly, and event definitions read while playing
 * come from the running event controller.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cat;
using Cat.Localization;
using Newtonsoft.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = System.Random;

/// <summary>
/// Static holder: every cache and flag below is shared process-wide, so a list loaded once is
/// handed to every later caller until its pointer is unset or the list is regenerated.
/// </summary>
public static class DataLoader
{
    #region GameElementDefinitions

    public static bool VERBOSE = false;

    // path to all new assetBundles. Not used on editor
    public static bool USE_ASSET_BUNDLES = false;

    /// <summary>
    /// Static fields initialize in declaration order, so this root must stay above the paths built
    /// from it; the derived strings are concatenated once at type initialization, so reassigning
    /// this field later does not change them.
    /// </summary>
    public static string path_GameElementDefinitions = "GameElementDefinitions";
    public static string path_ResourceDefinitions = path_GameElementDefinitions + "/ResourceDefinitions";
    public static string path_BuildingDefinitions = path_GameElementDefinitions + "/BuildingDefinitions";
    public static string path_JobDefinitions = path_GameElementDefinitions + "/JobDefinitions";
    public static string path_VipDefinitions = path_GameElementDefinitions + "/VipDefinitions";
    public static string path_MorphDefinitions = path_GameElementDefinitions + "/MorphDefinitions";
    public static string path_ClassDefinitions = path_GameElementDefinitions + "/ClassDefinitions";
    public static string path_ActionDefinitions = path_GameElementDefinitions + "/ActionDefinitions";
    public static string path_RaceDefinitions = path_GameElementDefinitions + "/RaceDefinitions";
    public static string path_GodDefinitions = path_GameElementDefinitions + "/GodDefinitions";
    public static string path_LabelDefinitions = path_GameElementDefinitions + "/LabelDefinitions";
    public static string path_RuleDefinitions = path_GameElementDefinitions + "/RuleDefinitions";
    public static string path_MechanicDefinitions = path_GameElementDefinitions + "/MechanicDefinitions";
    public static string path_MetaDefinitions = path_GameElementDefinitions + "/MetaDefinitions";
    public static string path_OutStructureDefinitions = path_GameElementDefinitions + "/OutStructureDefinitions";
    public static string path_ExpansionDefinitions = path_GameElementDefinitions + "/ExpansionDefinitions";
    public static string path_TerrainDefinitions = path_GameElementDefinitions + "/TerrainDefinitions";
    public static string path_CreatureDefinitions = path_GameElementDefinitions + "/CreatureDefinitions";
    public static string path_EventDefinitions = path_GameElementDefinitions + "/EventDefinitions";
    public static string path_ScaleDefinitions = path_GameElementDefinitions + "/ScaleDefinitions";
    public static string path_ElderDefinitions = path_GameElementDefinitions + "/ElderDefinitions";
    /// <summary>
    /// Resolves to GameElementDefinitions/TraitDefinition, which is also the holder folder the
    /// Resources branch uses for TraitDefinition itself; trait subtypes get a subfolder named after
    /// the type, e.g. GameElementDefinitions/TraitDefinition/EventTrait.
    /// </summary>
    public static string path_TraitDefinitions = path_GameElementDefinitions + "/TraitDefinition";
    public static string path_CreatureTraitDefinitions = path_TraitDefinitions + "/CreatureTraits";
    public static string path_BuildingTraitDefinitions = path_TraitDefinitions + "/BuildingTraits";
    public static string path_ResourceTraitDefinitions = path_TraitDefinitions + "/ResourceTraits";
    public static string path_EventTraitDefinitions = path_TraitDefinitions + "/EventTraits";
    public static string path_TerrainTraitDefinitions = path_TraitDefinitions + "/TerrainTraits";
    /// <summary>
    /// Unlike the paths above, this one and the next two are top-level Resources folders, not under
    /// path_GameElementDefinitions.
    /// </summary>
    public static string path_EventClasses = "EventClasses"; //Extra values for events
    public static string path_Achievements = "Achievements";
    public static string path_ResearchTiers = "ResearchTiers";
    public static string path_CreatureSpecialStates = path_GameElementDefinitions + "/CreatureSpecialStateDefinitions";
    public static string path_BuildingSpecialStates = path_GameElementDefinitions + "/BuildingSpecialStateDefinitions";



    // These are just lists. 
    static Pointer<List<ResourceType>> loadedResources = new Pointer<List<ResourceType>>();
    /// <summary>
    /// Caches come in pairs per type. Each CO method passes the plain field (loadedResources) as
    /// listWithExp and the _ignoreExpansions field as listWithoutExp, so the plain field holds the
    /// list loaded with ignoreExpansions true and the _ignoreExpansions field holds the
    /// expansion-filtered list. An unset Pointer means that variant has not been loaded yet.
    /// </summary>
    static Pointer<List<ResourceType>> loadedResources_ignoreExpansions = new Pointer<List<ResourceType>>();
    static Pointer<List<BuildingDefinition>> loadedBuildings = new Pointer<List<BuildingDefinition>>();
    static Pointer<List<BuildingDefinition>> loadedBuildings_ignoreExpansions =
        new Pointer<List<BuildingDefinition>>();
    static Pointer<List<JobDefinition>> loadedJobs = new Pointer<List<JobDefinition>>();
    static Pointer<List<JobDefinition>> loadedJobs_ignoreExpansions = new Pointer<List<JobDefinition>>();
    static Pointer<List<VipDefinition>> loadedVIPs = new Pointer<List<VipDefinition>>();
    static Pointer<List<VipDefinition>> loadedVIPs_ignoreExpansions = new Pointer<List<VipDefinition>>();
    static Pointer<List<MorphDefinition>> loadedMorphs = new Pointer<List<MorphDefinition>>();
    static Pointer<List<MorphDefinition>> loadedMorphs_ignoreExpansions = new Pointer<List<MorphDefinition>>();
    static Pointer<List<ClassDefinition>> loadedClasses = new Pointer<List<ClassDefinition>>();
    static Pointer<List<ClassDefinition>> loadedClasses_ignoreExpansions = new Pointer<List<ClassDefinition>>();
    static Pointer<List<ActionDefinition>> loadedActions = new Pointer<List<ActionDefinition>>();
    static Pointer<List<ActionDefinition>> loadedActions_ignoreExpansions = new Pointer<List<ActionDefinition>>();
    static Pointer<List<RaceDefinition>> loadedRaces = new Pointer<List<RaceDefinition>>();
    static Pointer<List<RaceDefinition>> loadedRaces_ignoreExpansions = new Pointer<List<RaceDefinition>>();
    static Pointer<List<LabelDefinition>> loadedLabels = new Pointer<List<LabelDefinition>>();
    static Pointer<List<LabelDefinition>> loadedLabels_ignoreExpansions = new Pointer<List<LabelDefinition>>();
    static Pointer<List<MechanicDefinition>> loadedMechanics = new Pointer<List<MechanicDefinition>>();
    static Pointer<List<MechanicDefinition>> loadedMechanics_ignoreExpansions = new Pointer<List<MechanicDefinition>>();
    static Pointer<List<TerrainDefinition>> loadedTerrains = new Pointer<List<TerrainDefinition>>();
    static Pointer<List<TerrainDefinition>> loadedTerrains_ignoreExpansions =
        new Pointer<List<TerrainDefinition>>();
    static Pointer<List<CreatureDefinition>> loadedCreatures = new Pointer<List<CreatureDefinition>>();
    static Pointer<List<CreatureDefinition>> loadedCreatures_ignoreExpansions =
        new Pointer<List<CreatureDefinition>>();
    static Pointer<List<EventDefinition>> loadedEvents = new Pointer<List<EventDefinition>>();
    static Pointer<List<EventDefinition>> loadedEvents_ignoreExpansions = new Pointer<List<EventDefinition>>();
    /// <summary>
    /// Fixed events have their own pair of caches, filled from the events_fixed bundle or the
    /// EventDefinition_Fixed holder, separate from the regular event caches.
    /// </summary>
    static Pointer<List<EventDefinition>> loadedEventsFixed = new Pointer<List<EventDefinition>>();
    static Pointer<List<EventDefinition>> loadedEventsFixed_ignoreExpansions =
        new Pointer<List<EventDefinition>>();
    static Pointer<List<ScaleDefinition>> loadedScales = new Pointer<List<ScaleDefinition>>();
    static Pointer<List<ScaleDefinition>> loadedScales_ignoreExpansions = new Pointer<List<ScaleDefinition>>();
    static Pointer<List<CreatureSpecialStateDefinition>> loadedCSS =
        new Pointer<List<CreatureSpecialStateDefinition>>();
    static Pointer<List<CreatureSpecialStateDefinition>> loadedCSS_ignoreExpansions =
        new Pointer<List<CreatureSpecialStateDefinition>>();
    static Pointer<List<BuildingSpecialStateDefinition>> loadedBSS =
        new Pointer<List<BuildingSpecialStateDefinition>>();
    static Pointer<List<BuildingSpecialStateDefinition>> loadedBSS_ignoreExpansions =
        new Pointer<List<BuildingSpecialStateDefinition>>();
    static Pointer<List<ElderDefinition>> loadedElders = new Pointer<List<ElderDefinition>>();
    static Pointer<List<ElderDefinition>> loadedElders_ignoreExpansions = new Pointer<List<ElderDefinition>>();
    static Pointer<List<ResourceTrait>> loadedResourceTraits = new Pointer<List<ResourceTrait>>();
    static Pointer<List<ResourceTrait>> loadedResourceTraits_ignoreExpansions =
        new Pointer<List<ResourceTrait>>();
    static Pointer<List<EventTrait>> loadedEventTraits = new Pointer<List<EventTrait>>();
    static Pointer<List<EventTrait>> loadedEventTraits_ignoreExpansions = new Pointer<List<EventTrait>>();
    static Pointer<List<TraitDefinition>> loadedTraits = new Pointer<List<TraitDefinition>>();
    static Pointer<List<TraitDefinition>> loadedTraits_ignoreExpansions =
        new Pointer<List<TraitDefinition>>();

    #endregion

    #region EventClass

    /// <summary>
    /// When true, event logic prefabs come through one LoadableGameObjectHolder loaded in
    /// CheckPostDataDefsLoad; when false, each EventDefinition's EventLogicPrefab property is read
    /// one by one after loading.
    /// </summary>
    public static bool USE_NEW_ASYNC_LOADING = true;

    /// <summary>
    /// Set by CheckPostDataDefsLoad from the GoHolder_EventLogics resource; while it is non-null,
    /// later event loads skip that request.
    /// </summary>
    public static LoadableGameObjectHolder eventLogicLoadableHolder = null;


    /// <summary>
    /// Filled by LoadFromAssetBundles with the same pairing as the definition caches; the
    /// _ignoreExpansions member is the list LoadAllEventClassesCO later trims by scale.
    /// </summary>
    static Pointer<List<EventClass>> loadedEventClasses = new Pointer<List<EventClass>>();
    static Pointer<List<EventClass>> loadedEventClasses_ignoreExpansions = new Pointer<List<EventClass>>();

    #endregion

    #region Hints & Assistant

    /// <summary>
    /// Hint messages are cached the same way, and neither list of the pair is filtered by
    /// expansion.
    /// </summary>
    static Pointer<List<InstructionMessage>> loadedInstructions = new Pointer<List<InstructionMessage>>();

    static Pointer<List<InstructionMessage>> loadedInstructions_ignoreExpansions =
        new Pointer<List<InstructionMessage>>();
    #endregion


    [System.Serializable]
    public class ResourcesList
    {
        public string[] List;
    }

    #region Creature Definitions
    /// <summary>
    /// Reads no asset itself: returns whatever the running game's creature handler has registered
    /// under the name Pip, so Game.I must already be set up.
    /// </summary>
    public static CreatureDefinition LoadPipDefinition()
    {
        return LoadCreatureDefinition("Pip");
    }
    public static CreatureDefinition LoadCreatureDefinition(string key)
    {
        // A lookup by name in the live creature handler, not a load; what comes back for an
        // unknown key depends on that handler.
        return Game.I.creaturesHandler.GetDefinitionByName(key);
    }
    /// <summary>
    /// Unsets only the resource, building and event caches that hold the lists loaded with
    /// ignoreExpansions true; the next request for those reloads them, while every other cache,
    /// including the filtered resource, building and event lists, keeps its contents.
    /// </summary>
    public static void ClearLists()
    {
        loadedResources.Unset();
        loadedBuildings.Unset();
        loadedEvents.Unset();
    }

    /// <summary>
    /// After this finishes, list points at the shared cached list for resourcetypes, not a copy, so
    /// adding to or removing from it changes what every later caller receives. The other CO
    /// wrappers below differ only in bundle name and cache pair.
    /// </summary>
    public static IEnumerator LoadAllResourceDefinitionsCO(Pointer<List<ResourceType>> list,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        yield return LoadAllGameDefinitionsFromBundle("resourcetypes", list,
            loadedResources, loadedResources_ignoreExpansions, ignoreExpansions, forceRegeneration);
    }

    /// <summary>
    /// Creates an empty Pointer, runs the coroutine through CoroutineUtils.Exec and returns
    /// whatever list the pointer holds once Exec returns. Every other synchronous loader below
    /// follows this same pattern.
    /// </summary>
    public static List<ResourceType> LoadAllResourceDefinitions(bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        Pointer<List<ResourceType>> list = new Pointer<List<ResourceType>>();
        CoroutineUtils.Exec(LoadAllResourceDefinitionsCO(list, ignoreExpansions, forceRegeneration));
        return list.reference;
    }

    public static IEnumerator LoadAllBuildingDefinitionsCO(Pointer<List<BuildingDefinition>> list,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        // Bundle name buildings; in the Resources branch the holder is found by type name instead,
        // e.g. DefHolders/GameElementDefinitions/BuildingDefinition_all.
        yield return LoadAllGameDefinitionsFromBundle("buildings", list,
            loadedBuildings, loadedBuildings_ignoreExpansions, ignoreExpansions, forceRegeneration);
    }

    public static List<BuildingDefinition> LoadAllBuildingDefinitions(bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        Pointer<List<BuildingDefinition>> list = new Pointer<List<BuildingDefinition>>();
        CoroutineUtils.Exec(LoadAllBuildingDefinitionsCO(list, ignoreExpansions, forceRegeneration));
        return list.reference;
    }

    public static IEnumerator LoadAllJobDefinitionsCO(Pointer<List<JobDefinition>> list,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        yield return LoadAllGameDefinitionsFromBundle("jobs", list,
            loadedJobs, loadedJobs_ignoreExpansions, ignoreExpansions, forceRegeneration);
    }

    public static List<JobDefinition> LoadAllJobDefinitions(bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        Pointer<List<JobDefinition>> list = new Pointer<List<JobDefinition>>();
        CoroutineUtils.Exec(LoadAllJobDefinitionsCO(list, ignoreExpansions, forceRegeneration));
        return list.reference;
    }

    public static IEnumerator LoadAllVIPDefinitionsCO(Pointer<List<VipDefinition>> list,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        yield return LoadAllGameDefinitionsFromBundle("vips", list,
            loadedVIPs, loadedVIPs_ignoreExpansions, ignoreExpansions, forceRegeneration);
    }

    public static List<VipDefinition> LoadAllVIPDefinitions(bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        Pointer<List<VipDefinition>> list = new Pointer<List<VipDefinition>>();
        CoroutineUtils.Exec(LoadAllVIPDefinitionsCO(list, ignoreExpansions, forceRegeneration));
        return list.reference;
    }

    public static IEnumerator LoadAllMorphDefinitionsCO(Pointer<List<MorphDefinition>> list,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        yield return LoadAllGameDefinitionsFromBundle("morphs", list,
            loadedMorphs, loadedMorphs_ignoreExpansions, ignoreExpansions, forceRegeneration);
    }

    public static List<MorphDefinition> LoadAllMorphDefinitions(bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        Pointer<List<MorphDefinition>> list = new Pointer<List<MorphDefinition>>();
        CoroutineUtils.Exec(LoadAllMorphDefinitionsCO(list, ignoreExpansions, forceRegeneration));
        return list.reference;
    }

    public static IEnumerator LoadAllClassDefinitionsCO(Pointer<List<ClassDefinition>> list,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        yield return LoadAllGameDefinitionsFromBundle("classes", list,
            loadedClasses, loadedClasses_ignoreExpansions, ignoreExpansions, forceRegeneration);
    }

    public static List<ClassDefinition> LoadAllClassDefinitions(bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        Pointer<List<ClassDefinition>> list = new Pointer<List<ClassDefinition>>();
        CoroutineUtils.Exec(LoadAllClassDefinitionsCO(list, ignoreExpansions, forceRegeneration));
        return list.reference;
    }

    public static IEnumerator LoadAllActionDefinitionsCO(Pointer<List<ActionDefinition>> list,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        yield return LoadAllGameDefinitionsFromBundle("actions", list,
            loadedActions, loadedActions_ignoreExpansions, ignoreExpansions, forceRegeneration);
    }

    public static List<ActionDefinition> LoadAllActionDefinitions(bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        Pointer<List<ActionDefinition>> list = new Pointer<List<ActionDefinition>>();
        CoroutineUtils.Exec(LoadAllActionDefinitionsCO(list, ignoreExpansions, forceRegeneration));
        return list.reference;
    }

    public static IEnumerator LoadAllRaceDefinitionsCO(Pointer<List<RaceDefinition>> list,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        yield return LoadAllGameDefinitionsFromBundle("races", list,
            loadedRaces, loadedRaces_ignoreExpansions, ignoreExpansions, forceRegeneration);
    }

    public static List<RaceDefinition> LoadAllRaceDefinitions(bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        Pointer<List<RaceDefinition>> list = new Pointer<List<RaceDefinition>>();
        CoroutineUtils.Exec(LoadAllRaceDefinitionsCO(list, ignoreExpansions, forceRegeneration));
        return list.reference;
    }

    /// <summary>
    /// Gods go through LoadAllGameDefinitions instead of the bundle loader, so each call runs a
    /// fresh Resources.LoadAll, filter, sort and InitTraits with no cache.
    /// </summary>
    public static List<GodDefinition> LoadAllGodDefinitions(bool ignoreExpansions = false)
    {
        return LoadAllGameDefinitions<GodDefinition>(path_GodDefinitions, ignoreExpansions);
    }

    public static IEnumerator LoadAllLabelDefinitionsCO(Pointer<List<LabelDefinition>> list,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        yield return LoadAllGameDefinitionsFromBundle("labels", list,
            loadedLabels, loadedLabels_ignoreExpansions, ignoreExpansions, forceRegeneration);
    }

    public static List<LabelDefinition> LoadAllLabelDefinitions(bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        Pointer<List<LabelDefinition>> list = new Pointer<List<LabelDefinition>>();
        CoroutineUtils.Exec(LoadAllLabelDefinitionsCO(list, ignoreExpansions, forceRegeneration));
        return list.reference;
    }

    /// <summary>
    /// Uncached like the god loader: every call reloads rules from their Resources folder.
    /// </summary>
    public static List<RuleDefinition> LoadAllRulesDefinitions(bool ignoreExpansions = false)
    {
        return LoadAllGameDefinitions<RuleDefinition>(path_RuleDefinitions, ignoreExpansions);
    }

    public static IEnumerator LoadAllMechanicsDefinitionsCO(Pointer<List<MechanicDefinition>> list,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        yield return LoadAllGameDefinitionsFromBundle("mechanics", list,
            loadedMechanics, loadedMechanics_ignoreExpansions, ignoreExpansions, forceRegeneration);
    }

    public static List<MechanicDefinition> LoadAllMechanicsDefinitions(bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        Pointer<List<MechanicDefinition>> list = new Pointer<List<MechanicDefinition>>();
        CoroutineUtils.Exec(LoadAllMechanicsDefinitionsCO(list, ignoreExpansions, forceRegeneration));
        return list.reference;
    }

    /// <summary>
    /// Same uncached Resources path as gods and rules, here for meta definitions; the next two
    /// loaders work the same way.
    /// </summary>
    public static List<MetaDefinition> LoadAllMetaDefinitions(bool ignoreExpansions = false)
    {
        return LoadAllGameDefinitions<MetaDefinition>(path_MetaDefinitions, ignoreExpansions);
    }

    public static List<OutStructureDefinition> LoadAllOutStructuresDefinitions(bool ignoreExpansions = false)
    {
        return LoadAllGameDefinitions<OutStructureDefinition>(path_OutStructureDefinitions, ignoreExpansions);
    }

    public static List<ExpansionDefinition> LoadAllExpansionDefinitions(bool ignoreExpansions = false)
    {
        return LoadAllGameDefinitions<ExpansionDefinition>(path_ExpansionDefinitions, ignoreExpansions);
    }

    public static IEnumerator LoadAllTerrainDefinitionsCO(Pointer<List<TerrainDefinition>> list,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        yield return LoadAllGameDefinitionsFromBundle("terrains", list,
            loadedTerrains, loadedTerrains_ignoreExpansions, ignoreExpansions, forceRegeneration);
    }

    public static List<TerrainDefinition> LoadAllTerrainDefinitions(bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        Pointer<List<TerrainDefinition>> list = new Pointer<List<TerrainDefinition>>();
        CoroutineUtils.Exec(LoadAllTerrainDefinitionsCO(list, ignoreExpansions, forceRegeneration));
        return list.reference;
    }

    public static IEnumerator LoadAllCreatureDefinitionsCO(Pointer<List<CreatureDefinition>> list,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        yield return LoadAllGameDefinitionsFromBundle("creatures", list,
            loadedCreatures, loadedCreatures_ignoreExpansions, ignoreExpansions, forceRegeneration);
    }

    public static List<CreatureDefinition> LoadAllCreatureDefinitions(bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        Pointer<List<CreatureDefinition>> list = new Pointer<List<CreatureDefinition>>();
        CoroutineUtils.Exec(LoadAllCreatureDefinitionsCO(list, ignoreExpansions, forceRegeneration));
        return list.reference;
    }

    /// <summary>
    /// While the application is playing, the event controller's own lists are returned directly and
    /// nothing is loaded here; only outside play mode do the definitions come from the bundle or
    /// holder.
    /// </summary>
    public static List<EventDefinition> LoadAllEventDefinitions(bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        if (Application.isPlaying)
        {
            // ignoreExpansions false asks the controller for its current event set; true returns
            // its list covering all expansions.
            if ( ignoreExpansions == false)
            {
                return Game.I.eventController.GetAllEventDefinitions();
            }

            return Game.I.eventController.allEventDefinitions_AllExpansions;
        }

        Pointer<List<EventDefinition>> list = new Pointer<List<EventDefinition>>();
        list.Set(new List<EventDefinition>());
        // Passes the list itself, not the pointer: the coroutine copies the cached events into it,
        // so the returned list is separate from the cache.
        CoroutineUtils.Exec(LoadAllEventDefinitionsCO(list.reference, ignoreExpansions, forceRegeneration));
        return list.reference;
    }

    public static IEnumerator LoadAllEventDefinitionsCO(List<EventDefinition> list,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        // The generic loader only points a Pointer at the cache, so a temporary pointer receives
        // it and its contents are then copied into the caller's list; the caller can change that
        // list without touching the cache.
        Pointer<List<EventDefinition>> tmpList = new Pointer<List<EventDefinition>>();

        yield return LoadAllGameDefinitionsFromBundle("events", tmpList,
            loadedEvents, loadedEvents_ignoreExpansions, ignoreExpansions, forceRegeneration);

        // Clearing first leaves the list holding exactly the cached events, with no leftovers from
        // an earlier fill of the same list.
        list.Clear();
        list.AddRange(tmpList.reference);
    }

    public static List<EventDefinition> LoadAllFixedEventDefinitions(bool ignoreExpansions = false)
    {
        if (Application.isPlaying)
        {
            if (ignoreExpansions == false)
            {
                return Game.I.eventController.GetAllFixedEventDefinitions();
            }

            return Game.I.eventController.allFixedEventDefinitions_AllExpansions;
        }

        Pointer<List<EventDefinition>> list = new Pointer<List<EventDefinition>>();
        list.Set(new List<EventDefinition>());
        // Always passes false for forceRegeneration, so outside play mode this method never
        // rebuilds an already cached fixed-event list.
        CoroutineUtils.Exec(LoadAllFixedEventDefinitionsCO(list.reference, ignoreExpansions, false));
        return list.reference;
    }

    public static IEnumerator LoadAllFixedEventDefinitionsCO(List<EventDefinition> list,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        Pointer<List<EventDefinition>> tmpList = new Pointer<List<EventDefinition>>();

        // The forced resource path makes the Resources branch read
        // DefHolders/GameElementDefinitions/EventDefinition_Fixed_all (or _available when ignoring
        // expansions) instead of a path built from the type name EventDefinition.
        yield return LoadAllGameDefinitionsFromBundle("events_fixed", tmpList,
            loadedEventsFixed, loadedEventsFixed_ignoreExpansions, ignoreExpansions, forceRegeneration,
            forcedResourcePath: "EventDefinition_Fixed");

        list.Clear();
        list.AddRange(tmpList.reference);
    }

    public static IEnumerator LoadAllScaleDefinitionsCO(Pointer<List<ScaleDefinition>> list,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        yield return LoadAllGameDefinitionsFromBundle("scales", list,
            loadedScales, loadedScales_ignoreExpansions, ignoreExpansions, forceRegeneration);
    }

    public static List<ScaleDefinition> LoadAllScaleDefinitions(bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        Pointer<List<ScaleDefinition>> list = new Pointer<List<ScaleDefinition>>();
        CoroutineUtils.Exec(LoadAllScaleDefinitionsCO(list, ignoreExpansions, forceRegeneration));
        return list.reference;
    }

    public static IEnumerator LoadAllCreatureSpecialStateDefinitionsCO(
        Pointer<List<CreatureSpecialStateDefinition>> list,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        // css and bss are only bundle names; in the Resources branch the holders are still located
        // by type name, e.g. GameElementDefinitions/CreatureSpecialStateDefinition.
        yield return LoadAllGameDefinitionsFromBundle("css", list,
            loadedCSS, loadedCSS_ignoreExpansions, ignoreExpansions, forceRegeneration);
    }

    public static List<CreatureSpecialStateDefinition> LoadAllCreatureSpecialStateDefinitions(
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        Pointer<List<CreatureSpecialStateDefinition>> list =
            new Pointer<List<CreatureSpecialStateDefinition>>();
        CoroutineUtils.Exec(LoadAllCreatureSpecialStateDefinitionsCO(list, ignoreExpansions, forceRegeneration));
        return list.reference;
    }

    public static IEnumerator LoadAllBuildingSpecialStateDefinitionsCO(
        Pointer<List<BuildingSpecialStateDefinition>> list,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        yield return LoadAllGameDefinitionsFromBundle("bss", list,
            loadedBSS, loadedBSS_ignoreExpansions, ignoreExpansions, forceRegeneration);
    }

    public static List<BuildingSpecialStateDefinition> LoadAllBuildingSpecialStateDefinitions(
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        Pointer<List<BuildingSpecialStateDefinition>> list =
            new Pointer<List<BuildingSpecialStateDefinition>>();
        CoroutineUtils.Exec(LoadAllBuildingSpecialStateDefinitionsCO(list, ignoreExpansions, forceRegeneration));
        return list.reference;
    }

    public static IEnumerator LoadAllElderDefinitionsCO(Pointer<List<ElderDefinition>> list,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        yield return LoadAllGameDefinitionsFromBundle("elders", list,
            loadedElders, loadedElders_ignoreExpansions, ignoreExpansions, forceRegeneration);
    }

    public static List<ElderDefinition> LoadAllElderDefinitions(bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        Pointer<List<ElderDefinition>> list = new Pointer<List<ElderDefinition>>();
        CoroutineUtils.Exec(LoadAllElderDefinitionsCO(list, ignoreExpansions, forceRegeneration));
        return list.reference;
    }


    public static IEnumerator LoadAllResourceTraitsCO(Pointer<List<ResourceTrait>> list,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        // The trailing true marks a trait type, so the Resources branch looks under the trait
        // folder, e.g. DefHolders/GameElementDefinitions/TraitDefinition/ResourceTrait_all.
        yield return LoadAllGameDefinitionsFromBundle("resourcetraits", list,
            loadedResourceTraits, loadedResourceTraits_ignoreExpansions, ignoreExpansions, forceRegeneration,
            true);
    }

    public static List<ResourceTrait> LoadAllResourceTraits(bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        Pointer<List<ResourceTrait>> list = new Pointer<List<ResourceTrait>>();
        CoroutineUtils.Exec(LoadAllResourceTraitsCO(list, ignoreExpansions, forceRegeneration));
        return list.reference;
    }

    /// <summary>
    /// Event traits also pass isTrait, so their holder sits at
    /// GameElementDefinitions/TraitDefinition/EventTrait.
    /// </summary>
    public static IEnumerator LoadAllEventTraitCO(Pointer<List<EventTrait>> list, bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        yield return LoadAllGameDefinitionsFromBundle("eventtraits", list,
            loadedEventTraits, loadedEventTraits_ignoreExpansions, ignoreExpansions, forceRegeneration, true);
    }

    public static List<EventTrait> LoadAllEventTrait(bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        Pointer<List<EventTrait>> list = new Pointer<List<EventTrait>>();
        CoroutineUtils.Exec(LoadAllEventTraitCO(list, ignoreExpansions, forceRegeneration));
        return list.reference;
    }

    /// <summary>
    /// Uncached alternative to LoadAllTraitsCO: loads from the trait folder with Resources.LoadAll
    /// on every call instead of using the traits bundle, holder or cache.
    /// </summary>
    public static List<TraitDefinition> LoadAllTraits(bool ignoreExpansions = false)
    {
        return LoadAllGameDefinitions<TraitDefinition>(path_TraitDefinitions, ignoreExpansions);
    }

    /// <summary>
    /// The type here is TraitDefinition itself, so with isTrait the Resources branch uses the trait
    /// folder directly: DefHolders/GameElementDefinitions/TraitDefinition_all or _available.
    /// </summary>
    public static IEnumerator LoadAllTraitsCO(Pointer<List<TraitDefinition>> list, bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        yield return LoadAllGameDefinitionsFromBundle("traits", list,
            loadedTraits, loadedTraits_ignoreExpansions, ignoreExpansions, forceRegeneration, true);
    }

    // Generic methods

    public static List<T> LoadAllGameDefinitions<T>(string path, bool ignoreExpansions = false)
        where T : GameElementDefinition
    {
        // Loads every T asset under the Resources path, drops the ones not matching expansions,
        // sorts by ID and runs InitTraits on each; nothing is cached, so each call repeats all of
        // this.
        Cat.Debug.LogError("LOAD ALL FROM RESOURCES: " + path);
        // With ignoreExpansions true every asset passes; otherwise only definitions whose
        // MatchesExpansions is true remain.
        var list = Resources.LoadAll<T>(path)
            .Where(def => ignoreExpansions || def.MatchesExpansions)
            .ToList();

        // Always sort by ID, because all elements are stored in a dictionary with the ID an int!
        list.SortBy(d => d.ID);

        // Traits are initialized after filtering and sorting, so excluded definitions are never
        // initialized here. Example of the sort above: loaded IDs 5, 2, 9 are initialized in the
        // order 2, 5, 9.
        for (int i = 0; i < list.Count; i++) {
            list[i].InitTraits();
        }

        return list;
    }

    /// <summary>
    /// Cache-aware entry used by every CO wrapper. ignoreExpansions picks which cache is used; that
    /// cache is filled only when its Pointer is unset or forceRegeneration is true, and outputList
    /// is then pointed at it. Example: a first LoadAllJobDefinitionsCO with defaults fills
    /// loadedJobs_ignoreExpansions from jobs; a second call finds it set and returns that same list
    /// with no loading.
    /// </summary>
    public static IEnumerator LoadAllGameDefinitionsFromBundle<T>(string assetBundleName,
        Pointer<List<T>> outputList, Pointer<List<T>> listWithExp, Pointer<List<T>> listWithoutExp,
        bool ignoreExpansions = false, bool forceRegeneration = false, bool isTrait = false,
        string forcedResourcePath = "")
        where T : GameElementDefinition
    {
        UnityEngine.Debug.Log("LOADING FROM BUNDLE: " + assetBundleName);

        if (ignoreExpansions)
        {
            if (listWithExp.isNull || forceRegeneration)
            {
                // Regeneration installs a new list rather than clearing the old one, so callers
                // still holding the previous list keep its old contents.
                listWithExp.Set(new List<T>());
                yield return LoadAllGameDefinitionsFromBundle(assetBundleName, listWithExp.reference, true, isTrait,
                    forcedResourcePath);
            }

            // outputList receives the cache's list object itself, not a copy.
            outputList.Set(listWithExp.reference);
        }
        else
        {
            if (listWithoutExp.isNull || forceRegeneration)
            {
                listWithoutExp.Set(new List<T>());
                // Here ignoreExpansions false reaches the inner loader, so it keeps only
                // definitions whose MatchesExpansions is true and reads the _all holder.
                yield return LoadAllGameDefinitionsFromBundle<T>(assetBundleName, listWithoutExp.reference, false,
                    isTrait, forcedResourcePath);
            }

            outputList.Set(listWithoutExp.reference);
        }

        UnityEngine.Debug.Log(string.Format("outputList for {0} has {1} items", assetBundleName,
            outputList.reference.Count));
    }

    /// <summary>
    /// Fills list from one source, then initializes it. The bundle branch clears list first; the
    /// Resources branch only appends, so it relies on the caller passing an empty list, as the
    /// cache-aware overload does with a fresh List.
    /// </summary>
    public static IEnumerator LoadAllGameDefinitionsFromBundle<T>(string assetBundleName,
        List<T> list, bool ignoreExpansions = false, bool isTrait = false, string forcedResourcePath = "")
        where T : GameElementDefinition
    {
        // The loading message and progress shown while waiting go to this loader.
        GameLoader loader = GameLoader.I.r;

        if (USE_ASSET_BUNDLES)
        {
            // Get bundle
            string path = Path.Combine(Application.streamingAssetsPath, "AssetBundles");
            // Each bundle is a file named exactly after assetBundleName inside
            // StreamingAssets/AssetBundles, e.g. StreamingAssets/AssetBundles/jobs.
            path = Path.Combine(path, assetBundleName);
            AssetBundle bundle = null;

            AssetBundleCreateRequest bundleRequest = AssetBundle.LoadFromFileAsync(path);
            yield return bundleRequest;
            bundle = bundleRequest.assetBundle;

            AssetBundleRequest assetsRequest = bundle.LoadAllAssetsAsync();
            loader.SetLoadingMessage(LocalizationEngine.GetText("loading_" + assetBundleName));

            // be careful here. Maybe put a LoadingBar:
            while (!assetsRequest.isDone)
            {
                // Progress is pushed on every pass, but the coroutine yields only when
                // MapController.SCheckFrameElapsed returns true; otherwise the loop keeps polling
                // within the same frame.
                loader.LoadingMessage.SetLoadingPercent(assetsRequest.progress);
                if (MapController.SCheckFrameElapsed())
                {
                    yield return null;
                }
            }

            Object[] objects = assetsRequest.allAssets;
            // Unload(false) releases the bundle but keeps the assets already loaded from it, so
            // the objects array stays usable.
            bundle.Unload(false);

            // Clearing first makes the result hold only this bundle's matching assets even if list
            // arrived non-empty.
            list.Clear();
            foreach (Object o in objects)
            {
                var def = o as T;
                // Same expansion rule as the Resources branch: everything when ignoreExpansions is
                // true, otherwise only definitions whose MatchesExpansions is true.
                if (ignoreExpansions || def.MatchesExpansions)
                {
                    list.Add(o as T);
                }
            }

            // Both branches end in CheckPostDataDefsLoad, so every returned definition has had
            // InitTraits run.
            yield return CheckPostDataDefsLoad(list);
            yield break;
        }

        // Holder path from the type name. Examples: BuildingDefinition gives
        // GameElementDefinitions/BuildingDefinition; with isTrait, TraitDefinition gives
        // GameElementDefinitions/TraitDefinition and EventTrait gives
        // GameElementDefinitions/TraitDefinition/EventTrait.
        string typeName = typeof(T).Name;
        string defDHPath = path_GameElementDefinitions + "/" + typeName;
        if (isTrait)
        {
            if (typeName == "TraitDefinition")
            {
                defDHPath = path_TraitDefinitions;
            }
            else
            {
                defDHPath = path_TraitDefinitions + "/" + typeName;
            }
        }

        // A forced path overrides both rules above, trait or not.
        if (forcedResourcePath.IsNullOrEmpty() == false)
        {
            defDHPath = path_GameElementDefinitions + "/" + forcedResourcePath;
        }

        // Holders come in two variants: ignoreExpansions true reads the _available holder, false
        // reads the _all holder, e.g. DefHolders/GameElementDefinitions/JobDefinition_all for a
        // default job load.
        string dhPath = "DefHolders/" + defDHPath + (ignoreExpansions ? "_available" : "_all");
        Debug.Log("Reloading DEF holder for " + defDHPath + " ignore expansion? " + ignoreExpansions);

        // Always load DefinitionsHolder to edit
        ResourceRequest request = Resources.LoadAsync<DefinitionsHolder>(dhPath);
        // The localized message takes the type name as its argument.
        loader.SetLoadingMessage(LocalizationEngine.GetText("loading_holder", typeName));
        Debug.Log($"Reading {typeName}: {request.progress}");

        // Same polling rule as the bundle branch: yield only when the frame check returns true.
        while (!request.isDone)
        {
            loader.LoadingMessage.SetLoadingPercent(request.progress);
            if (MapController.SCheckFrameElapsed())
            {
                yield return null;
            }
        }

        // request.asset is cast to DefinitionsHolder, and its List is still filtered by
        // MatchesExpansions unless ignoreExpansions is set, whichever holder variant was read.
        foreach (var def in (request.asset as DefinitionsHolder).List)
        {
            if (ignoreExpansions || def.MatchesExpansions)
                list.Add(def as T);
        }

        yield return CheckPostDataDefsLoad(list);
    }

    /// <summary>
    /// Same two-cache logic as the definition loader, for any Unity asset type T kept in a
    /// LoadableAssetHolder K; used here for event classes and instructions. No expansion filtering
    /// happens in this path, so callers such as LoadAllEventClassesCO filter afterward.
    /// </summary>
    public static IEnumerator LoadFromAssetBundles<T, K>(string assetBundleName, Pointer<List<T>> outputList,
        Pointer<List<T>> listWithExp, Pointer<List<T>> listWithoutExp,
        bool ignoreExpansions = false, bool forceRegeneration = false, string resourceKeyPath = "",
        string forcedHolderName = "")
        where T : UnityEngine.Object where K : LoadableAssetHolder<T>
    {
        if (ignoreExpansions)
        {
            if (listWithExp.isNull || forceRegeneration)
            {
                listWithExp.Set(new List<T>());
                // As in the definition loader, a forced or first load replaces the cache with a
                // new list before filling it.
                yield return LoadFromAssetBundles<T, K>(assetBundleName, listWithExp.reference, resourceKeyPath,
                    forcedHolderName);
            }

            outputList.Set(listWithExp.reference);
        }
        else
        {
            if (listWithoutExp.isNull || forceRegeneration)
            {
                listWithoutExp.Set(new List<T>());
                yield return LoadFromAssetBundles<T, K>(assetBundleName, listWithoutExp.reference, resourceKeyPath,
                    forcedHolderName, ignoreExpansions: false);
            }

            outputList.Set(listWithoutExp.reference);
        }

        Debug.Log(string.Format("outputList for {0} has {1} items", assetBundleName, outputList.reference.Count));
    }

    /// <summary>
    /// Copies every asset from either the bundle or the holder into list, clearing it first in both
    /// branches; unlike the definition loader it neither filters by expansion nor runs a post-load
    /// step.
    /// </summary>
    public static IEnumerator LoadFromAssetBundles<T, K>(string assetBundleName, List<T> list, string resourceKeyPath = "",
        string forcedHolderName = "", bool ignoreExpansions = false)
        where T : UnityEngine.Object where K : LoadableAssetHolder<T>
    {
        GameLoader loader = GameLoader.I.r;
        
        // The bundle branch mirrors the definition loader: the file comes from
        // StreamingAssets/AssetBundles, and the coroutine yields only when the frame check allows.
        if (USE_ASSET_BUNDLES)
        {
            // Get bundle
            string path = Path.Combine(Application.streamingAssetsPath, "AssetBundles");
            path = Path.Combine(path, assetBundleName);
            AssetBundle bundle = null;

            AssetBundleCreateRequest bundleRequest = AssetBundle.LoadFromFileAsync(path);
            yield return bundleRequest;
            bundle = bundleRequest.assetBundle;

            AssetBundleRequest request = bundle.LoadAllAssetsAsync();
            loader.SetLoadingMessage(LocalizationEngine.GetText("loading_" + assetBundleName));

            // be careful here. Maybe put a LoadingBar:
            while (!request.isDone)
            {
                loader.LoadingMessage.SetLoadingPercent(request.progress);
                if (MapController.SCheckFrameElapsed())
                {
                    yield return null;
                }
            }

            Object[] objects = request.allAssets;
            // The bundle is released while the loaded assets stay usable.
            bundle.Unload(false);

            list.Clear();
            foreach (Object o in objects)
            {
                list.Add(o as T);
            }

            yield break;
        }
        else // Resources
        {
            // Holder path: resourceKeyPath if given, else the bundle name, under DefHolders;
            // forcedHolderName replaces it. Example: instructions pass Prefabs/GUI/Hints/AllHints
            // and AllHints, so DefHolders/AllHints is read; event classes pass EventClass, giving
            // DefHolders/EventClass.
            string folderPath = resourceKeyPath.IsNullOrEmpty() ? assetBundleName : resourceKeyPath;
            string dhPath = "DefHolders/" + folderPath;
            if (forcedHolderName.IsNullOrEmpty() == false)
                dhPath = "DefHolders/" + forcedHolderName;

            Debug.Log("Reloading holder for " + folderPath);

            // Always load Asset holder to edit
            ResourceRequest request = Resources.LoadAsync<K>(dhPath);
            // edit assetBundleName for this type. This only uses assetBundleName for potential refactor, change the below as well!
            loader.SetLoadingMessage(LocalizationEngine.GetText("loading_holder", assetBundleName));
            Debug.Log($"Reading holder at {dhPath}: {request.progress}");
        
            while (!request.isDone)
            {
                loader.LoadingMessage.SetLoadingPercent(request.progress);
                if (MapController.SCheckFrameElapsed())
                {
                    yield return null;
                }
            }

            // The asset is cast to K and its List is copied element by element into the cleared
            // list, so later edits to list leave the holder's own collection unchanged.
            K holder = request.asset as K;
            list.Clear();
            foreach (T obj in holder.List)
            {
                list.Add(obj);
            }
        }
        // Reached only by the Resources branch, since the bundle branch ends with yield break.
        Debug.Log($"outputList for {assetBundleName} has {list.Count} items");
    }

    /// <summary>
    /// Post-load step for definition lists: loads event logic prefabs when the list holds events,
    /// then runs InitTraits on every definition.
    /// </summary>
    static IEnumerator CheckPostDataDefsLoad<T>(List<T> list) where T : GameElementDefinition
    {
        // Only EventLogic is loading this, we can remove the special this type when we
        // manage to load those from Bundle
        Ref<GameLoader> b = GameLoader.I;
        // Only the first element is checked. Example: a list of EventDefinition sets the flag; a
        // BuildingDefinition list or an empty list leaves it false and skips all prefab work.
        bool mustLoadEventLogics = list.Count > 0 && list[0] is EventDefinition;
        // Skipped whenever eventLogicLoadableHolder is already set, so after one successful load
        // the holder request is not repeated, whichever event list triggers the check.
        if (mustLoadEventLogics && USE_NEW_ASYNC_LOADING && eventLogicLoadableHolder == null)
        {
            // Load GO holder from bundle
            ResourceRequest request = Resources.LoadAsync<LoadableGameObjectHolder>("GoHolder_EventLogics");
            b.reference.SetLoadingMessage(LocalizationEngine.GetText("loading_event_logics"));
            Debug.Log($"Reading GOs for {list[0].DefType}: {request.progress}");

            while (!request.isDone)
            {
                // Progress and the frame check here go through Game.I's loader and map controller.
                Game.I.gameLoader.r.LoadingMessage.SetLoadingPercent(request.progress);

                if (Game.I.mapController.CheckFrameElapsed())
                {
                    yield return null;
                }
            }

            eventLogicLoadableHolder = request.asset as LoadableGameObjectHolder;
        }

        foreach (var def in list)
        {
            // InitTraits runs on every definition in both loading modes.
            def.InitTraits();

            // In the older mode each event's prefab is pulled in through its property one by one,
            // with a yield whenever the frame check passes so the work can span several frames.
            if (mustLoadEventLogics && USE_NEW_ASYNC_LOADING == false)
            {
                // Load asset
                _ = (def as EventDefinition).EventLogicPrefab;

                if (Game.I.mapController.CheckFrameElapsed())
                {
                    yield return null;
                }
            }
        }
    }


    /// <summary>
    /// ptr ends up referring to the cached list, so the RemoveAll below also changes what ptr sees.
    /// </summary>
    public static IEnumerator LoadAllEventClassesCO(Pointer<List<EventClass>> ptr, bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        yield return LoadFromAssetBundles<EventClass, EventClassAssetHolder>("event_classes",
            ptr, loadedEventClasses, loadedEventClasses_ignoreExpansions, ignoreExpansions, forceRegeneration, "EventClass");
        
        // filter eventClasses to scale
        if (ignoreExpansions == false)
        {
            // Only the expansion-filtered cache is edited: classes whose scale exists but does not
            // match the expansions are dropped, while classes with no scale stay. The filter runs
            // on the cached list at every call, so repeating it leaves the same result.
            loadedEventClasses_ignoreExpansions.reference.RemoveAll(delegate(EventClass x)
            {
                return x.scale != null && x.scale.MatchesExpansions == false;
            });
        }
    }

    public static List<EventClass> LoadAllEventClasses(bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        Pointer<List<EventClass>> list = new Pointer<List<EventClass>>();
        // The empty list set here is replaced once the coroutine points the pointer at the cache.
        list.Set(new List<EventClass>());
        CoroutineUtils.Exec(LoadAllEventClassesCO(list, ignoreExpansions, forceRegeneration));
        return list.reference;
    }

    public static IEnumerator LoadAllInstructionsCO(Pointer<List<InstructionMessage>> ptr,
        bool ignoreExpansions = false, bool forceRegeneration = false)
    {
        // Besides the bundle name it passes a Resources folder and the holder name AllHints; the
        // holder name wins, so the Resources branch reads DefHolders/AllHints.
        yield return LoadFromAssetBundles<InstructionMessage, InstructionsAssetHolder>("instructions",
            ptr, loadedInstructions, loadedInstructions_ignoreExpansions, ignoreExpansions, forceRegeneration, "Prefabs/GUI/Hints/AllHints", "AllHints");
    }

    public static List<InstructionMessage> LoadAllInstructions(bool ignoreExpansions = false,
        bool forceRegeneration = false)
    {
        Pointer<List<InstructionMessage>> list = new Pointer<List<InstructionMessage>>();
        list.Set(new List<InstructionMessage>());
        CoroutineUtils.Exec(
            LoadAllInstructionsCO(list, ignoreExpansions, forceRegeneration)
        );
        return list.reference;
    }

    /// <summary>
    /// Achievements are read straight from the top-level Achievements Resources folder on each
    /// call, without caching, filtering or sorting.
    /// </summary>
    public static List<AchievementDefinition> LoadAllAchievementDefinitions()
    {
        return LoadAllOtherDefinitions<AchievementDefinition>(path_Achievements);
    }

    /// <summary>
    /// Plain Resources.LoadAll wrapped in a new list; T only has to be a Unity Object, so no
    /// InitTraits or expansion check applies.
    /// </summary>
    public static List<T> LoadAllOtherDefinitions<T>(string path) where T : Object
    {
        return new List<T>(Resources.LoadAll<T>(path));
    }

    #endregion

    #region Special States

    /// <summary>
    /// Loads the prefab named ssName from the creature special-state folder and spawns its
    /// SpecialFX through the FX handler; a missing prefab logs a warning and returns null, so
    /// callers must handle null.
    /// </summary>
    public static SpecialFX LoadCreatureSpecialStateFX(string ssName)
    {
        var go = Resources.Load<GameObject>("EventAssets/SpecialStates/CreatureSpecialStates/" + ssName);
        if (go == null)
        {
            Debug.LogWarning("No FX for " + ssName);
            return null;
        }

        return Game.I.specialFXHandler.SpawnFX(go.GetComponent<SpecialFX>());
    }

    /// <summary>
    /// Same as the creature version, but reads from the building special-state folder.
    /// </summary>
    public static SpecialFX LoadBuildingSpecialStateFX(string ssName)
    {
        var go = Resources.Load<GameObject>("EventAssets/SpecialStates/BuildingSpecialStates/" + ssName);
        if (go == null)
        {
            Debug.LogWarning("No FX for " + ssName);
            return null;
        }

        return Game.I.specialFXHandler.SpawnFX(go.GetComponent<SpecialFX>());
    }

    #endregion


}
