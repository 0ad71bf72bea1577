/*
 * Gathers the game's definition objects, one list per GameDefinitionType, by sending each type to
 * the handler, controller, singleton or DataLoader call that holds it. The generic
 * GetAllDefinitions<T> overloads do this routing and return lists typed to the concrete definition
 * class. GetAllGameDefinitions wraps them to return GameElementDefinition lists, and the lookup
 * helpers at the end scan those lists for a name or ID. With noAlloc set, the non-generic path
 * copies into the shared static cachedGameDefsList instead of building a new list, and the Trait
 * selection path fills GetAllGameDefinitions_TRAIT_CACHED. Every call to
 * GetAllGameDefinitions(type, ...) clears cachedGameDefsList first.
 */
using System;
using System.Collections.Generic;


[Skip]
public static class DefinitionsHelper
{
    /// <summary>
    /// Yields every enum value except NONE and PipDefinition, in the order Enum.GetValues returns
    /// them, which is sorted by underlying value. The enum is read on each enumeration, so any
    /// member added to GameDefinitionType shows up here without a change.
    /// </summary>
    public static IEnumerable<GameDefinitionType> GetAllDefTypes()
    {
        foreach (GameDefinitionType value in Enum.GetValues(typeof(GameDefinitionType)))
        {
            if (value != GameDefinitionType.NONE && value != GameDefinitionType.PipDefinition)
            {
                yield return value;
            }
        }
    }

    /// <summary>
    /// Streams the definitions of each enum type except NONE, RuleDefinition and MetaDefinition,
    /// one type after another. Each type goes through the noAlloc path, so each batch is read from
    /// the shared cachedGameDefsList. The iterator finishes one batch before it asks for the next,
    /// which clears that list. A consumer that calls GetAllGameDefinitions or
    /// GetDefinitionByID(type, id) while still enumerating changes the list under the running inner
    /// foreach, and List&lt;T&gt; then throws InvalidOperationException on the next step.
    /// </summary>
    public static IEnumerable<GameElementDefinition> GetEveryGameDefinition()
    {
        foreach (GameDefinitionType gdef in Enum.GetValues(typeof(GameDefinitionType)))
        {
            if (gdef == GameDefinitionType.NONE || gdef == GameDefinitionType.RuleDefinition ||
                gdef == GameDefinitionType.MetaDefinition)
            {
                continue;
            }

            // GodDefinition and PipDefinition contribute nothing here because they come back as
            // empty lists. An enum value the switch does not name throws
            // ArgumentOutOfRangeException partway through the enumeration.
            foreach (GameElementDefinition def in GetAllGameDefinitions(gdef, false, true))
            {
                yield return def;
            }
        }
    }

    /// <summary>
    /// Shared buffer for the Trait-filtered result of the GameDefSelection overload. It is cleared
    /// and refilled on every Trait call, so its contents belong to the most recent caller.
    /// </summary>
    public static List<GameElementDefinition> GetAllGameDefinitions_TRAIT_CACHED =
        new List<GameElementDefinition>();

    /// <summary>
    /// Fetches the list for selection.DefType and, only for traits, keeps those whose TraitType
    /// equals selection.TraitType. For example, if the trait source holds 10 traits and 3 carry the
    /// requested TraitType, the result is the shared GetAllGameDefinitions_TRAIT_CACHED holding
    /// those 3, whatever noAlloc was. For every other type the unfiltered list is returned as it
    /// came, and selection.TraitType is ignored.
    /// </summary>
    public static List<GameElementDefinition> GetAllGameDefinitions(GameDefSelection selection,
        bool showAllExpansions = false, bool noAlloc = false)
    {
        List<GameElementDefinition> defs = GetAllGameDefinitions(selection.DefType, showAllExpansions, noAlloc);
        if (selection.DefType == GameDefinitionType.Trait)
        {
            // Cleared before filling so that entries from an earlier selection do not carry over.
            // defs may be cachedGameDefsList here, which is a different object, so clearing this
            // buffer does not empty the source being read.
            GetAllGameDefinitions_TRAIT_CACHED.Clear();
            foreach (GameElementDefinition def in defs)
            {
                // The cast relies on the Trait branch building its list only from
                // GetAllDefinitions<TraitDefinition>.
                if ((((TraitDefinition) def).TraitType == selection.TraitType))
                {
                    GetAllGameDefinitions_TRAIT_CACHED.Add(def);
                }
            }

            // From here defs points at the shared trait buffer, not at the list returned by the
            // call above.
            defs = GetAllGameDefinitions_TRAIT_CACHED;
        }

        return defs;
    }

