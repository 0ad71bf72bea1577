/*
 * Holds the editable data for one kind of building and answers the game's questions about it: its
 * family, what it builds on, what it consumes and produces, how much it yields on a terrain, and
 * where it sits in research and unlocking. InitialiseData must run before the exchange queries. It
 * sets up two lazy exchange lists, one used for play and one for display, which are filtered by
 * expansion and extended by exchanges added through dynamic traits. Most input and output queries
 * read those lists, and RegenerateAvailableExchanges resets them along with the flattened output
 * caches. Upgrade chains, prerequisites, produced-type IDs and the default trait array are
 * computed on first use and kept in fields until their own reset method clears them.
 * GetOutputResourcesValue passes a base output amount through this building's traits, global
 * traits, elder traits and a parametric bonus to get a yield for one terrain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Fields are grouped with Unity Header attributes so they appear in labelled sections of the
/// inspector. Many computed members also read shared state through Game.I, so they expect a running
/// game.
/// </summary>
public class BuildingDefinition : GameElementDefinition {
    [Header("Types")] public BuildingType buildingType1;
    /// <summary>
    /// buildingType2 drives most classification here: pip and animal dwelling checks, the
    /// pavementing icon, fields that ruin on depletion, fruit refills, and the burial and prison
    /// counting in HasCreaturesInsideAsX.
    /// </summary>
    public BuildingType2 buildingType2;
    public WorkerType workerType;

    /// <summary>
    /// MatchesTag and MatchesAnyTag search this list directly, so it must not be null when either
    /// is called.
    /// </summary>
    public List<string> buildingTags;

    [Header("Graphics")] public bool UsePieces;
    /// <summary>
    /// SpecificIcon returns mainSprite only for pavementing tasks. Other buildings get the icon
    /// shared by their buildingType2.
    /// </summary>
    public Sprite mainSprite;
    public Sprite[] sprites;
    public Vector2[] InnerGraphicsPivots;
    public BuildingPiece[] Pieces;

    [Header("Audio")] public AudioClip[] workingClips;

    /// <summary>
    /// A profession job makes the building professional, which changes who may work here
    /// (CanWorkHere) and adds training requirements in MissingRequirements. A VIP job is returned
    /// as the worker definition even when it is not a profession.
    /// </summary>
    [Header("Jobs")] public JobDefinition jobDefinition;
    public JobDefinition hatAlternateDefinition;
    public JobDefinition toolAlternateDefinition;

    [Header("Machine")] public CreatureDefinition producedMachineDef;
    public Vector2 producedMachineSlot;

    /// <summary>
    /// ActualRoadDistance and ActualRoadDistanceWater add RoadModifier trait values to these bases.
    /// ShowTraitsOnMap uses the land value as the search radius for road posts.
    /// </summary>
    [Header("Build Phase")] public int RoadDistance;
    public int RoadDistanceWater;
    public bool IsRoadPost;
    public bool NoRoadToEntrance;
    public bool NoRoadAtAll;
    /// <summary>
    /// Planted buildings fall into the Plant category, deplete themselves, build with the Plant
    /// action and need no build worker.
    /// </summary>
    public bool IsPlanted;
    public bool CantBeBuilt;
    public bool AutoDestroysOnDepletion;

    public TerrainDefinition autoChangeTerrain;

    /// <summary>
    /// This list is the base for BuildCost, for the halved refunds in DismantlingResources and
    /// RepairingResources, for the resource unlocks in SetUnlocked_Internal and for
    /// MissingRequirements.
    /// </summary>
    public List<Resource> buildCost;

    /// <summary>
    /// When this list has any element, it is returned as the dismantling refund unchanged, and the
    /// halving of buildCost is skipped.
    /// </summary>
    public List<Resource> removalGain;

    [Header("Custom Action")] public WorkAction CustomAction;

    [Header("Task Effect")] public bool TaskBelowBuildings;
    /// <summary>
    /// Any value other than Nothing makes this definition a task. That excludes it from pip
    /// dwellings, applies the task rules in CanBuildOn and sets its build worker to
    /// WorkerDefinition.
    /// </summary>
    public TaskEffectType taskEffectType;
    public bool isPavement;
    public bool isFakeForAction;
    /// <summary>
    /// For ChangeTerrain tasks, CanBuildOn refuses a terrain that already has this definition, so a
    /// task never targets the state it would create.
    /// </summary>
    public TerrainDefinition taskEffectTerrainDefinition;
    public TerrainDefinition taskEffectTerrainDefinition2;
    /// <summary>
    /// Read only by CanProduceResourceTypeAsTask. Items are matched by resource type ID, and a null
    /// list means the building produces nothing as a task.
    /// </summary>
    public List<Resource> taskEndOutput;

    [Header("Expedition")] public TerrainDefinition expeditionTerrain;

    [Header("Parameters")] public bool unique;
    public bool canBeInWorld;
    public bool canBeStartFood;
    public bool ignoreParametericBonuses;
    public bool autoChangeExchanges;

    /// <summary>
    /// These filters decide which pips can live here (SupportsDweller), the class shown as output
    /// for class dwellings, and, in order vip, job, race, the fallback worker definition.
    /// </summary>
    [Header("Dwellings")] public PipSelectionFilters SpecificPipFilters;
    public CreatureDefinition spawnedCreatureDefinition;
    public string specialCreatureActionKey;

    public override bool EncounteredWhenUnlocked => false;
    public override bool KnownWhenUnlocked => false;

    /// <summary>
    /// tierSlotIndex is split into research sections of 14 slots by ResearchSectionIndex and
    /// ResearchSectionTierIndex.
    /// </summary>
    [Header("Research")] public int tierIndex;
    public int tierSlotIndex;
    public string alternativeToStr;
    public BuildingDefinition alternativeTo;
    /// <summary>
    /// Used by GetAllPrerequisites only when the building is neither an upgrade nor an alternative
    /// to another building.
    /// </summary>
    public List<BuildingDefinitionSwitch> prerequisiteSwitches;
    /// <summary>
    /// upgradingFrom and the buildings found through upgradingFromTag together form the predecessor
    /// list built by GetUpgradingFromDefs. Any predecessor makes this definition an upgrade.
    /// </summary>
    public BuildingDefinition upgradingFrom;
    public string upgradingFromTag;
    public enum ResearchUsage {
        Always,
        Initial,
        Alternate,
        Bonus,
        Hidden,
        Auto,
    }
    public ResearchUsage researchUsage;
    public string researchUsageTag;
    public string researchUsageGroupId;
    public int researchUsageGroupIdSlot;
    public bool hiddenInTree;
    public bool elderExclusive;
    public bool elderExclusiveNoRandom;
    /// <summary>
    /// A null value makes ExclusiveToThisElder and ExclusiveToOtherElder both true whenever the
    /// exclusive condition holds. A set value lets only one of them be true for the current elder.
    /// </summary>
    public ElderDefinition exclusiveToElder;

    /// <summary>
    /// Cache for GetUpgradingFromDefs. detectedUpgrades tells whether the list is final, and
    /// InitialiseData clears it.
    /// </summary>
    private List<BuildingDefinition> _upgradingFromDefs;
    private bool detectedUpgrades;

    /// <summary>
    /// Cache for the transitive upgrade chain. It holds this definition and all its predecessors
    /// once detectedUpgradesChain is true.
    /// </summary>
    private HashSet<BuildingDefinition> _upgradingFromDefsChain;
    private bool detectedUpgradesChain;

    [Header("Terrain")] public int propsCleanupThreshold;

    /// <summary>
    /// Supplies research points through GetNeededResearchPoints, except for upgrades when
    /// ShowUpgradesOnSameSlot is on.
    /// </summary>
    [HideInInspector] public ResearchTier tier;
    [Header("Resources")] public int ResourceCap;
    public bool SkipOutputFix;
    /// <summary>
    /// infoExchanges are used only when a caller asks for the view (forView). resourceExchanges
    /// drive real production. Both pass through GenerateAvailableResourceExchanges before use.
    /// </summary>
    public List<ResourceExchange> infoExchanges;
    public List<ResourceExchange> resourceExchanges;
    public List<Resource> nonConsumableResources;

    /// <summary>
    /// Both containers are null until InitialiseData runs. NAvailableResourceExchanges checks for
    /// that and reports 0, while NAvailableResourcesExchanges_View calls InitialiseData itself when
    /// the info list is missing.
    /// </summary>
    public LazyContainer<List<ResourceExchange>> AvailableResourceExchangesList;
    LazyContainer<List<ResourceExchange>> AvailableInfoExchangesList;

    public ProductionType productionType;
    public BuildableOnTerrain_BuildingTrait buildableTrait;
    /// <summary>
    /// The traits list is copied into an array once by DefaultTraits. Edits made afterwards are not
    /// seen until CleanupTraits unsets that array.
    /// </summary>
    public List<BuildingTrait> traits;
    public bool makesTerrainWalkable;

    [Header("Visuals")] public Vector2 OccupiedRect;
    public bool OccupiedRectForcedMiddle;
    public int lightStrength;
    public bool AffectedByWind;
    public GameObject ActiveFX;

    /// <summary>
    /// When set, every exchange generation is logged as an error with its count, so the output
    /// stands out in the console.
    /// </summary>
    public static bool DEBUG_GENERATED_EXCHANGES = false;
    /// <summary>
    /// Rebuilds all per-run derived data. The exchange generators are wrapped in lazy containers,
    /// and the upgrade caches are reset and then filled eagerly.
    /// </summary>
    public override void InitialiseData() {
        AvailableResourceExchangesList =
            new LazyContainer<List<ResourceExchange>>(() => {
                // ToList runs the iterator fully, so the container holds a fixed list until the
                // next Reinit.
                var l = GenerateAvailableResourceExchanges(resourceExchanges).ToList();
                if (DEBUG_GENERATED_EXCHANGES)
                    Debug.LogError($"Generated resource exchanges for {name}: {l.Count}");
                return l;
            });
        AvailableInfoExchangesList = new LazyContainer<List<ResourceExchange>>(() => {
            var l = GenerateAvailableResourceExchanges(infoExchanges).ToList();
            if (DEBUG_GENERATED_EXCHANGES)
                Debug.LogError($"Generated info exchanges for {name}: {l.Count}");
            return l;
        });

        // The flags are reset before GetUpgradingFromDefs is called, because that method returns
        // its cached list as long as detectedUpgrades is true.
        detectedUpgrades = false;
        detectedUpgradesChain = false;
        _upgradingFromDefs = new List<BuildingDefinition>();
        _upgradingFromDefsChain = new HashSet<BuildingDefinition>();
        // The list assigned above is replaced here, since GetUpgradingFromDefs builds its own
        // list. This call needs Game.I or a BuildingsHandler in the scene to resolve tag-based
        // predecessors.
        GetUpgradingFromDefs();
    }

    /// <summary>
    /// Records the unlock in this definition's save data and then rebuilds the exchange lists. A
    /// freshly created SaveData has four flags, so only IDs 0 to 3 fit in it.
    /// </summary>
    public void UnlockExchange(int exchangeSequentialID) {
        AdditionalData().unlockedExchanges[exchangeSequentialID] = true;
        RegenerateAvailableExchanges();
    }

    /// <summary>
    /// Both output caches refill only when they are empty, so they are cleared here. Otherwise they
    /// would keep returning the outputs of the old exchange lists. producedTypesCache is not
    /// touched; StartSharedStatusChange controls it.
    /// </summary>
    public void RegenerateAvailableExchanges() {
        AvailableResourceExchangesList.Reinit();
        AvailableInfoExchangesList.Reinit();
        outputsFromAllExchangesCache.Clear();
        outputsFromAllInfoExchangesCache.Clear();
    }

    public override GameDefinitionType DefType => GameDefinitionType.BuildingDefinition;

    /// <summary>
    /// The order of checks decides ties. A life dwelling wins over everything else, then tasks,
    /// then buildings with no available exchanges count as Utility. For example, a non-task
    /// building with one exchange is Production.
    /// </summary>
    public BuildingFamily Family {
        get {
            if (IsLifeDwelling()) return BuildingFamily.Dwelling;
            if (IsTask()) return BuildingFamily.Task;
            if (!HasExchanges) return BuildingFamily.Utility;
            return BuildingFamily.Production;
        }
    }

    public BuildingSpecialCategory SpecialCategory {
        get {
            if (IsPlanted) return BuildingSpecialCategory.Plant;
            return BuildingSpecialCategory.None;
        }
    }

    public override Sprite SpecificIcon {
        get {
            if (buildingType2 == BuildingType2.Tasks_Pavementing && mainSprite != null)
                return mainSprite;

            return SpritesHandler.GetBuildingTypeSprite(buildingType2);
        }
    }

    /// <summary>
    /// Only pip dwellings that have a class definition override their output icon. They show that
    /// class's specific definition instead of the exchange outputs.
    /// </summary>
    public GameElementDefinition OutputIconOverride {
        get {
            if (!IsPipDwelling()) return null;
            if (!IsClassBuilding()) return null;
            return SpecificPipFilters.SpecificDefinition;
        }
    }

    public GameElementDefinition OutputOverrideDefinition {
        get {
            if (!IsPipDwelling()) return null;
            if (!IsClassBuilding()) return null;
            return SpecificPipFilters.SpecificDefinition;
        }
    }

    /// <summary>
    /// A class dwelling's override comes first. Otherwise, when any info exchange is defined, the
    /// display outputs are used instead of the real ones. Types are de-duplicated, so two exchanges
    /// that both output the same resource yield it once.
    /// </summary>
    public IEnumerable<GameElementDefinition> AllOutputDefinitions {
        get {
            if (OutputOverrideDefinition.NotNull()) {
                return new List<GameElementDefinition>() { OutputOverrideDefinition };
            }

            if (HasInfoExchange) {
                return GetOutputsFromAllInfoExchanges().Select(x => x.type).Distinct();
            }

            return GetOutputsFromAllExchanges().Select(x => x.type).Distinct();
        }
    }

    public override bool LockedButVisible => true;

    /// <summary>
    /// True while an unlocking mechanic exists whose unique version is not yet available.
    /// </summary>
    public bool UpcomingInFuture =>
        UnlockingMechanic != null &&
        !UnlockingMechanic.IsUniqueVersionAvailable();

    public bool IsTask() {
        return taskEffectType != TaskEffectType.Nothing;
    }

    /// <summary>
    /// Tasks never count as pip dwellings, even with a dwelling type. Five buildingType2 values
    /// qualify, including Dwelling_Center.
    /// </summary>
    public bool IsPipDwelling() {
        if (IsTask()) return false;
        return buildingType2 == BuildingType2.Dwelling_PipsMiddle || buildingType2 == BuildingType2.Dwelling_PipsBasic
               || buildingType2 == BuildingType2.Dwelling_PipsNoble
               || buildingType2 == BuildingType2.Dwelling_PipsPoor || buildingType2 == BuildingType2.Dwelling_Center;
    }

    public bool IsLifeDwelling() {
        return IsPipDwelling() || IsAnimalDwelling();
    }

    public bool IsAnimalDwelling() {
        return buildingType2 == BuildingType2.Dwelling_Animal;
    }

    public bool IsDwelling() {
        return IsLifeDwelling();
    }

    public bool IsForElder() {
        return workerType == WorkerType.Elder;
    }

    /// <summary>
    /// Resolves the representative worker in a fixed priority: the current elder for elder
    /// buildings, then a profession or VIP job, then the pip filters' vip, job and race, and
    /// finally the handyman job as the default.
    /// </summary>
    public GameElementDefinition WorkerDefinition {
        get {
            if (IsForElder()) {
                return Game.I.elderDefinitionHandler.GetCurrentElderDefinition();
            }

            if (IsProfessional)
                return jobDefinition;
            if (jobDefinition != null && jobDefinition.jobDefType == JobDefinition.JobDefinitionType.VIP)
                return jobDefinition;

            if (SpecificPipFilters.vipDefinition.NotNull())
                return SpecificPipFilters.vipDefinition;
            if (SpecificPipFilters.jobDefinition.NotNull())
                return SpecificPipFilters.jobDefinition;
            if (SpecificPipFilters.raceDefinition.NotNull())
                return SpecificPipFilters.raceDefinition;
            return Game.I.pipsHandler.handymanJobDefinition;
        }
    }

    /// <summary>
    /// Halves the configured speed: the default 1 gives 0.5.
    /// </summary>
    public float ActualTickSpeed => DefaultTickSpeed * 0.5f;

    public float DefaultTickSpeed = 1f;
    public int Hitpoints = 1;

    public int nBuildingStages = 3;

    [Header("Workers")] public int neededWorkersMin = 1;
    public int neededWorkersMax = 1;
    public bool autoSpawnsChildren = true;

    public Sprite MainSprite => mainSprite;

    [Header("Flags & Traits")] public bool flagEnterable = true;
    public bool flagWalkable = true;
    public Vector2 smokePosition = new(0, 0);
    public int smokeRate = 1;
    public Gradient smokeGradient = new();

    /// <summary>
    /// NotNull is used rather than a plain null check. A job counts only if it is marked as a
    /// profession.
    /// </summary>
    public bool IsProfessional => jobDefinition.NotNull() && jobDefinition.IsProfession;

    public bool CanBeProfessionalHere(Pipo worker) {
        return IsProfessional && worker.jobDefinition == jobDefinition;
    }

    /// <summary>
    /// Trait modifiers add to the base. For example, a base distance of 3 with a +1 RoadModifier
    /// trait gives 4.
    /// </summary>
    public int ActualRoadDistance => RoadDistance + this.ValueFromTraits<RoadModifier_BuildingTrait>();
    public int ActualRoadDistanceWater => RoadDistanceWater + this.ValueFromTraits<RoadModifier_BuildingTrait>();

    /// <summary>
    /// Subtracts the global speed-up and build-time traits from the stage count, floors the result
    /// and keeps at least one stage. For example, 3 stages minus 1 minus 0 gives 2, while 3 minus 2
    /// minus 2 gives 1, not −1.
    /// </summary>
    public int MaxBuildingStages =>
        Mathf.Max(1, Mathf.FloorToInt(nBuildingStages - PConfig.I.SpeedUpBuildActions.Get() -
                                      this.ValueFromTraits<BuildTime_BuildingTrait>()));

    /// <summary>
    /// Returns 0 when no exchanges are available. An out-of-range ID is logged and treated as
    /// exchange 0 rather than throwing.
    /// </summary>
    public int MaxProductionStages(int exchangeID) {
        if (NAvailableResourceExchanges == 0) return 0;
        if (exchangeID >= AvailableResourceExchangesList.Item.Count) {
            Debug.LogError(
                $"{name}: Required exchange {exchangeID} but we have at most {AvailableResourceExchangesList.Item.Count}. Forcing to 0.");
            exchangeID = 0;
        }

        return AvailableResourceExchangesList.Item[exchangeID].nProductionStages;
    }

    /// <summary>
    /// Uses the display exchanges when info exchanges exist, and otherwise defers to
    /// MaxProductionStages with the same out-of-range fallback to 0.
    /// </summary>
    public int MaxProductionStages_View(int exchangeID) {
        if (NAvailableResourcesExchanges_View == 0) return 0;
        if (!HasInfoExchange) return MaxProductionStages(exchangeID);
        if (exchangeID >= AvailableInfoExchangesList.Item.Count) {
            Debug.LogError(
                $"{name}: Required exchange {exchangeID} but we have at most {AvailableInfoExchangesList.Item.Count}. Forcing to 0.");
            exchangeID = 0;
        }

        return AvailableInfoExchangesList.Item[exchangeID].nProductionStages;
    }

    /// <summary>
    /// Reads the raw, unfiltered first exchange's first input, not the generated list, so it needs
    /// at least one exchange with at least one input. CropSizeIncrease traits add to that maximum.
    /// </summary>
    public int DepletionCap => resourceExchanges[0].inputResources[0].max + this.ValueFromTraits<CropSizeIncrease_BuildingTrait>();
    
    public bool IsSelfDepleting => IsPlanted;
    public bool AutoRuinsOnDepletion => buildingType2 == BuildingType2.Food_Field;
    public bool AutoRefillsAtSeasons => buildingType2 == BuildingType2.Food_Fruits;
    public bool BuildsAutonomously => IsPlanted;

    public WorkAction BuildAction => IsPlanted ? WorkAction.Plant : WorkAction.Build;

    /// <summary>
    /// Planted buildings grow by themselves and request no builder. Everything else needs exactly
    /// one.
    /// </summary>
    public int BuildWorkersNumber => BuildsAutonomously ? 0 : 1;

    /// <summary>
    /// Tasks are built by their own worker definition. Every other building is built by the
    /// handyman job.
    /// </summary>
    public GameElementDefinition BuildWorkerDef =>
        IsTask() ? WorkerDefinition : Game.I.pipsHandler.handymanJobDefinition;
    /// <summary>
    /// A new ActionCost is created on each read. It shares the buildCost list rather than copying
    /// it.
    /// </summary>
    public ActionCost BuildCost => new() { Resources = buildCost, Turns = MaxBuildingStages };

    public bool TaskAddsTerrain =>
        taskEffectType == TaskEffectType.ChangeTerrain || taskEffectType == TaskEffectType.TransformTerrain;

    public bool SupportsDweller(Pipo p) {
        // targetEverybody is passed as true. The filter logic itself lives in PipSelectionFilters.
        return SpecificPipFilters.MatchesFilter(p, targetEverybody: true);
    }

    /// <summary>
    /// Adds this definition and every definition it upgrades from, transitively, into list, then
    /// records the result in the chain cache. For example, if C upgrades from B and B from A, C's
    /// chain is {A, B, C}. The flag is set only after recursing, so the upgrade relation must have
    /// no cycles.
    /// </summary>
    public void RecursiveGetWholeUpgradeChain(HashSet<BuildingDefinition> list) {
        if (detectedUpgradesChain) {
            list.UnionWith(_upgradingFromDefsChain);
        }

        if (IsAnUpgrade()) {
            var prev = GetUpgradingFromDefs();
            for (int i = 0; i < prev.Count; i++) {
                // Each predecessor fills a fresh set, which is then merged. That way a
                // predecessor's own cache receives only its own chain, not the caller's set.
                var sub = new HashSet<BuildingDefinition>();
                prev[i].RecursiveGetWholeUpgradeChain(sub);
                list.UnionWith(sub);
            }
        }

        list.Add(this);
        _upgradingFromDefsChain.UnionWith(list);
        detectedUpgradesChain = true;
    }

    /// <summary>
    /// Returns the cached set itself once computed, so callers must not modify it. On the first
    /// call it computes into a new set, which also fills the cache.
    /// </summary>
    public HashSet<BuildingDefinition> RecursiveGetWholeUpgradeChain_Fast() {
        if (detectedUpgradesChain)
            return _upgradingFromDefsChain;
        var set = new HashSet<BuildingDefinition>();
        RecursiveGetWholeUpgradeChain(set);
        return set;
    }

    /// <summary>
    /// Computed once and cached until InitialiseData resets the flag. If no BuildingsHandler is
    /// found, the tag lookup is skipped and the cached list keeps only upgradingFrom until the next
    /// reset.
    /// </summary>
    public List<BuildingDefinition> GetUpgradingFromDefs() {
        if (detectedUpgrades)
            return _upgradingFromDefs;
        // Falls back to a scene search when Game.I is not set, so this also works while
        // definitions are initialised outside a running game.
        var buildingsHandler = !Game.I.IsNull() ? Game.I.buildingsHandler : FindObjectOfType<BuildingsHandler>();
        detectedUpgrades = true;
        _upgradingFromDefs = new List<BuildingDefinition>();
        if (upgradingFrom.NotNull())
            _upgradingFromDefs.Add(upgradingFrom);
        if (upgradingFromTag.Exists() && buildingsHandler != null) {
            var defs = buildingsHandler.GetDefinitionsOfTag(upgradingFromTag);
            for (int i = 0; i < defs.Count; i++) {
                var def = defs[i];
                _upgradingFromDefs.Add(def);
            }
        }

        return _upgradingFromDefs;
    }

    /// <summary>
    /// Type IDs that can be produced, filled by CanProduceResourceType while a shared status change
    /// is active.
    /// </summary>
    [NonSerialized] public List<int> producedTypesCache = new();
    [NonSerialized] List<Resource> outputsFromAllExchangesCache = new();
    [NonSerialized] List<Resource> outputsFromAllInfoExchangesCache = new();
    /// <summary>
    /// A shared empty array returned by OutputResources when there are no exchanges, so that case
    /// allocates nothing.
    /// </summary>
    static readonly Resource[] noResources = new Resource[0];

    /// <summary>
    /// Initialised once from Building.DEBUG_ABANDONED. When on, GetOutputResourcesValue logs every
    /// step that changes the output value.
    /// </summary>
    public static bool DEBUG_OUT_RESOURCE_COMPOSITION = Building.DEBUG_ABANDONED;

    /// <summary>
    /// For the view with info exchanges, an out-of-range ID silently becomes 0. Otherwise a
    /// building without exchanges gets a new empty array, and an out-of-range ID is logged and
    /// becomes 0.
    /// </summary>
    public Resource[] InputResources(int exchangeId, bool forView = false) {
        if (forView && HasInfoExchange) {
            if (AvailableInfoExchangesList.Item.Count <= exchangeId)
                exchangeId = 0;
            return AvailableInfoExchangesList.Item[exchangeId].inputResources;
        }

        if (NAvailableResourceExchanges == 0)
            return new Resource[0];
        if (exchangeId >= AvailableResourceExchangesList.Item.Count) {
            Debug.LogError("ERROR");
            exchangeId = 0;
        }
        return AvailableResourceExchangesList.Item[exchangeId].inputResources;
    }

    /// <summary>
    /// Unlike InputResources, this does not clamp exchangeId, so an out-of-range ID throws. Only
    /// the no-exchanges case is guarded, by returning the shared empty array.
    /// </summary>
    public Resource[] OutputResources(int exchangeId = 0, bool forView = false) {
        if (forView && HasInfoExchange)
            return AvailableInfoExchangesList.Item[exchangeId].outputResources;
        if (NAvailableResourceExchanges == 0)
            return noResources;
        return AvailableResourceExchangesList.Item[exchangeId].outputResources;
    }

    public int ActualResourceCap => ResourceCap;

    /// <summary>
    /// Iterator run when a lazy container is filled. It keeps a defined exchange only if every
    /// input and output type matches the active expansions, then appends the exchanges exploded
    /// from each AddedExchange trait. Defined exchanges therefore always take the lower indices.
    /// </summary>
    IEnumerable<ResourceExchange> GenerateAvailableResourceExchanges(List<ResourceExchange> exchanges) {
        if (DEBUG_GENERATED_EXCHANGES)
            Debug.LogError("Generating exchanges for " + name);
        
        for (int iExchange = 0; iExchange < exchanges.Count; iExchange++) {
            var ex = exchanges[iExchange];
            bool allInputsMatched = true;
            foreach (var res in ex.inputResources) {
                // One resource outside the active expansions rejects the whole exchange, because
                // the break stops further checks and the exchange is not yielded.
                if (!res.type.MatchesExpansions) {
                    allInputsMatched = false;
                    break;
                }
            }

            bool allOutputsMatched = true;
            foreach (var res in ex.outputResources) {
                if (!res.type.MatchesExpansions) {
                    allOutputsMatched = false;
                    break;
                }
            }

            if (allInputsMatched && allOutputsMatched)
                yield return ex;
        }

        // Trait-added exchanges bypass the expansion filter. They are yielded as the trait
        // produces them.
        if (HasDynTraits) {
            for (int iExchange = 0; iExchange < DynamicTraits.Pairs.Count; iExchange++) {
                var dynPair = DynamicTraits.Pairs[iExchange];
                var trait = dynPair.ptr.trait;
                if (trait is AddedExchange_BuildingTrait tr) {
                    foreach (var ex in tr.ActualExchangesExploded(dynPair.ptr.parameters)) {
                        yield return ex;
                        if (DEBUG_GENERATED_EXCHANGES)
                            Debug.LogError("ADDED NEW ACTUAL EXCHANGE FROM " + tr.name + " to " + this.name);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns removalGain when it is set. Otherwise each build cost is halved and rounded up, for
    /// example 5 becomes 3, or refunded in full when the Dismantle_Free global trait is active.
    /// Each resource is filled to its new maximum, and a new list is built on every read.
    /// </summary>
    public List<Resource> DismantlingResources {
        get {
            if (ListUtilities.HasElements(removalGain))
                return removalGain;

            float divisor = 2;
            if (GTH.HasGlobalTrait(ParametericLogicID.Dismantle_Free))
                divisor = 1; // dismantle is free to avoid split between character duty and trait logic
            var res = new List<Resource>();
            for (var i = 0; i < buildCost.Count; i++) {
                Resource r = buildCost[i];
                var rg = new Resource { type = r.type };
                // The division is done in float so that CeilToInt rounds odd amounts up: 1 becomes
                // 1 and 3 becomes 2.
                rg.SetMax(Mathf.CeilToInt(r.max / divisor));
                rg.SetToMaximum();
                res.Add(rg);
            }

            return res;
        }
    }

    public ActionCost DismantlingCost => new() { Resources = DismantlingResources, Turns = 1 };

    /// <summary>
    /// Same halving as the computed dismantling refund, but removalGain is never consulted here, so
    /// repairs always derive from buildCost.
    /// </summary>
    public List<Resource> RepairingResources {
        get {
            float divisor = 2;
            if (GTH.HasGlobalTrait(ParametericLogicID.Dismantle_Free))
                divisor = 1; // dismantle is free to avoid split between character duty and trait logic
            var res = new List<Resource>();
            for (var i = 0; i < buildCost.Count; i++) {
                Resource r = buildCost[i];
                var rg = new Resource { type = r.type };
                rg.SetMax(Mathf.CeilToInt(r.max / divisor));
                rg.SetToMaximum();
                res.Add(rg);
            }

            return res;
        }
    }


    protected override string TextSuffix => "b_";

    /// <summary>
    /// Clears earlier highlights, shows the buildable trait and then each trait in AllTraits order.
    /// It stops at the first trait that says it hides the rest. Road posts also mark the
    /// surrounding cells they can reach.
    /// </summary>
    public void ShowTraitsOnMap(MapTerrain startingTerrain) {
        Game.I.BuildingPlacementHandler.ClearAllInnerTraits();
        startingTerrain.ClearBuildingTraits();
        buildableTrait.ShowTraitOnMap(startingTerrain);

        if (AllTraits.isSet) {
            for (int i = 0; i < AllTraits.r.Count; i++) {
                var kw = AllTraits.r[i];
                ((BuildingTrait)kw.trait).ShowTraitOnMap(startingTerrain);
                if (((BuildingTrait)kw.trait).StopOtherTraitsFromShowing(startingTerrain))
                    break;
            }
        }

        if (IsRoadPost) {
            var neighbours =
                Game.I.grid.GetNeighboursNewList(startingTerrain.cell, ActualRoadDistance);
            foreach (var c in neighbours) {
                var terrain = Game.I.mapController.GetTerrain(c);
                // Each neighbour within ActualRoadDistance that a road can reach is highlighted.
                if (Game.I.BuildingPlacementHandler.CanBeReachedWithRoad(out var data, terrain, startingTerrain,
                        ActualRoadDistance)) {
                    // A cell is marked Good during the first placement, when no post serves it, or
                    // when this terrain is the only post reaching it. Cells already served by
                    // another post are tinted white instead.
                    if (Game.I.isPerformingFirstPlacement ||
                        data?.postTerrain == null || (data?.postTerrain == startingTerrain && data?.nReachedPosts == 1))
                        terrain.SetGoodness(TerrainSelectionState.Good);
                    else
                        terrain.SetGoodnessCustomColor(ColorHelper.White);
                }
            }
        }
    }

    /// <summary>
    /// Checks the placement rules in order: the cheat bypass, the buildable trait's terrain test,
    /// the task restrictions, then every trait's own test. The first failure makes the result
    /// false.
    /// </summary>
    public bool CanBuildOn(MapTerrain t, bool ignorePavements = false) {
        bool CanBuild(ParameterizedTrait ptr) {
            // A null trait entry is allowed rather than blocking placement, and it logs a warning
            // naming this definition.
            if (ptr == null) {
                Debug.LogWarning($"Building definition {this} has a null trait!");
                return true;
            }

            // With ignorePavements, the buildable trait's check is skipped so that a pavement can
            // be placed afterwards.
            if (ignorePavements && ptr.trait == buildableTrait) return true;
            return ptr.CanBuildOn(t);
        }

        // The cheat does not apply while loading, so saved placements are still checked against
        // the real rules.
        if (TConfig.I.CheatBuildAnywhere && !Game.I.IsCurrentlyLoading)
            return true;
        // Precedence makes this (IsTask() || ignorePavements) ? … : …, so tasks always use the
        // pavement-ignoring check.
        bool canBuildOverall = IsTask() || ignorePavements ? buildableTrait.CanBuildOn_IgnorePavements(t) : buildableTrait.CanBuildOn(t);
        if (!canBuildOverall)
            return false;
        // A terrain that already holds a task building blocks another task unless that building is
        // still in Planning. Outer terrains never take tasks.
        if (IsTask() && t.HasTaskBuilding() && !t.Building.IsState(BuildingState.Planning))
            return false;
        if (IsTask() && t.Definition.outer)
            return false;
        if (IsTask() && taskEffectType == TaskEffectType.ChangeTerrain &&
            t.HasDefinition(taskEffectTerrainDefinition))
            return false;

        bool res = true;
        if (!CanBuild(buildableTrait.DefaultParameterized)) res = false;
        if (res) {
            for (int i = 0; i < AllTraits.r.Count; i++) {
                var kw = AllTraits.r[i];
                if (!CanBuild(kw)) {
                    res = false;
                    break;
                }
            }
        }

        return res;
    }

    public static bool ZERO_PRODUCTION_MEANS_NO_FULFILLED_REQUIREMENTS = false;
    
    /// <summary>
    /// Returns the yield of one output resource of one exchange on a terrain. The base maximum is
    /// passed in turn through building traits, global building traits, elder affinity and clump
    /// traits, and then the parametric bonus. Any failed required trait returns 0 and records the
    /// blamed trait in traitForError.
    /// </summary>
    public float GetOutputResourcesValue(MapTerrain terrain, out bool fulfillsRequirements, int exchangeId = 0,
        int sequentialResourceId = 0, bool checkDynamicBoons = false, bool checkBuildableOnly = false,
        bool ignorePavements = false, Building specificBuilding = null) {
        fulfillsRequirements = false;
        
        // With the cheat on, the early zero returns below leave fulfillsRequirements true, because
        // nothing resets it on those paths.
        if (TConfig.I.CheatTraitsFulfilled)
            fulfillsRequirements = true;
        // A sequentialResourceId beyond the exchange's outputs leaves outType null and the base at
        // 0, so only traits can add output.
        bool hasOutput = HasAnyOutputResources() && sequentialResourceId < OutputResources(exchangeId).Length;

        ResourceType outType = null;
        float currentOutputValue = 0;

        if (hasOutput) {
            var outputRes = OutputResources(exchangeId)[sequentialResourceId];
            outType = outputRes.type;
            currentOutputValue = outputRes.max;
        }


        if (ignorePavements && !buildableTrait.CanBuildOn_IgnorePavements(terrain)) {
            traitForError = buildableTrait.DefaultParameterized;
            if (DEBUG_OUT_RESOURCE_COMPOSITION)
                Cat.Debug.Log($"{name} produces 0 {outType.name} due to 'ignorePavements' as buildable trait is " +
                              traitForError.GetPrettyName());
            return 0;
        }

        if (!CanBuildOn(terrain, ignorePavements)) {
            traitForError = buildableTrait.DefaultParameterized;
            if (DEBUG_OUT_RESOURCE_COMPOSITION)
                Cat.Debug.Log($"{name} produces 0 {outType.name} as buildable trait is " + traitForError.GetPrettyName());
            return 0;
        }

        if (DEBUG_OUT_RESOURCE_COMPOSITION)
            Cat.Debug.Log($"{name} out base is {currentOutputValue} ");

        // Burial and prison buildings add a per-occupant amount from their first ProducesX trait.
        // For example, a base of 0 with 3 placed inside and a ValueDyn of 2 gives 6. Such a
        // building must have a ProducesX trait, or the null-forgiving access throws.
        if (HasCreaturesInsideAsX && specificBuilding != null) {
            ParameterizedTrait pToProduceX = null;
            foreach (var p in AllTraits.r) {
                if (p.trait is ProducesX_BuildingTrait) {
                    pToProduceX = p;
                    break;
                }
            }

            var before = currentOutputValue;
            currentOutputValue += specificBuilding.NPlacedInside * pToProduceX!.ValueDyn;
            if (DEBUG_OUT_RESOURCE_COMPOSITION && before != currentOutputValue)
                Cat.Debug.Log(
                    $"{name} out from {before} to {currentOutputValue} due to Produces {pToProduceX.ValueDyn}X for {specificBuilding.NPlacedInside}");
        }

        bool anyActualPositiveGoodnessTraitFulfilled = false;
        bool anyActualPositiveGoodnessTraitWorking = false;
        for (int i = 0; i < AllTraits.r.Count; i++) {
            var kw = AllTraits.r[i];
            
            var before = currentOutputValue;
            // Each trait receives the value left by the previous one, so the order of AllTraits
            // matters when traits mix adding and scaling.
            currentOutputValue = kw.GetOutputResourcesValue(outType, currentOutputValue, this, terrain, out var fulfill);
            if (DEBUG_OUT_RESOURCE_COMPOSITION && before != currentOutputValue)
                Cat.Debug.Log(
                    $"{name} out from {before} to {currentOutputValue} due to trait {kw.trait.name}");
            // Required traits, and depleting affinity traits, decide whether there is any output.
            // A failed depleting trait restores the value it had before and is only noted. Any
            // other failed required trait ends the calculation with 0.
            if (kw.RequiredForAnyOutputAtAll(checkBuildableOnly) || (kw.trait is AffinityTerrain_BuildingTrait affinity && affinity.IsType_Depleting())) {
                if (fulfill) {
                    anyActualPositiveGoodnessTraitFulfilled = true;
                } else {
                    traitForError = kw;
                    if (kw.trait is AffinityTerrain_BuildingTrait depletingTrait && depletingTrait.IsType_Depleting()) {
                        anyActualPositiveGoodnessTraitWorking = true;
                        currentOutputValue = before;
                    } else {
                        return 0;
                    }
                }
            }
        }

        // If a depleting trait failed and no required trait was fulfilled, the yield is 0. For
        // example, a lone failing depleting affinity yields 0, but it passes if another required
        // trait was met.
        if (anyActualPositiveGoodnessTraitWorking && !anyActualPositiveGoodnessTraitFulfilled)
            return 0;
        
        if (checkDynamicBoons && outType != null) {
            //dynamic boons from traits are always applied
            //being GTH traits they are just applied to all resources
            var before = currentOutputValue;

            currentOutputValue = outType.FilterOutputValue(currentOutputValue);
            if (DEBUG_OUT_RESOURCE_COMPOSITION && before != currentOutputValue)
                Cat.Debug.Log(
                    $"{name} out from {before} to {currentOutputValue} due to dynamic boons on the resource");
        }
        
        // Global traits are filtered to building traits. Each can both change the value and veto
        // output when it is required and unmet.
        for (var i = 0; i < GlobalTraits.Count; i++) {
            ParameterizedTrait kw = GlobalTraits[i];
            if (kw.trait is BuildingTrait) {
                
                var before = currentOutputValue;
                currentOutputValue =
                    kw.GetOutputResourcesValue(outType, currentOutputValue, this, terrain, out var fulfill);
                if (DEBUG_OUT_RESOURCE_COMPOSITION && before != currentOutputValue)
                    Cat.Debug.Log(
                        $"{name} out from {before} to {currentOutputValue} due to global trait {kw.trait.name}");
                if (kw.RequiredForAnyOutputAtAll(checkBuildableOnly) && !fulfill) {
                    traitForError = kw;
                    return 0;
                }
            }
        }
        
        // Affinity and clump traits of the current elder come next. They use their default
        // parameters and follow the same veto rule as the other traits.
        foreach (var trait in Game.I.elderDefinitionHandler.GetTraitsFast<AffinityTerrain_BuildingTrait>()) {
            var kw = trait.DefaultParameterized;
            var before = currentOutputValue;
            currentOutputValue =
                kw.GetOutputResourcesValue(outType, currentOutputValue, this, terrain, out var fulfill);
            if (DEBUG_OUT_RESOURCE_COMPOSITION && before != currentOutputValue)
                Cat.Debug.Log(
                    $"{name} out from {before} to {currentOutputValue} due to elder trait " + kw.trait.name);
            if (kw.RequiredForAnyOutputAtAll(checkBuildableOnly) && !fulfill)
            {
                traitForError = kw;
                return 0;
            }
        }

        foreach (var trait in Game.I.elderDefinitionHandler.GetTraitsFast<ClumpBonus_BuildingTrait>()) {
            var kw = trait.DefaultParameterized;
            var before = currentOutputValue;
            currentOutputValue =
                kw.GetOutputResourcesValue(outType, currentOutputValue, this, terrain, out var fulfill);
            if (DEBUG_OUT_RESOURCE_COMPOSITION && before != currentOutputValue)
                Cat.Debug.Log(
                    $"{name} out from {before} to {currentOutputValue} due to elder trait " + kw.trait.name);
            if (kw.RequiredForAnyOutputAtAll(checkBuildableOnly) && !fulfill) {
                traitForError = kw;
                return 0;
            }
        }

        // GConfig picks the combining rule. For example, a value of 4 with a bonus of 1.5 gives 6
        // as a multiplier or 5.5 as an addition. Skipped when there is no output type.
        if (outType != null) {
            var before = currentOutputValue;
            if (GConfig.I.bonusesAreMultipliers)
                currentOutputValue *= SharedTerrainLogic.GetParametricBonus(terrain, this, outType);
            else
                currentOutputValue += SharedTerrainLogic.GetParametricBonus(terrain, this, outType);

            if (DEBUG_OUT_RESOURCE_COMPOSITION && before != currentOutputValue)
                Cat.Debug.Log(
                    $"{name} out from {before} to {currentOutputValue} due to parameteric bonus");
        }

        
        // A zero yield counts as unfulfilled while the tutorial is on. With the static flag set,
        // it also counts as unfulfilled for any building that has an output.
        fulfillsRequirements = true;
        if (currentOutputValue == 0 && Game.I.tutorialController.IsEnabled())
            fulfillsRequirements = false;
        if(hasOutput && ZERO_PRODUCTION_MEANS_NO_FULFILLED_REQUIREMENTS)
            if(currentOutputValue == 0)
                fulfillsRequirements = false;
        return currentOutputValue;
    }

    /// <summary>
    /// Set on each zero-returning path of GetOutputResourcesValue and never cleared on success, so
    /// it only describes the most recent call that returned 0.
    /// </summary>
    [NonSerialized] public ParameterizedTrait traitForError;

    /// <summary>
    /// True when the given exchange has at least one defined input. The null check is made on
    /// exchange 0's inputs, whatever exchangeId is.
    /// </summary>
    public bool HasInputResources(int exchangeId) {
        if (InputResources(0) == null) return false;
        foreach (Resource r in InputResources(exchangeId)) {
            if (r.IsDefined())
                return true;
        }

        return false;
    }

    /// <summary>
    /// Compares type IDs across every available exchange's inputs and ignores undefined slots.
    /// </summary>
    public bool CouldConsume(ResourceType resType) {
        for (int i = 0; i < NAvailableResourceExchanges; i++) {
            foreach (var r in InputResources(i)) {
                if (r.IsDefined() && r.type.ID == resType.ID)
                    return true;
            }
        }

        return false;
    }

    public bool HasInputResources_AnyExchange() {
        for (int i = 0; i < NAvailableResourceExchanges; i++) {
            if (HasInputResources(i))
                return true;
        }

        return false;
    }

    /// <summary>
    /// With at least one exchange, this is true whenever exchange 0's output array exists, even
    /// when that array holds no defined resources.
    /// </summary>
    public bool HasAnyOutputResources() {
        if (NAvailableResourceExchanges == 0)
            return false;
        return OutputResources(0) != null;
    }

    /// <summary>
    /// Unlike HasAnyOutputResources, this requires a defined resource in the given exchange.
    /// </summary>
    public bool HasOutputResources(int exchangeId) {
        if (!HasAnyOutputResources())
            return false;
        foreach (Resource r in OutputResources(exchangeId)) {
            if (r.IsDefined())
                return true;
        }

        return false;
    }

    public bool HasMultipleExchanges() {
        return NAvailableResourceExchanges > 1;
    }

    public bool HasExchanges => NAvailableResourceExchanges > 0;


    public bool HasCreatureProduction(int exchangeId) {
        foreach (var r in OutputResources(exchangeId))
            if (r.IsCreature())
                return true;

        return false;
    }

    /// <summary>
    /// Reading Item here is what first fills the lazy list. Before InitialiseData, it warns and
    /// reports 0.
    /// </summary>
    public int NAvailableResourceExchanges {
        get {
            if (AvailableResourceExchangesList == null || AvailableResourceExchangesList.Item == null) {
                Debug.LogWarning("No available resource exchanges list found in " + name);
                return 0;
            }

            return AvailableResourceExchangesList.Item.Count;
        }
    }

    /// <summary>
    /// Checks the raw infoExchanges list, so the view path is chosen even if filtering later leaves
    /// no info exchanges.
    /// </summary>
    public bool HasInfoExchange => ListUtilities.HasElements(infoExchanges);

    /// <summary>
    /// Reports the display count. If info exchanges are defined but InitialiseData has not run, it
    /// runs it first.
    /// </summary>
    public int NAvailableResourcesExchanges_View {
        get {
            if (HasInfoExchange) {
                if (AvailableInfoExchangesList == null)
                    InitialiseData();

                return AvailableInfoExchangesList.Item.Count;
            }

            return NAvailableResourceExchanges;
        }
    }

    public bool CanProduceResourceTypeOrItsProductionTraits(ResourceType resType) {
        if (CanProduceResourceType(resType))
            return true;
        if (resType.IsTraitOrClass && CanProduceResourceTrait(resType.TraitDef as ResourceTrait))
            return true;

        return false;
    }

    /// <summary>
    /// Together with producedTypesCache, this lets many checks during one shared status change
    /// reuse a single scan of the outputs. StartSharedStatusChange must be called at the start of
    /// each such pass to clear the flag.
    /// </summary>
    [NonSerialized] public bool setProducedTypesCache;

    public void StartSharedStatusChange() {
        setProducedTypesCache = false;
    }

    /// <summary>
    /// During a shared status change, the first call records every output type ID and later calls
    /// only scan that ID list. Outside it, the output cache is scanned directly each time.
    /// </summary>
    public bool CanProduceResourceType(ResourceType resType) {
        if (BuildingsHandler.SHARED_STATUS_CHANGE && setProducedTypesCache) {
            for (int i = 0; i < producedTypesCache.Count; i++) {
                if (producedTypesCache[i] == resType.ID)
                    return true;
            }

            return false;
        }

        var outputs = GetOutputsFromAllExchanges();
        if (BuildingsHandler.SHARED_STATUS_CHANGE) {
            producedTypesCache.Clear();
            foreach (Resource r in outputs) {
                producedTypesCache.Add(r.type.ID);
            }

            setProducedTypesCache = true;
        }

        for (int i = 0; i < outputs.Count; i++) {
            Resource r = outputs[i];
            if (r.type.ID == resType.ID)
                return true;
        }

        return false;
    }

    public bool CanProduceResourceTypeAsTask(ResourceType resType) {
        if (taskEndOutput != null)
            for (int i = 0; i < taskEndOutput.Count; i++) {
                if (taskEndOutput[i].type.ID == resType.ID)
                    return true;
            }

        return false;
    }

    /// <summary>
    /// Matches by trait membership rather than by exact type, so any output carrying resTrait
    /// counts.
    /// </summary>
    public bool CanProduceResourceTrait(ResourceTrait resTrait) {
        var outputs = GetOutputsFromAllExchanges();
        for (int i = 0; i < outputs.Count; i++) {
            Resource r = outputs[i];
            if (r.type.HasTrait(resTrait))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Flattens the outputs of all available exchanges, duplicates included, into a cache that is
    /// filled only when empty. It returns that cached list itself, and RegenerateAvailableExchanges
    /// clears it.
    /// </summary>
    public List<Resource> GetOutputsFromAllExchanges() {
        if (outputsFromAllExchangesCache.Count == 0) {
            for (int i = 0; i < NAvailableResourceExchanges; i++) {
                var newRes = OutputResources(i);
                foreach (var r in newRes)
                    outputsFromAllExchangesCache.Add(r);
            }
        }

        return outputsFromAllExchangesCache;
    }

    /// <summary>
    /// The display counterpart of GetOutputsFromAllExchanges. It uses the view count and the
    /// forView outputs, which fall back to real exchanges when no info exchanges exist.
    /// </summary>
    public List<Resource> GetOutputsFromAllInfoExchanges() {
        if (outputsFromAllInfoExchangesCache.Count == 0) {
            for (int i = 0; i < NAvailableResourcesExchanges_View; i++) {
                var newRes = OutputResources(i, true);
                foreach (var r in newRes)
                    outputsFromAllInfoExchangesCache.Add(r);
            }
        }

        return outputsFromAllInfoExchangesCache;
    }

    /// <summary>
    /// A lazy sequence: inputs are read as they are enumerated, so a change to the exchanges during
    /// enumeration affects the rest.
    /// </summary>
    public IEnumerable<Resource> GetInputsFromAllExchanges() {
        for (int i = 0; i < NAvailableResourceExchanges; i++) {
            var newRes = InputResources(i);
            for (int iInRes = 0; iInRes < newRes.Length; iInRes++) {
                var r = newRes[iInRes];
                yield return r;
            }
        }
    }

    /// <summary>
    /// Matches by reference to the type object, not by ID as the CanProduce checks do.
    /// </summary>
    public bool SupportsResource(Resource resource) {
        var outputs = GetOutputsFromAllExchanges();
        for (int i = 0; i < outputs.Count; i++) {
            Resource r = outputs[i];
            if (r.type == resource.type)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Every resource must be an output here. An empty array returns true.
    /// </summary>
    public bool SupportsResources(Resource[] resources) {
        for (int i = 0; i < resources.Length; i++) {
            Resource resource = resources[i];
            if (!SupportsResource(resource)) {
                return false;
            }
        }

        return true;
    }


    /// <summary>
    /// Checks whether this building outputs anything the other building consumes, which makes it a
    /// possible supplier.
    /// </summary>
    public bool SupportsAtLeastOneResourcesOf(BuildingDefinition def_other) {
        foreach (var ourInputs in def_other.GetInputsFromAllExchanges()) {
            if (SupportsResource(ourInputs))
                return true;
        }

        return false;
    }

    /// <summary>
    /// With checkResourcesNow, every non-creature input must already be in stock. Otherwise stock
    /// or a producible research path is enough. Wild-creature inputs instead need each depleting
    /// affinity trait to be fulfilled on the building's terrain, so building must not be null
    /// there.
    /// </summary>
    public bool CanWePayInputs(int exchangeId, bool checkResourcesNow, Building building) {
        Resource[] inRes = InputResources(exchangeId);
        if (inRes == null) return true;

        for (var i = 0; i < inRes.Length; i++) {
            Resource r = inRes[i];
            if (r.IsWildCreature) {
                // Iterates the serialized traits list, not AllTraits, so only traits assigned to
                // this definition are checked here.
                foreach (var t in traits) {
                    if (t is AffinityTerrain_BuildingTrait ake && ake.IsType_Depleting()) {
                        ake.GetOutputResourcesValue(r.type, 0, this, building.terrain, out var fulfill, ake.Value, null);
                        if (!fulfill)
                            return false;
                    }
                }
            } else {
                bool have = Game.I.resourcesHandler.Has(r.type, r.current);
                bool couldProduce = Game.I.researchHandler.CouldProduceResource(r.type);
                if (checkResourcesNow) {
                    if (!have)
                        return false;
                } else if (!have && !couldProduce)
                    return false;
            }
        }

        // Hunting buildings, whose first input is a wild creature, must also hold enough resources
        // for this exchange when checking now.
        if (checkResourcesNow && ListUtilities.HasElements(inRes) && inRes[0].IsWildCreature &&
            !building.HasEnoughResourcesForProduction(false, exchangeId)) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Scans the generated exchanges by type ID. It reads the list without the null guard used by
    /// NAvailableResourceExchanges.
    /// </summary>
    public bool RequiresInputResource(ResourceType rDef) {
        for (int e = 0; e < AvailableResourceExchangesList.Item.Count; e++) {
            var exch = AvailableResourceExchangesList.Item[e];
            for (int i = 0; i < exch.inputResources.Length; i++) {
                if (exch.inputResources[i].type.ID == rDef.ID)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// With 14 slots per section, a tierSlotIndex of 30 gives section 2 and position 2 within it.
    /// </summary>
    public int ResearchSectionIndex => tierSlotIndex / 14;
    public int ResearchSectionTierIndex => tierSlotIndex % 14;

    /// <summary>
    /// When upgrades share their predecessor's slot, the cost comes from the first predecessor's
    /// tier plus a configured offset. For example, tier 2 plus 1 uses tier 3's points. Otherwise
    /// the assigned tier decides.
    /// </summary>
    public int GetNeededResearchPoints() {
        if (IsAnUpgrade() && GConfig.I.ShowUpgradesOnSameSlot)
            return Game.I.researchHandler
                .GetTier(GetUpgradingFromDefs().First().tierIndex + GConfig.I.researchUpgradeAddedTier).Points;
        return tier.Points;
    }

    [NonSerialized] List<BuildingDefinition> prerequisitesList;

    /// <summary>
    /// Forces GetAllPrerequisites to rebuild on its next call, for example after tags or switches
    /// change.
    /// </summary>
    public void ClearPrerequisites() {
        prerequisitesList = null;
    }

    /// <summary>
    /// Built once and cached. Upgrades use their predecessors, alternatives copy the other
    /// building's prerequisites, and other buildings gather each switch's explicit definitions plus
    /// any tagged ones. The returned list is the cache itself and can contain duplicates.
    /// </summary>
    public List<BuildingDefinition> GetAllPrerequisites() {
        if (prerequisitesList != null)
            return prerequisitesList;

        prerequisitesList = new List<BuildingDefinition>();

        if (IsAnUpgrade()) {
            prerequisitesList.AddRange(GetUpgradingFromDefs());
            return prerequisitesList;
        }

        if (alternativeTo != null) {
            prerequisitesList.AddRange(alternativeTo.GetAllPrerequisites());
            return prerequisitesList;
        }

        for (int i = 0; i < prerequisiteSwitches.Count; i++) {
            var bSwitch = prerequisiteSwitches[i];
            prerequisitesList.AddRange(bSwitch.definitions);

            if (!bSwitch.BuildingTag.IsNullOrEmpty()) {
                var defsWithTag = Game.I.buildingsHandler.GetDefinitionsOfTag(bSwitch.BuildingTag);
                prerequisitesList.AddRange(defsWithTag);
            }
        }

        return prerequisitesList;
    }

    public bool HasAsPrerequisite(BuildingDefinition def_pre) {
        List<BuildingDefinition> pres = GetAllPrerequisites();
        for (int i = 0; i < pres.Count; i++) {
            if (pres[i] == def_pre)
                return true;
        }

        return false;
    }

    bool isNovelOption;

    public void SetIsNovelOption(bool choice) {
        isNovelOption = choice;
    }

    public bool IsNovelOption() {
        return isNovelOption;
    }

    [Header("Unlock")] public bool unlockedAfterPrerequisiteIsResearched;
    public BuildingDefinition unlockedWithBuilding;
    public bool skipNovel;

    /// <summary>
    /// Clears this class's unlock links before the base reset runs.
    /// </summary>
    public override void UnlockData_Reset() {
        unlockedAfterPrerequisiteIsResearched = false;
        unlockedWithBuilding = null;
        base.UnlockData_Reset();
    }

    public void UnlockData_Prereq() {
        unlockedAfterPrerequisiteIsResearched = true;
    }

    internal void UnlockData_With(BuildingDefinition b) {
        unlockedWithBuilding = b;
    }

    /// <summary>
    /// Unlocking a building also unlocks every building linked to it through unlockedWithBuilding,
    /// and every resource in its build cost, along with the creature definition for creature
    /// resources.
    /// </summary>
    protected override void SetUnlocked_Internal() {
        var allBuildings = DefinitionsHelper.GetAllDefinitions<BuildingDefinition>(false, true);
        for (int i = 0; i < allBuildings.Count; i++) {
            var def = allBuildings[i];
            if (def.unlockedWithBuilding == this) {
                Game.I.unlocksHandler.DirectUnlock(def, true);
            }
        }

        for (var i = 0; i < buildCost.Count; i++) {
            Resource res = buildCost[i];
            UnlockResource(res.type);
        }
    }

    /// <summary>
    /// Unlocks the resource, plus its creature definition when it is a creature, and marks it as
    /// encountered.
    /// </summary>
    void UnlockResource(ResourceType resType) {
        Game.I.unlocksHandler.DirectUnlock(resType, true);
        if (resType.IsCreature) {
            Game.I.unlocksHandler.DirectUnlock(resType.GetRelatedCreatureDefinition(), true);
        }

        resType.SetEncountered();
    }

    /// <summary>
    /// Marks a resource and its related creature as encountered, without unlocking them.
    /// </summary>
    void EncounterResource(ResourceType resType) {
        resType.SetEncountered();
        if (resType.IsCreature) {
            resType.GetRelatedCreatureDefinition().SetEncountered();
        }
    }

    public bool CanCure(CreatureSpecialStateDefinition cssDef) {
        return CuringResource(cssDef) != null;
    }

    /// <summary>
    /// Returns the resource given by the first CuresCreatures trait that targets this special
    /// state, or null if no trait does.
    /// </summary>
    public ResourceType CuringResource(CreatureSpecialStateDefinition cssDef) {
        for (int i = 0; i < AllTraits.r.Count; i++) {
            var kw = AllTraits.r[i];
            if (kw.trait is CuresCreatures_BuildingTrait tr && tr.CSS(kw.parameters) == cssDef) {
                return tr.Resource(kw.parameters);
            }
        }

        return null;
    }

    /// <summary>
    /// Encountering a building marks its job, its class when it is a class building, and each
    /// already unlocked output of its raw exchanges as encountered.
    /// </summary>
    protected override void SetEncountered_Inner() {
        if (jobDefinition != null)
            jobDefinition.SetEncountered();

        if (IsClassBuilding())
            SpecificPipFilters.classDefinition.SetEncountered();
        for (var i = 0; i < resourceExchanges.Count; i++) {
            ResourceExchange exch = resourceExchanges[i];
            for (int iy = 0; iy < exch.outputResources.Length; iy++) {
                Resource r = exch.outputResources[iy];
                if (r.type.IsUnlocked())
                    EncounterResource(r.type);
            }
        }
    }

    /// <summary>
    /// Holds the array snapshot of traits. CleanupTraits unsets it, so traits must be refilled
    /// before DefaultTraits is read again, or the new snapshot will be empty.
    /// </summary>
    Ref<TraitDefinition[]> defaultTraitsArrayRef;
    public void CleanupTraits() {
        defaultTraitsArrayRef.Unset();
        if (traits == null)
            traits = new List<BuildingTrait>();
        traits.Clear();
    }

    protected override TraitDefinition[] DefaultTraits {
        get {
            if (defaultTraitsArrayRef.isNull)
                defaultTraitsArrayRef.Set(traits.ToArray());
            return defaultTraitsArrayRef.reference;
        }
    }

    /// <summary>
    /// The buildable trait is always visited first. The remaining traits are visited only when
    /// AllTraits is set, and stopAt is checked after each action, so the trait that stops the loop
    /// is still acted on.
    /// </summary>
    public void ForAllBuildingTraits(Action<ParameterizedTrait> action, Func<ParameterizedTrait, bool> stopAt = null) {
        action(buildableTrait.DefaultParameterized);
        if (AllTraits.isSet) {
            for (int i = 0; i < AllTraits.r.Count; i++) {
                var kw = AllTraits.r[i];
                action(kw);
                if (stopAt != null && stopAt(kw))
                    break;
            }
        }
    }

    /// <summary>
    /// Unlike ForAllBuildingTraits, this reads AllTraits.r without checking isSet.
    /// </summary>
    public bool CheckAnyBuildingTrait(Func<ParameterizedTrait, bool> check) {
        if (check(buildableTrait.DefaultParameterized))
            return true;
        for (int i = 0; i < AllTraits.r.Count; i++) {
            var kw = AllTraits.r[i];
            if (check(kw))
                return true;
        }

        return false;
    }

    List<GameElementDefinition> RequirementsCache = new();

    public bool NeedsWorkers() {
        return neededWorkersMin > 0;
    }

    /// <summary>
    /// Only exchange 0 is inspected. The checks are ranked machines, then elder traits, then
    /// creatures, then scales, with Products as the default.
    /// </summary>
    public void RefreshProductionType() {
        int exchangeID = 0;
        productionType = ProductionType.Products;
        if (HasOutputMachines(exchangeID))
            productionType = ProductionType.Machines;
        else if (HasOutputTraits(exchangeID))
            productionType = ProductionType.ElderTraits;
        else if (HasOutputCreatures(exchangeID))
            productionType = ProductionType.Creatures;
        else if (HasOutputScales(exchangeID))
            productionType = ProductionType.Scales;
    }

    bool HasOutputMachines(int exchangeID) {
        foreach (var r in OutputResources(exchangeID))
            if (r.IsMachine())
                return true;

        return false;
    }

    bool HasOutputCreatures(int exchangeID) {
        foreach (var r in OutputResources(exchangeID))
            if (r.IsCreature())
                return true;

        return false;
    }

    bool HasOutputScales(int exchangeID) {
        foreach (var r in OutputResources(exchangeID))
            if (r.IsScale())
                return true;

        return false;
    }

    bool HasOutputTraits(int exchangeID) {
        foreach (var r in OutputResources(exchangeID))
            if (r.IsElderTrait())
                return true;

        return false;
    }

    public bool MatchesTag(string tag) {
        return buildingTags.Contains(tag);
    }

    public bool MatchesAnyTag(List<string> tags) {
        for (int i = 0; i < buildingTags.Count; i++) {
            string tag = buildingTags[i];
            if (tags.Contains(tag))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Any predecessor, direct or found by tag, makes this definition an upgrade.
    /// </summary>
    public bool IsAnUpgrade() {
        return GetUpgradingFromDefs().Count > 0;
    }

    public bool IsUpgradeOf(BuildingDefinition prevDef) {
        return GetUpgradingFromDefs().Contains(prevDef);
    }

    public BuildingResearchContainer ContainerOfUpgradingFrom {
        get { return Game.I.researchRandomizer.GetContainerForDefinitions(GetUpgradingFromDefs()); }
    }

    bool IsResearched() {
        return Game.I.researchHandler.HasKnowledgeOf(this);
    }

    public bool IsClassBuilding() {
        if (SpecificPipFilters.classDefinition == null)
            return false;
        return true;
    }

    public ClassDefinition Class => SpecificPipFilters.classDefinition;

    /// <summary>
    /// Any building that is not a hunting building counts as extracting.
    /// </summary>
    public bool IsExtracting => !IsHuntingBuilding;

    /// <summary>
    /// True only when exchange 0 has a defined input and one of its inputs is a wild creature. Tame
    /// creatures would count only if BUTCHERS_REQUIRE_RANGE were true, and it is fixed to false.
    /// </summary>
    public bool IsHuntingBuilding {
        get {
            bool res = false;
            foreach (var r in InputResources(0)) {
                if (r.IsWildCreature) {
                    res = true;
                    break;
                }

                if (BUTCHERS_REQUIRE_RANGE && r.IsCreature()) {
                    res = true;
                    break;
                }
            }

            return HasInputResources(0) && res;
        }
    }

    public static bool BUTCHERS_REQUIRE_RANGE => false;

    /// <summary>
    /// Adds the buildable trait to the dynamic trait list, so loops over AllTraits.r also visit it.
    /// </summary>
    public override void InitDynamicData() {
        if (buildableTrait != null)
            AllTraits.r.Add(buildableTrait.DefaultParameterized);
    }

    /// <summary>
    /// The local buildCost shadows the field, so this.buildCost is needed to reach the resource
    /// list. The result adds build actions to the action value of that cost.
    /// </summary>
    public float ActionValue {
        get {
            var buildCost = MonoSingleton<BalanceHelper>.I.ActionsToBuild(this);
            var cost = MonoSingleton<BalanceHelper>.I.ActionValueOf(this.buildCost);
            return buildCost + cost;
        }
    }

    public bool CanAutoBuildPavement => !IsTask() && buildableTrait.Task != null && buildableTrait.Task.isPavement;

    public bool HasMissingRequirements() {
        return MissingRequirements.Count > 0;
    }

    /// <summary>
    /// Rebuilds and returns one shared list on every read, so callers must not keep it across
    /// calls. It gathers unproducible build resources, an unknown pavement task, a profession's
    /// non-base class and training resource, a class's training resource, and a dwelling's food.
    /// </summary>
    public List<GameElementDefinition> MissingRequirements {
        get {
            RequirementsCache.Clear();
            foreach (var res in buildCost) {
                var rt = res.type;
                if (!Game.I.resourcesHandler.CouldProduceWithKnowledge(rt)) {
                    RequirementsCache.Add(rt);
                }
            }

            if (buildableTrait.Task != null && buildableTrait.Task.isPavement) {
                var pavement = buildableTrait.Task;
                if (!Game.I.researchHandler.HasKnowledgeOf(buildableTrait.Task))
                    RequirementsCache.Add(pavement);
            }

            if (IsProfessional && jobDefinition.trainingCost.Resources.HasElements()) {
                // A profession's class is listed whenever it is not a base class, whether or not
                // it is already known.
                if (!jobDefinition.ClassDefinition.IsBaseClass)
                    RequirementsCache.Add(jobDefinition.ClassDefinition);
                var rt = jobDefinition.trainingCost.Resources[0].type;
                if (!Game.I.resourcesHandler.CouldProduceWithKnowledge(rt)) {
                    RequirementsCache.Add(rt);
                }
            }

            if (IsClassBuilding() && Class.trainingCost.Resources.HasElements()) {
                var rt = Class.trainingCost.Resources[0].type;
                if (!Game.I.resourcesHandler.CouldProduceWithKnowledge(rt)) {
                    RequirementsCache.Add(rt);
                }
            }

            // Dwellings must have a spawned creature definition, because its food is read without
            // a null check.
            if (IsDwelling()) {
                var rt = spawnedCreatureDefinition.EatenFood;
                if (!Game.I.resourcesHandler.CouldProduceWithKnowledge(rt)) {
                    RequirementsCache.Add(rt);
                }
            }

            return RequirementsCache;
        }
    }

    public bool HasCreaturesInsideAsX {
        get {
            return buildingType2 == BuildingType2.Dwelling_Burial || buildingType2 == BuildingType2.Dwelling_Prison;
        }
    }

    /// <summary>
    /// An elder-exclusive building, or one in the HIDDEN research group (case-insensitive), belongs
    /// to the current elder when no elder is named or the named one is current.
    /// ExclusiveToOtherElder below mirrors this test, and both are true when no elder is named.
    /// </summary>
    public bool ExclusiveToThisElder => (elderExclusive || string.Equals(researchUsageGroupId, "HIDDEN", StringComparison.OrdinalIgnoreCase)) &&
                                        (exclusiveToElder == null ||
                                         Game.I.elderDefinitionHandler.GetCurrentElderDefinition().ID ==
                                         exclusiveToElder.ID);

    public bool ExclusiveToOtherElder => (elderExclusive || string.Equals(researchUsageGroupId, "HIDDEN", StringComparison.OrdinalIgnoreCase)) &&
                                         (exclusiveToElder == null ||
                                          Game.I.elderDefinitionHandler.GetCurrentElderDefinition().ID !=
                                          exclusiveToElder.ID);

    [System.Serializable]
    public class SaveData {
        public int turnOfResearchCompleted;
        public bool[] unlockedExchanges = new bool[4];
    }

    /// <summary>
    /// Gets the entry for this definition's ID, creating and storing an empty one on first access,
    /// so repeated calls return the same object.
    /// </summary>
    public SaveData AdditionalData() {
        Game.I.buildingsHandler.additionalBuildingDefData.TryGetValue(ID, out var data);
        if (data == null) {
            data = new SaveData();
            Game.I.buildingsHandler.additionalBuildingDefData.Add(ID, data);
        }

        return data;
    }

    /// <summary>
    /// An exchange is unlocked when every output type is unlocked. One with no outputs counts as
    /// unlocked, and an out-of-range ID throws.
    /// </summary>
    public bool IsExchangeUnlocked(int currentExchangeId) {
        foreach (var x in AvailableResourceExchangesList.Item[currentExchangeId].outputResources) {
            if (!x.type.IsUnlocked())
                return false;
        }

        return true;
    }

    /// <summary>
    /// A building with no prerequisites always passes. Otherwise at least one prerequisite must
    /// have been chosen in the research containers, or an error is logged and false is returned.
    /// </summary>
    public bool HasPrerequisiteInContainers() {
        var prereqs = GetAllPrerequisites();
        if (prereqs.Count > 0) {
            var hasAny = false;
            foreach (var item in prereqs) {
                if (Game.I.researchRandomizer.HasChosenInContainers(item)) {
                    hasAny = true;
                    break;
                }
            }

            if (!hasAny) {
                Debug.LogError(name + " No prereq knowledge found");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Professional buildings accept only pips matching their job. All others accept any pip that
    /// can work as a handyman.
    /// </summary>
    public bool CanWorkHere(Pipo pipo) {
        if (IsProfessional) {
            return pipo.MatchesJob(jobDefinition);
        } else {
            return pipo.CanWorkAsHandyman;
        }
    }

    #region Positioning

    /// <summary>
    /// Default entrance position relative to the building, 12 units below its origin.
    /// </summary>
    [Header("General positioning")] public Vector2 entranceOffset = new(0, -12);

    public enum WorkPositioning {
        Inside,
        AtTerrain,
        InOutFlow,
        Herding,
        Hunting,
    }

    [Header("Work positioning")] public WorkPositioning workPositioning;
    public Vector2[] workOffsets;
    public Vector2[] workOffsets2;
    public Vector2[] workOffsets3;
    public Vector2[] workOffsets4;
    public Vector2 workWaitOffset;
    public AnimChoice[] overridenWorkAnims;
    public TerrainDefinition worksOnTerrain;
    public TerrainTrait worksOnTerrainWithTrait;
    public bool worksHiddenInside;
    public ResourceType worksOnBuildingProducing;

    #endregion
}