    private static Dictionary<GameDefinitionType, List<GameElementDefinition>> GetAllGameDefinitionsCache =
        new Dictionary<GameDefinitionType, List<GameElementDefinition>>();

    /// <summary>
    /// Shared result buffer for the noAlloc path of GetAllGameDefinitions(type, ...). Every list
    /// that path returns is this same object. For example, the list returned for BuildingDefinition
    /// holds creatures after a later noAlloc CreatureDefinition call.
    /// </summary>
    public static List<GameElementDefinition> cachedGameDefsList =
        new List<GameElementDefinition>();

    /// <summary>
    /// Returns the type-specific list as a List&lt;GameElementDefinition&gt;. Each case calls
    /// GetAllDefinitions&lt;T&gt; with the matching concrete T, because 'as List&lt;T&gt;' in that
    /// method gives null when T is only a base class: List&lt;BuildingDefinition&gt; is not a
    /// List&lt;GameElementDefinition&gt;. With noAlloc the items are copied into cachedGameDefsList
    /// and that list is returned; otherwise ConvertAll builds a new one. GodDefinition and
    /// PipDefinition return a new empty list, NONE returns null, and any other value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static List<GameElementDefinition> GetAllGameDefinitions(GameDefinitionType type,
        bool showAllExpansions = false, bool noAlloc = false)
    {
        // Cleared on every call, whether noAlloc is set or not and even in the empty-list and null
        // cases, so any list handed out earlier by the noAlloc path is emptied here.
        cachedGameDefsList.Clear();
        List<GameElementDefinition> gameElements = null;
        switch (type)
        {
            case GameDefinitionType.BuildingDefinition:
                // If the typed source returns null, both the foreach here and the ConvertAll below
                // throw NullReferenceException. The same holds for each case that follows.
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<BuildingDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                // ConvertAll allocates a fresh list that the caller may keep, and it leaves the
                // source list as it was.
                gameElements = GetAllDefinitions<BuildingDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.EventDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<EventDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<EventDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.CreatureDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<CreatureDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<CreatureDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.ResourceType:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<ResourceType>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                // This is the only branch that forwards showAllExpansions, and only when noAlloc
                // is false. The noAlloc branch above and every other case pass false.
                gameElements = GetAllDefinitions<ResourceType>(type, showAllExpansions, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.TerrainDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<TerrainDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<TerrainDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.Trait:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<TraitDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<TraitDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.ScaleDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<ScaleDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<ScaleDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.ElderDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<ElderDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<ElderDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.VIPDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<VipDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<VipDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.MorphDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<MorphDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<MorphDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.ClassDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<ClassDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<ClassDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.ActionDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<ActionDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<ActionDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.GodDefinition:
                // Returns a new empty list rather than the shared buffer, so callers get no God
                // definitions from either path.
                return new List<GameElementDefinition>();

            case GameDefinitionType.LabelDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<LabelDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<LabelDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.RuleDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<RuleDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<RuleDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.MechanicDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<MechanicDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<MechanicDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.MetaDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<MetaDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<MetaDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.OutStructureDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<OutStructureDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<OutStructureDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.BSSDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<BuildingSpecialStateDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<BuildingSpecialStateDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.CSSDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<CreatureSpecialStateDefinition>(type, false,
                        noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<CreatureSpecialStateDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.JobDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<JobDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<JobDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.RaceDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<RaceDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<RaceDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.MusicDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<MusicDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<MusicDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.ExpansionDefinition:
                if (noAlloc)
                {
                    foreach (var x in GetAllDefinitions<ExpansionDefinition>(type, false, noAlloc))
                    {
                        cachedGameDefsList.Add(x);
                    }

                    return cachedGameDefsList;
                }

                gameElements = GetAllDefinitions<ExpansionDefinition>(type, false, noAlloc)
                    .ConvertAll<GameElementDefinition>(x => x);
                break;
            case GameDefinitionType.PipDefinition:
                // PipDefinition also gets a new empty list here, while the generic overload
                // returns null for it.
                return new List<GameElementDefinition>();
            case GameDefinitionType.NONE:
                // NONE leaves gameElements null, so callers that read .Count, such as
                // GetDefinitionsCount, must not pass it.
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }


        // Only the non-noAlloc branches and NONE reach this line, so the value is either a fresh
        // ConvertAll list or null.
        return gameElements;
    }

    /// <summary>
    /// Maps T to its enum value by exact type equality and passes the call to the typed overload. A
    /// subclass of a listed type, PipDefinition, or any unlisted T matches no check and returns
    /// null. The name and ID lookups below therefore need one of these exact types.
    /// </summary>
    public static List<T> GetAllDefinitions<T>(bool showAllExpansions = false, bool noAlloc = false)
        where T : GameElementDefinition
    {
        Type t = typeof(T);
        if (t == typeof(BuildingDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.BuildingDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(EventDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.EventDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(CreatureDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.CreatureDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(ResourceType))
        {
            return GetAllDefinitions<T>(GameDefinitionType.ResourceType, showAllExpansions, noAlloc);
        }

        if (t == typeof(TerrainDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.TerrainDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(TraitDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.Trait, showAllExpansions, noAlloc);
        }

        if (t == typeof(ScaleDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.ScaleDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(ElderDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.ElderDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(VipDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.VIPDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(MorphDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.MorphDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(ClassDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.ClassDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(ActionDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.ActionDefinition, showAllExpansions, noAlloc);
        }

        // GodDefinition resolves to a fresh empty list in the typed overload.
        if (t == typeof(GodDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.GodDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(LabelDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.LabelDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(RuleDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.RuleDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(MechanicDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.MechanicDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(MetaDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.MetaDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(BuildingSpecialStateDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.BSSDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(CreatureSpecialStateDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.CSSDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(JobDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.JobDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(RaceDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.RaceDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(MusicDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.MusicDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(ExpansionDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.ExpansionDefinition, showAllExpansions, noAlloc);
        }

        if (t == typeof(OutStructureDefinition))
        {
            return GetAllDefinitions<T>(GameDefinitionType.OutStructureDefinition, showAllExpansions, noAlloc);
        }

        return null;
    }

    /// <summary>
    /// Fetches the definitions from the system that holds each type and casts the result with 'as
    /// List&lt;T&gt;'. The cast succeeds only when T is exactly the element type of the returned
    /// list. For example, T = GameElementDefinition with BuildingDefinition gives null rather than
    /// an exception. PipDefinition and NONE return null, and a value outside the switch throws
    /// ArgumentOutOfRangeException. noAlloc reaches only the building, event and trait sources, and
    /// showAllExpansions only the building, resource and special-state sources.
    /// </summary>
    public static List<T> GetAllDefinitions<T>(GameDefinitionType type, bool showAllExpansions = false,
        bool noAlloc = false) where T : GameElementDefinition
    {
        List<T> gameElements = null;
        switch (type)
        {
            case GameDefinitionType.BuildingDefinition:
                // showAllExpansions takes precedence over noAlloc: when it is set, the list comes
                // from DataLoader and the buildings handler is not read at all.
                if (showAllExpansions)
                {
                    gameElements = DataLoader.LoadAllBuildingDefinitions(showAllExpansions, true) as List<T>;
                }
                else
                {
                    if (noAlloc)
                    {
                        gameElements = Game.I.buildingsHandler.GetAllDefinitions_NoAlloc() as List<T>;
                    }
                    else
                    {
                        gameElements = Game.I.buildingsHandler.GetAllDefinitions(false) as List<T>;
                    }
                } 
                break;
            case GameDefinitionType.EventDefinition:
                // Both flag settings use the same call, with noAlloc forwarded as its argument.
                gameElements = EventController.Instance.GetAllEventDefinitions_FixedToo(noAlloc) as List<T>;
                break;
            case GameDefinitionType.CreatureDefinition:
                gameElements = Game.I.creaturesHandler.GetAllDefinitions() as List<T>;
                break;
            case GameDefinitionType.ResourceType:
                if (showAllExpansions)
                {
                    gameElements = DataLoader.LoadAllResourceDefinitions(showAllExpansions, true) as List<T>;
                }
                else
                {
                    gameElements = Game.I.resourcesHandler.GetAllResourceTypes() as List<T>;
                }

                break;
            case GameDefinitionType.TerrainDefinition:
                gameElements = Game.I.mapController.GetAllTerrainDefinitions() as List<T>;
                break;
            case GameDefinitionType.Trait:
                // The early break keeps the allocating GetAllTraits call below from running when
                // the NoAlloc variant has already been used.
                if (noAlloc)
                {
                   gameElements = Game.I.traitsHandler.GetAllTraits_NoAlloc() as List<T>;
                    break;
                }
                gameElements = Game.I.traitsHandler.GetAllTraits() as List<T>;
                break;
            case GameDefinitionType.ScaleDefinition:
                // Reads the AllScales member directly instead of calling a getter.
                gameElements = Game.I.scalesHandler.AllScales as List<T>;
                break;
            case GameDefinitionType.ElderDefinition:
                gameElements = Game.I.elderDefinitionHandler.GetAllElderDefinitions() as List<T>;
                break;
            case GameDefinitionType.VIPDefinition:
                gameElements = Game.I.pipsHandler.GetAllVIPDefinitions() as List<T>;
                break;
            case GameDefinitionType.MorphDefinition:
                gameElements = Game.I.pipsHandler.GetAllMorphDefinitions() as List<T>;
                break;
            case GameDefinitionType.ClassDefinition:
                gameElements = Game.I.pipsHandler.GetAllClassDefinitions() as List<T>;
                break;
            case GameDefinitionType.ActionDefinition:
                gameElements = Game.I.buildingsHandler.GetAllActionDefinitions() as List<T>;
                break;
            case GameDefinitionType.GodDefinition:
                // A new empty List<T> is created here, so unlike the other cases this one gives a
                // non-null result for any T.
                gameElements = new List<T>();
                break;
            case GameDefinitionType.LabelDefinition:
                gameElements = MonoSingleton<LabelsHandler>.I.GetAllLabelDefs() as List<T>;
                break;
            case GameDefinitionType.RuleDefinition:
                gameElements = MonoSingleton<RulesHandler>.I.GetAllRuleDefs() as List<T>;
                break;
            case GameDefinitionType.MechanicDefinition:
                gameElements = MonoSingleton<MechanicsHandler>.I.GetAllMechanicDefs() as List<T>;
                break;
            case GameDefinitionType.MetaDefinition:
                gameElements = MonoSingleton<MetaDefsHandler>.I.GetAllMetaDefs() as List<T>;
                break;
            case GameDefinitionType.OutStructureDefinition:
                gameElements = Game.I.mapController.GetAllOutStructureDefinitions() as List<T>;
                break;
            case GameDefinitionType.BSSDefinition:
                if (showAllExpansions)
                {
                    // Unlike the building and resource loads above, this DataLoader call passes
                    // false as its second argument; the CSS case below does the same.
                    gameElements = DataLoader.LoadAllBuildingSpecialStateDefinitions(showAllExpansions, false) as List<T>;
                }
                else
                {
                    gameElements = Game.I.specialStatesHandler.GetAllBSSDefinitions() as List<T>;
                }

                break;
            case GameDefinitionType.CSSDefinition:
                if (showAllExpansions)
                {
                    gameElements = DataLoader.LoadAllCreatureSpecialStateDefinitions(showAllExpansions, false) as List<T>;
                }
                else
                {
                    gameElements = Game.I.specialStatesHandler.GetAllCSSDefinitions() as List<T>;
                }

                break;
            case GameDefinitionType.JobDefinition:
                gameElements = Game.I.pipsHandler.GetAllJobDefinitions() as List<T>;
                break;
            case GameDefinitionType.RaceDefinition:
                gameElements = Game.I.pipsHandler.GetAllRaceDefinitions() as List<T>;
                break;
            case GameDefinitionType.MusicDefinition:
                // A new list is built on every call, even when noAlloc is set: all gameTracks
                // first, then the lounge track, then the apocalypse track. For example, 5 game
                // tracks give 7 entries. The element type is MusicDefinition, so only T =
                // MusicDefinition gets a non-null result.
                var musList = new List<MusicDefinition>();
                musList.AddRange(Game.I.musicController.gameTracks);
                musList.Add(Game.I.musicController.loungeTrack);
                musList.Add(Game.I.musicController.apocalypseTrack);
                gameElements = musList as List<T>;
                break;
            case GameDefinitionType.ExpansionDefinition:
                gameElements = Game.I.expansionController.GetAllExpansionDefinitions() as List<T>;
                break;
            case GameDefinitionType.PipDefinition:
            // Both values fall through and leave gameElements null.
            case GameDefinitionType.NONE:
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }

        return gameElements;
    }

    /// <summary>
    /// Counts through the shared noAlloc buffer, so calling it clears and refills
    /// cachedGameDefsList as a side effect. GodDefinition and PipDefinition give 0. For NONE the
    /// list is null and .Count throws NullReferenceException.
    /// </summary>
    public static int GetDefinitionsCount(GameDefinitionType type)
    {
        return GetAllGameDefinitions(type, false, true).Count;
    }

    /// <summary>
    /// Scans linearly for the first definition whose name matches under the current culture,
    /// ignoring case, so 'Farm' and 'FARM' find the same entry. It returns null when nothing
    /// matches. It goes through the generic overload, so cachedGameDefsList is not touched. T must
    /// be one of the exact types that GetAllDefinitions&lt;T&gt; maps, or the null list makes
    /// .Count throw.
    /// </summary>
    public static T GetDefinitionByName<T>(string name) where T : GameElementDefinition
    {
        List<T> definitions = GetAllDefinitions<T>(false, true);
        for (int i = 0; i < definitions.Count; i++)
        {
            T t = definitions[i];
            if (string.Equals(t.name, name, StringComparison.CurrentCultureIgnoreCase))
            {
                return t;
            }
        }

        return default(T);
    }

    /// <summary>
    /// Same scan as GetDefinitionByName but on ID. If several entries share an ID, the first one in
    /// source order wins, and null comes back when none matches.
    /// </summary>
    public static T GetDefinitionByID<T>(int ID) where T : GameElementDefinition
    {
        List<T> definitions = GetAllDefinitions<T>(false, true);
        for (int i = 0; i < definitions.Count; i++)
        {
            T t = definitions[i];
            if (t.ID == ID)
            {
                return t;
            }
        }

        return default(T);
    }

    /// <summary>
    /// Untyped ID lookup for callers that only hold the enum value. It reads through
    /// cachedGameDefsList, so it replaces whatever that buffer held before. The definition it
    /// returns is a list element and stays valid after the buffer is reused. NONE yields a null
    /// list and throws on .Count.
    /// </summary>
    public static GameElementDefinition GetDefinitionByID(GameDefinitionType type, int id)
    {
        List<GameElementDefinition> allGameDefinitions = GetAllGameDefinitions(type, false, true);
        for (int i = 0; i < allGameDefinitions.Count; i++)
        {
            GameElementDefinition gameElementDefinition = allGameDefinitions[i];
            if (gameElementDefinition.ID == id)
            {
                return gameElementDefinition;
            }
        }

        return null;
    }
}
