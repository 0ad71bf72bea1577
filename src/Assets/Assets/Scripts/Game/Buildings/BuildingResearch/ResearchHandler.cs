/*
 * Tracks which building definitions the player knows, and accumulates research points toward the
 * one building currently being researched. Knowledge lives in buildingKnowledgeDict, while each
 * container's chosen option and stored progress live in the public container dictionaries.
 * Initialise must run first, then either InitialiseNewGameStart or InitialisePostLoad. During
 * play, AddPoints raises the point count and flags completion. CheckDailyCompletionCO then spends
 * the target and calls CompleteCurrentResearch, which hands off to EnableKnowledgeOfBuilding to
 * cascade derivatives, unlocks and hints. RefreshPaths, HasItsPathSupported and
 * CouldSelectAsContainerChoice keep one research usage group chosen per tag, so containers offer
 * only buildings on a chosen path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cat.Localization;
using ResearchTierList = System.Collections.Generic.List<ResearchTier>;
using StringList = System.Collections.Generic.List<string>;

public class ResearchHandler : MonoBehaviour, IClearable
{
    /// <summary>
    /// Points gathered toward targetPoints. SetCurrentResearchingBuilding loads it from the
    /// container's stored progress plus overflow, and CheckDailyCompletionCO subtracts the target
    /// on completion.
    /// </summary>
    int _currentPoints = 0; //current count of points
    /// <summary>
    /// Points earned while nothing was chosen, or left over after a completion.
    /// SetCurrentResearchingBuilding adds them onto the next choice, and StartPhaseMorning zeroes
    /// them while research is active.
    /// </summary>
    public int overflowPoints; //points that were not used
    
    /// <summary>
    /// Known flag per definition. Clear fills it with false for every definition, and
    /// HasKnowledgeOf adds any missing key at false.
    /// </summary>
    Dictionary<BuildingDefinition, bool> buildingKnowledgeDict;
    /// <summary>
    /// Null means nothing is being researched. EnableKnowledgeOfBuilding also resets it to null.
    /// </summary>
    BuildingDefinition currentlyResearchingDefinitionBuilding = null;
    
    /// <summary>
    /// Set the first time points arrive while a building is chosen, or through
    /// ForceStartedResearch. It lets IsAvailable return true even with no science building.
    /// </summary>
    public bool _hasStartedResearch = false; //the player has not yet ever researched
    /// <summary>
    /// Set at the end of InitialiseNewGameStart. Until then HasDiscoveredAllBuildings answers false
    /// and the BuildingExchanges hint is held back.
    /// </summary>
    public bool _hasInitialisedResearch = false;
    /// <summary>
    /// Maps container Id to the chosen definition ID, with 0 meaning no choice. It is only filled
    /// when USE_NEW_CONTAINER_LOGIC is on.
    /// </summary>
    public Dictionary<int, int> containerSelectionChoices_DefID;
    /// <summary>
    /// Maps container Id to the chosen option as a 1-based index into its unlocked definitions,
    /// with 0 meaning none. For example, 2 selects the second unlocked definition.
    /// </summary>
    public Dictionary<int, int> containerSelectionChoices;
    /// <summary>
    /// Maps container Id to the points gathered for that container, so switching research away and
    /// back keeps the progress.
    /// </summary>
    public Dictionary<int, int> containerCurrentPoints;

    /// <summary>
    /// Active research usage group IDs. A definition that has a group id is offered only when its
    /// group appears here (see HasItsPathSupported).
    /// </summary>
    public string[] chosenPaths;
    //SO's
    BuildingsHandler buildingsHandler;
    ResearchRandomizer researchRandomizer;

    public ResearchTierList researchTiers;

    public ResourceType scienceResourceType;

    ResearchBarGUI researchBarGUI;
    /// <summary>
    /// Starting target, read only by InitialiseTiersAndContainers.
    /// </summary>
    int research_points_base { get { return GConfig.I.ResearchPointsBase; } }
    float research_points_increase { get { return GConfig.I.ResearchPointsIncrease; } }
    bool ResearchEnabled => GConfig.I.EnabledResearch;

    /// <summary>
    /// Points needed for the current research. SetCurrentResearchingBuilding sets it from the
    /// chosen definition.
    /// </summary>
    int targetPoints;
    public int CurrentPoints => _currentPoints;
    /// <summary>
    /// Rebuilds the shared knownBuildings list on every read just to count it.
    /// </summary>
    public int NDiscoveredBuildings => GetKnownBuildings().Count;
    /// <summary>
    /// Counts containers rather than definitions, across all tiers and including upgrade
    /// containers.
    /// </summary>
    public int NTotalDiscoverableBuildings
    {
        get
        {
            int n = 0;
            foreach(var tier in GetAllTiers())
            {
                foreach(var container in tier.GetAllContainers(true))
                {
                    n++;
                }
            }
            return n;
        }
    }
    /// <summary>
    /// Reused buffer that GetKnownBuildings returns. Every caller gets the same instance, and its
    /// contents are rewritten on the next call.
    /// </summary>
    List<BuildingDefinition> knownBuildings = new List<BuildingDefinition>();
    /// <summary>
    /// Definitions made known since the last NotifyLastDiscoveredBuildings, which animates them in
    /// the research tree and then empties the list.
    /// </summary>
    List<BuildingDefinition> lastDiscoveredBuildings;
    /// <summary>
    /// True once _currentPoints reaches targetPoints. CheckDailyCompletionCO completes research
    /// only when this is set.
    /// </summary>
    bool _currentIsCompleted = false;
    /// <summary>
    /// Set when a previously chosen research is replaced, and cleared by ClearLastTurnPoints at the
    /// end of each daily check.
    /// </summary>
    bool changedThisTurn = false;

    public System.Action onEnabling;
    public System.Action<BuildingDefinition> onResearchCompleted;
    public System.Action<BuildingDefinition> onResearchStarted;

    /// <summary>
    /// Must run before anything else. Clear reads buildingsHandler and researchBarGUI, so those are
    /// assigned first, and the three dictionaries are created before Clear because Clear empties
    /// them.
    /// </summary>
    public void Initialise(BuildingsHandler buildingsHandler, ResearchRandomizer researchRandomizer, ResearchBarGUI researchBarGui)
    {
        this.buildingsHandler = buildingsHandler;
        this.researchRandomizer = researchRandomizer;
        this.researchBarGUI = researchBarGui;

        foreach (var tier in GetAllTiers())
        {
            tier.Initialise();
        }
        containerSelectionChoices_DefID = new Dictionary<int, int>();
        containerSelectionChoices = new Dictionary<int, int>();
        containerCurrentPoints = new Dictionary<int, int>();

        // Clear resets the counters, knowledge and selections to a blank state before the phase
        // events are hooked.
        Clear();

        Game.I.onStartNewDay += StartNewDay;
        Game.I.onStartPhaseGathering += StartPhaseGathering;
        Game.I.onStartPhaseMorning += StartPhaseMorning;


        CheckResearchEnabling();

        new Dictionary<int, bool>()
        {
            { 0, true },
            { 1, true },
            { 2, false },
            { 3, true }
        }.RemoveWhere(pair => pair.Value);
    }

    /// <summary>
    /// Resets all per-game research state. changedThisTurn is reset at the end because the
    /// SetCurrentResearchingBuilding(null) call above can set it.
    /// </summary>
    public void Clear()
    {
        _currentPoints = 0;
        overflowPoints = 0;
        targetPoints = 0;

        buildingKnowledgeDict = new Dictionary<BuildingDefinition, bool>();
        // Every definition starts unknown. Dictionary.Add throws on a duplicate key, so each
        // definition may appear only once in this list.
        List<BuildingDefinition> defs = buildingsHandler.GetAllDefinitions_NoAlloc();
        for (int i = 0; i < defs.Count; i++)
        {
            BuildingDefinition def = defs[i];
            buildingKnowledgeDict.Add(def, false);
        }

        lastDiscoveredBuildings = new List<BuildingDefinition>();

        SetCurrentResearchingBuilding(null);
        containerCurrentPoints.Clear();
        containerSelectionChoices_DefID.Clear();
        containerSelectionChoices.Clear();

        // When research is disabled the bar is hidden rather than cleared.
        if(ResearchEnabled)
        {
            researchBarGUI.Clear();
        }
        else
        {
            researchBarGUI.Hide();
        }
        _hasStartedResearch = false;
        _hasInitialisedResearch = false;
        lastDiscoveredBuildings.Clear();
        _currentIsCompleted = false;
        changedThisTurn = false;
    }

    /// <summary>
    /// Runs after saved data has refilled the dictionaries. It first restores container selections,
    /// then unlocks and marks as encountered the jobs of known buildings whose job is still locked.
    /// </summary>
    public void InitialisePostLoad()
    {
        InitialiseAlreadyUnlockedContainers();

        foreach (var building in GetKnownBuildings())
        {
            if(building.jobDefinition != null && building.jobDefinition.IsLocked())
            {
                building.jobDefinition.DirectUnlock(false);
                building.jobDefinition.SetEncountered();
                
            }
        }
    }

    /// <summary>
    /// Restores each container's selection from the saved dictionaries. Indexes are stored 1-based
    /// so that 0 can mean "nothing chosen".
    /// </summary>
    public void InitialiseAlreadyUnlockedContainers()
    {
        foreach(var container in GetAllBuildingContainersInTiers(true))
        {
            if (BuildingResearchContainer.USE_NEW_CONTAINER_LOGIC)
            {
                containerSelectionChoices_DefID.TryGetValue(container.Id, out int DefID);
                containerSelectionChoices.TryGetValue(container.Id, out int selectedIndex);

                // With nothing stored, this falls back to the first unlocked definition already
                // known. For example, with unlocked [A,B,C] and B known, FindIndex gives 1, so
                // selectedIndex becomes 2 and DefID becomes B.ID. If none is known, FindIndex
                // gives -1, the fake index is 0, and nothing is chosen.
                if (DefID == 0 && selectedIndex == 0) //none are chosen!
                {

                    int firstResearchedIndex = container.GetAllUnlockedDefinitions().FindIndex(definition => Game.I.researchHandler.HasKnowledgeOf(definition));
                    int fakefirstResearchedIndex = firstResearchedIndex + 1;
                    if (fakefirstResearchedIndex > 0)
                    {
                        if (DConfig.I.researchRandomizerVerbose)
                        {
                            Debug.LogError("Forcing container to unlocked research " + container.GetAllUnlockedDefinitions()[firstResearchedIndex].name);
                        }
                        selectedIndex = fakefirstResearchedIndex;
                        DefID = container.GetAllUnlockedDefinitions()[firstResearchedIndex].ID;
                    }
                }

                // Any known unlocked definition overrides the stored DefID, taking the first known
                // one in order. This keeps the container on a building the player already has.
                if (DefID > 0) //prioritize researched building instead
                {
                    foreach (var def in container.GetAllUnlockedDefinitions())
                    {
                        if (Game.I.researchHandler.HasKnowledgeOf(def))
                        {
                            if (DConfig.I.researchRandomizerVerbose)
                            {
                                Debug.LogError("For container " + container.GetAllDefinitions().ToJoinedString() + " we had already researched " + def.name + " so we keep that!");
                            }
                            DefID = def.ID;
                            break;
                        }
                    }

                    int index = container.IndexOfUnlockedDef(DefID);
                    if (DConfig.I.researchRandomizerVerbose)
                    {
                        BuildingDefinition proposedBuilding = Game.I.buildingsHandler.GetDefinitionByID(DefID);
                        Debug.LogError(string.Format("Loaded for container {0} def ID {1} ({2})", container.GetAllDefinitions().ToJoinedString(), DefID, proposedBuilding.name));
                    }
                    // The 0-based position from IndexOfUnlockedDef is converted to the 1-based
                    // form that SelectChoice receives.
                    container.SelectChoice(index + 1, true);
                }
                else if (selectedIndex > 0)
                {
                    if (DConfig.I.researchRandomizerVerbose)
                    {
                        Debug.LogError(string.Format("Loaded for container {0} OLD selected Index {1}", container.GetAllDefinitions().ToJoinedString(), selectedIndex));
                    }
                    container.SelectChoice(selectedIndex, true);
                }
            }
            else
            {
                // In the older logic, a known definition also wins over the saved index.
                // Containers with no entry at all are reset to zeros and logged rather than
                // selected.
                int firstResearchedIndex = container.GetAllUnlockedDefinitions().FindIndex(definition => Game.I.researchHandler.HasKnowledgeOf(definition));
                if (firstResearchedIndex + 1 > 0)
                {
                    containerSelectionChoices[container.Id] = firstResearchedIndex + 1;
                }

                if (!containerSelectionChoices.ContainsKey(container.Id))
                {
                    Debug.LogError(string.Format("Could not load container ID {0} with buildings {1}. Resetting it.", container.Id, container.GetAllDefinitions().ToJoinedString()));

                    containerSelectionChoices_DefID[container.Id] = 0;
                    containerSelectionChoices[container.Id] = 0;
                    containerCurrentPoints[container.Id] = 0;

                }
                else
                {
                    container.SelectChoice(containerSelectionChoices[container.Id], force: true);
                }

            }

        }
    }

    /// <summary>
    /// Coroutine for a new game. It empties and re-chooses paths, waits for the initial buildings
    /// to spawn, makes them known, and then selects containers from that knowledge. The flag is set
    /// last, so during these steps HasDiscoveredAllBuildings stays false and the BuildingExchanges
    /// hint is not raised for the starting buildings.
    /// </summary>
    public IEnumerator InitialiseNewGameStart()
    {

        //initialise all containers depending on tech level
        RefreshPaths(true);
        yield return researchRandomizer.SpawnInitialBuildings(false);
        researchRandomizer.EnableKnowledgeOfInitialBuildings();
        InitialiseAlreadyUnlockedContainers();

        _hasInitialisedResearch = true;
    }

    /// <summary>
    /// Resets the target to the base value, numbers the tiers, and lets the randomizer fill the
    /// containers. It then makes sure every container has zeroed entries; TryAdd leaves values
    /// already loaded from a save untouched.
    /// </summary>
    public void InitialiseTiersAndContainers()
    {
        targetPoints = research_points_base;

        #region Evaluate research points required
        int iTier = 0;
        // completeTier0 comes first in GetAllTiers, so it gets index 0 and researchTiers[k] gets
        // index k+1. This matches the mapping in GetTier.
        foreach (ResearchTier tier in GetAllTiers())
        {
            tier.index = iTier;
            ++iTier;
        }
        researchRandomizer.InitialiseAvailableBuildings(this);

        List<BuildingResearchContainer> allBuildingContainers = new List<BuildingResearchContainer>(GetAllBuildingContainersInTiers(true));
        for (int c = 0; c < allBuildingContainers.Count; ++c)
        {
            int containerID = allBuildingContainers[c].Id;
            containerSelectionChoices.TryAdd(containerID, 0);
            containerCurrentPoints.TryAdd(containerID, 0);
            if (BuildingResearchContainer.USE_NEW_CONTAINER_LOGIC)
            {
                containerSelectionChoices_DefID.TryAdd(containerID, 0);
            }
        }
        #endregion
    }

    #region Points and Tiers
    /// <summary>
    /// Built once and cached: complete tier 0 first, then researchTiers up to and including
    /// TierCutoff. For example, with TierCutoff 2 and five tiers, the list is tier0 plus
    /// researchTiers[0..2], four entries in all. Later config changes do not rebuild it.
    /// </summary>
    public List<ResearchTier> GetAllTiers()
    {
        if (_researchTiersCache.isNull)
        {
            _researchTiersCache.Set(new List<ResearchTier>());
            _researchTiersCache.r.Add(Game.I.researchRandomizer.completeTier0);
            for (int t = 0; t < this.researchTiers.Count; t++)
            {
                if (t <= GConfig.I.TierCutoff)
                {
                    _researchTiersCache.r.Add(researchTiers[t]);
                }
            }
        }
        return _researchTiersCache.r;
    }
    private Ref<List<ResearchTier>> _researchTiersCache;

    /// <summary>
    /// Index 0 is the randomizer's complete tier 0, and index n maps to researchTiers[n-1]. For
    /// example, with 5 tiers, index 7 gives 6 &gt;= 5, so the method logs and returns
    /// researchTiers[TierCutoff-1].
    /// </summary>
    public ResearchTier GetTier(int index)
    {
        if(index == 0)
        {
            return Game.I.researchRandomizer.completeTier0;
        }
        if(index - 1 >= researchTiers.Count)
        {
            Debug.LogError(string.Format("Research tier for index {0} could not be found! Returning last.", index));
            return researchTiers[GConfig.I.TierCutoff-1];
        }
        return researchTiers[index-1];
    }

    /// <summary>
    /// Returns the index of the tier just before the first locked one. For example, with tiers
    /// indexed 1..5 and tier 3 the first locked, it returns 2; if tier 1 is locked it returns 0; if
    /// all are unlocked it returns the highest index. It relies on InitialiseTiersAndContainers
    /// having assigned the indices.
    /// </summary>
    public int CurrentMaxUnlockedTier
    {
        get
        {
            for (int t = 0; t < researchTiers.Count; t++)
            {
                ResearchTier tier = researchTiers[t];
                if (!tier.IsUnlocked())
                {
                    return tier.index - 1;
                }
            }
            return researchTiers.Max(x => x.index);
        }
    }
    #endregion

    #region Current Research
    public void SetCurrentResearchingBuilding(BuildingDefinition def)
    {
        // Marks that an existing research was replaced during this turn. ClearLastTurnPoints
        // clears the mark.
        if (currentlyResearchingDefinitionBuilding != null && !changedThisTurn)
        {
            changedThisTurn = true;
        }

        currentlyResearchingDefinitionBuilding = def;
        if (currentlyResearchingDefinitionBuilding != null)
        {
            onResearchStarted.Trigger(currentlyResearchingDefinitionBuilding);
        }
        _currentIsCompleted = false;
        // A chosen definition takes its target from the definition, and its starting points from
        // that container's stored progress plus overflowPoints. For example, stored 30 plus
        // overflow 15 against a target of 40 gives 45, which already counts as complete, so the
        // next daily check finishes it.
        if (def != null)
        {
            targetPoints = def.GetNeededResearchPoints();
            
            researchBarGUI.SetChosen(def);

            Game.I.researchTree.ClearCompletion();

            var container = Game.I.researchRandomizer.GetContainerForDefinition(def);
            if(container == null)
            {
                Debug.LogError("No container could be found for building " + def.name);
            }
            else if (!containerCurrentPoints.ContainsKey(container.Id))
            {
                Debug.LogError("Container " + container.Id + " could not be found in the containerCurrentPoints dict");
            }
            else
            {
                _currentPoints = containerCurrentPoints[container.Id];
            }

            // overflowPoints is not zeroed here; StartPhaseMorning does that while research is
            // active.
            _currentPoints += overflowPoints;
            researchBarGUI.ForcePoints(_currentPoints, targetPoints);
            _currentIsCompleted = _currentPoints >= targetPoints;

        }
        else if (Game.I.researchHandler.HasDiscoveredAllBuildings())
        {
            researchBarGUI.SetAllResearched();
            StartCoroutine(Game.I.unlocksHandler.UnlockMechanicAndItsDefs("doomsdaytower"));
        }
        else
        {
            researchBarGUI.SetNotChosen(0);
        }
    }

    void ClearLastTurnPoints()
    {
        changedThisTurn = false;
    }

    public BuildingDefinition GetCurrentResearchingBuilding()
    {
        return currentlyResearchingDefinitionBuilding;
    }

    public string GetCurrentResearchingBuildingName()
    {
        BuildingDefinition def = GetCurrentResearchingBuilding();
        if (def != null)
        {
            return def.name;
        }
        return "";
    }

    /// <summary>
    /// Completes the current research. It fires the event, queues an unlock message (skipped under
    /// the instant-research cheat), marks the job and output resources as encountered, posts a
    /// message and grants knowledge, which also nulls the current research. The bar then shows the
    /// remaining overflow.
    /// </summary>
    public void CompleteCurrentResearch(bool test = false)
    {
        if (currentlyResearchingDefinitionBuilding == null)
        {
            Cat.Debug.LogWarning("Trying to complete research but we have none");
            return;
        }
        onResearchCompleted.Trigger(currentlyResearchingDefinitionBuilding);
        if (!TConfig.I.CheatInstantResearch)
        {
            Game.I.unlockMessage.EnqueueUnlock(currentlyResearchingDefinitionBuilding, UnlockMessageType.Research);
        }

        if (currentlyResearchingDefinitionBuilding.IsProfessional && !currentlyResearchingDefinitionBuilding.jobDefinition.IsSeenThisGame())
        {
            currentlyResearchingDefinitionBuilding.jobDefinition.SetEncountered();
        }
        if (currentlyResearchingDefinitionBuilding.HasAnyOutputResources() && !TConfig.I.CheatInstantResearch)
        {
            foreach (var resource in currentlyResearchingDefinitionBuilding.AllOutputDefinitions)
            {
                if (!resource.IsSeenThisGame() && resource.IsUnlocked())
                {
                    resource.SetEncountered();
                }
            }
        }
        ShortMessageGUI.AddMessage(LocalizationEngine.GetText("msg_completed_research", currentlyResearchingDefinitionBuilding.GetPrettyName(true)), (GameElementDefinition)currentlyResearchingDefinitionBuilding, null, true);
        EnableKnowledgeOfBuilding(currentlyResearchingDefinitionBuilding, true);
   
        Game.I.researchTree.SetCurrentResearchingBuilding(null);

        // The non-short-circuit | lets test force notification. Otherwise the notification happens
        // here only when production does not run during pass turn; when it does,
        // CheckDailyCompletionCO notifies after completion.
        if (!Config.PRODUCTION_DURING_PASS_TURN | test)
        {
            NotifyLastDiscoveredBuildings(test);
        }

        _currentIsCompleted = false;
        researchBarGUI.SetNotChosen(overflowPoints);
    }

    /// <summary>
    /// The central place where a definition becomes known. The flag is set first, so the recursive
    /// calls below see it as known and cannot revisit it, which stops A→B→A chains. Every knowledge
    /// change clears the resource-production cache.
    /// </summary>
    public void EnableKnowledgeOfBuilding(BuildingDefinition _def, bool isNovel)
    {
        buildingKnowledgeDict[_def] = true;

        if(couldProduceResourceKnowledgeCache != null) { couldProduceResourceKnowledgeCache.Clear(); }

        // Recorded so that NotifyLastDiscoveredBuildings can later play the tree completion for
        // it.
        lastDiscoveredBuildings.Add(_def);

        #region New Building Unlock Logic!!! Here...
        if (!_def.skipNovel)
        {
            _def.SetIsNovelOption(isNovel);
            if (isNovel)
            {
                Game.I.statisticsHandler.Increment(StatisticType.N_BUILDINGS_RESEARCHED,1);
            }
        }

        _def.SetEncountered();

        var data = _def.AdditionalData();
        // 0 means the completion turn was never recorded, so relearning a building keeps its first
        // turn.
        if (data.turnOfResearchCompleted == 0)
        {
            data.turnOfResearchCompleted = Game.CurrentTurn;
        }

        // Passing false keeps the existing chosen paths and only picks a group for tags that
        // gained their first unlocked definition.
        RefreshPaths(false);
        currentlyResearchingDefinitionBuilding = null;
        Game.I.researchTree.UpdateInstances();

        //Now activate all possible automatic derivatives already... If any!
        List<BuildingDefinition> defs = Game.I.buildingsHandler.GetAllDefinitions_NoAlloc();
        for (int d = 0; d < defs.Count; d++)
        {
            BuildingDefinition def = defs[d];
            // Auto-usage definitions that list this one as a prerequisite become known
            // immediately, and each of those can cascade further.
            if (!HasKnowledgeOf(def) && def.researchUsage == BuildingDefinition.ResearchUsage.Auto && def.HasAsPrerequisite(_def))
            {
                EnableKnowledgeOfBuilding(def, true);
            }
        }

        //Now enable those buildings that require now being researched
        List<BuildingDefinition> defs2 = Game.I.buildingsHandler.GetAllDefinitions_NoAlloc();
        for (int d = 0; d < defs2.Count; d++)
        {
            BuildingDefinition _otherDef = defs2[d];
            // Locked definitions flagged unlockedAfterPrerequisiteIsResearched are unlocked
            // directly once this prerequisite is known.
            if (_otherDef.IsLocked()
                && _otherDef.unlockedAfterPrerequisiteIsResearched
                && _otherDef.HasAsPrerequisite(_def))
            {
                Game.I.unlocksHandler.DirectUnlock(_otherDef);
            }
        }

        #region HINTS AND MECHANICS WITH BUILDINGS
        // Everything in this block, including mechanic unlocks and the creature unlocks for
        // dwellings, runs only when hints are enabled.
        if (GConfig.I.enableHints)
        {
            if (_def.IsProfessional)
            {
                Game.I.ActionsUi.professionsDict.SetDataAvailable();
                MechanicsHandler.I.Unlock("Training");
                Game.I.instructionsHandler.UnlockHint("Jobs_intro", false);
                Game.I.instructionsHandler.UnlockHint("Jobs_train", false);
            }
            if (_def.IsProfessional && !_def.jobDefinition.ClassDefinition.IsBaseClass)
            {
                Game.I.ActionsUi.professionsBourgeoiseDict.SetDataAvailable();
            }
            if (_def.IsProfessional && _def.jobDefinition.RequiresSpecificToolsToTrain)
            {
                Game.I.ActionsUi.professionsDict.SetDataAvailable();
                MechanicsHandler.I.Unlock("Tooling");
                Game.I.instructionsHandler.UnlockHint("Jobs_tools", false);
            }
            if (_def.ResourceCap > 0 && _def.buildingType2 != BuildingType2.Dwelling_Center)
            {
                Game.I.instructionsHandler.UnlockHint("Resources_Cap", false);
            }
            if (!_def.IsDwelling() && _def.HasInputResources(0))
            {
                if (_def.InputResources(0, true).Any(x => x.type.IsTraitOrClass))
                {
                    Game.I.instructionsHandler.UnlockHint("Resources_Subclasses", false);
                }
            }
            if (_def.IsClassBuilding() && !_def.Class.unlockedFromStart)
            {
                MechanicsHandler.I.Unlock("Classes");

                Game.I.ActionsUi.classesDict.SetDataAvailable();
                Game.I.instructionsHandler.UnlockHint("Classes_intro", false);
                Game.I.instructionsHandler.UnlockHint("Jobs_classes", false);
            }

            if (_def.IsDwelling() && _def.SpecificPipFilters.raceDefinition != null)
            {
                MechanicsHandler.I.Unlock("Races");
                Game.I.ActionsUi.racesDict.SetDataAvailable();
                Game.I.instructionsHandler.UnlockHint("Races", false);
            }
            // Harsh terrain filters and the Fertile terrain filter both lead to the same
            // BuildingTerrains hint.
            if (_def.buildableTrait.terrainFilters.onlyOfDefinitions.Any(d => d.harsh))
            {
                Game.I.instructionsHandler.UnlockHint("BuildingTerrains", false);
            }
            if (_def.buildableTrait.terrainFilters.onlyOfDefinitions.Any(d => string.Equals(d.Name, "Fertile")))
            {
                Game.I.instructionsHandler.UnlockHint("BuildingTerrains", false);
            }
            if (_def.IsAnUpgrade())
            {
                Game.I.instructionsHandler.UnlockHint("Build_upgrade", false);
            }
            if (_def.buildingType2 == BuildingType2.Tasks_Pavementing
                && _def.IsTask())
            {
                Game.I.instructionsHandler.UnlockHint("Build_pavements", false);
            }
            if (_def.HasAnyOutputResources())
            {
                if (_def.OutputResources(0, false).Any(x => x.name == "Water"))
                {
                    Game.I.instructionsHandler.UnlockHint("FertileTerrain", false);
                }
            }
            if (_def.buildingType2 == BuildingType2.Dwelling_Burial)
            {
                Game.I.instructionsHandler.UnlockHint("Burials", false);
            }

            if (_def.buildingType2 == BuildingType2.Dwelling_Prison)
            {
                Game.I.instructionsHandler.UnlockHint("Prisons", false);
            }

            if (_def.HasMultipleExchanges() && !_def.IsDwelling())
            {
                MechanicsHandler.I.Unlock("Action_ChangeProduction");
                // Held back until research initialisation finishes, so starting buildings do not
                // raise this hint.
                if (Game.I.researchHandler._hasInitialisedResearch)
                {
                    Game.I.instructionsHandler.UnlockHint("BuildingExchanges", false);
                }
            }
            if (_def.IsHuntingBuilding)
            {
                MechanicsHandler.I.Unlock("Hunting");
                Game.I.instructionsHandler.UnlockHint("Wild_replenish", false);
            }
            if (_def.IsAnimalDwelling())
            {
                MechanicsHandler.I.Unlock("Herding");
                Game.I.instructionsHandler.UnlockHint("Animals_lure", false);
                Game.I.instructionsHandler.UnlockHint("Animals_growth", false);
            }
            if (_def.IsPlanted)
            {
                MechanicsHandler.I.Unlock("Planting");
                Game.I.instructionsHandler.UnlockHint("Build_plants", false);
            }
            if (_def.IsTask())
            {
                MechanicsHandler.I.Unlock("Tasks");
                Game.I.instructionsHandler.UnlockHint("Build_tasks", false);
            }
            if (_def.IsAnUpgrade())
            {
                Game.I.instructionsHandler.UnlockHint("Build_upgrade", false);
                MechanicsHandler.I.Unlock("BuildingUpgrades");
            }

            // Tier-based mechanics are re-evaluated after every newly known building.
            CheckTierMechanicsUnlock();

            // A dwelling unlocks the creature it spawns. Animal creatures also unlock their wild
            // and child definitions and the Ev_Animal mechanic.
            if (_def.IsDwelling())
            {
                CreatureDefinition creatureToUnlock = _def.spawnedCreatureDefinition;
                if (creatureToUnlock != null)
                {
                    Game.I.unlocksHandler.DirectUnlock(creatureToUnlock);
                }
                if (creatureToUnlock != null && creatureToUnlock.isAnimal)
                {
                    Game.I.unlocksHandler.DirectUnlock(creatureToUnlock.wildDefinition);
                    Game.I.unlocksHandler.DirectUnlock(creatureToUnlock.childDefinition);
                    MechanicsHandler.I.Unlock("Ev_Animal");
                }
            }
        }
        #endregion

        // Skipped while loading, so knowledge restored from a save is not reported as new
        // research.
        if (!Game.I.IsCurrentlyLoading)
        {
            AnalyticsHelper.Send("research_completed", new Dictionary<string, object> { { "buildingDef", _def.name } });
        }
        #endregion
    }

    /// <summary>
    /// Opens research tree sections by tier. Tier 2 opens Growth, tier 4 opens Construction, and
    /// tier 4, or tier 2 in the demo, opens Education. IsTierUnlocked also requires all lower
    /// tiers.
    /// </summary>
    public void CheckTierMechanicsUnlock()
    {
        bool newMechanicsUnlocked = false;
        if (Game.I.researchHandler.IsTierUnlocked(2))
        {
            newMechanicsUnlocked = true;
            Game.I.instructionsHandler.UnlockHint("ResearchSectionUnlock", false);
            MechanicsHandler.I.Unlock("ResearchTree_Growth");
        }
        if (Game.I.researchHandler.IsTierUnlocked(4))
        {
            newMechanicsUnlocked = true;
            Game.I.instructionsHandler.UnlockHint("ResearchSectionUnlock", false);
            MechanicsHandler.I.Unlock("ResearchTree_Construction");
        }
        if (Game.I.researchHandler.IsTierUnlocked(4) || (GConfig.I.demoEnabled && Game.I.researchHandler.IsTierUnlocked(2)))
        {
            newMechanicsUnlocked = true;
            Game.I.instructionsHandler.UnlockHint("ResearchSectionUnlock", false);
            MechanicsHandler.I.Unlock("ResearchTree_Education");
        }

    }

    /// <summary>
    /// An unknown name is ignored without logging.
    /// </summary>
    public void EnableKnowledgeOfBuilding(string name, bool isNovel)
    {
        BuildingDefinition building = buildingsHandler.GetDefinitionByName(name);
        if (building != null)
        {
            EnableKnowledgeOfBuilding(building, isNovel);
        }
    }

    /// <summary>
    /// An unknown ID is ignored without logging.
    /// </summary>
    public void EnableKnowledgeOfBuilding(int defId, bool isNovel)
    {
        BuildingDefinition building = buildingsHandler.GetDefinitionByID(defId);
        if (building != null)
        {
            EnableKnowledgeOfBuilding(building, isNovel);
        }
    }

    /// <summary>
    /// Only the flag and the knowledge cache change. lastDiscoveredBuildings and chosenPaths are
    /// left as they are.
    /// </summary>
    public void DisableKnowledgeOfBuilding(BuildingDefinition _def)
    {
        buildingKnowledgeDict[_def] = false;
        if (couldProduceResourceKnowledgeCache != null) { couldProduceResourceKnowledgeCache.Clear(); }
    }

    /// <summary>
    /// Returns a new list of the IDs of known definitions on each call.
    /// </summary>
    public List<int> GetKnownBuildingsDefs()
    {
        List<int> bint = new List<int>();
        foreach (var buildingDef in buildingKnowledgeDict.Keys)
        {
            if (buildingKnowledgeDict[buildingDef])
            {
                bint.Add(buildingDef.ID);
            }
        }
        return bint;
    }

    /// <summary>
    /// Under the AllBuildingsUnlocked cheat it returns the handler's list instead of the shared
    /// buffer.
    /// </summary>
    public List<BuildingDefinition> GetKnownBuildings()
    {
        if (TConfig.I.AllBuildingsUnlocked)
        {
            return Game.I.buildingsHandler.GetAllDefinitions();
        }
        knownBuildings.Clear();
        foreach (var buildingDef in buildingKnowledgeDict.Keys)
        {
            if (buildingKnowledgeDict[buildingDef])
            {
                knownBuildings.Add(buildingDef);
            }
        }
        return knownBuildings;
    }

    public List<BuildingDefinition> GetUnknownBDefs()
    {
        // Because HasKnowledgeOf treats CantBeBuilt definitions as unknown, they always appear in
        // this result.
        return Game.I.buildingsHandler.GetAllDefinitions_NoAlloc().Where(x => !HasKnowledgeOf(x)).ToList();
    }

    /// <summary>
    /// Lazy, so the tiers are walked again on each enumeration.
    /// </summary>
    public IEnumerable<BuildingResearchContainer> GetAllBuildingContainersInTiers(bool upgradesToo = false)
    {
        foreach (var tier in GetAllTiers())
        {
            foreach (var container in tier.GetAllContainers(upgradesToo))
            {
                yield return container;
            }
        }
    }

    /// <summary>
    /// Includes upgrade containers and skips null slots in a container.
    /// </summary>
    public IEnumerable<BuildingDefinition> GetAllBuildingDefinitionInTiers()
    {
        foreach (var tier in GetAllTiers())
        {
            var containers = tier.GetAllContainers(true);
            for (int iCont = 0; iCont < containers.Count; ++iCont)
            {
                BuildingResearchContainer container = containers[iCont];

                var defs = container.GetAllDefinitions();
                for (int iDef = 0; iDef < defs.Count; ++iDef)
                {
                    BuildingDefinition def = defs[iDef];
                    if (def != null)
                    {
                        yield return def;
                    }
                }
            }
        }
    }
    #endregion

    #region GUI
    public void StartPhaseGathering()
    {
        CheckResearchEnabling();
    }

    /// <summary>
    /// Asks the bar to check enabling only when research is enabled, the bar is not yet enabled,
    /// and it is not pass-turn time. It is called from Initialise and at every gathering phase.
    /// </summary>
    public void CheckResearchEnabling()
    {
        if(!GConfig.I.EnabledResearch)
        {
            return;
        }
        if (researchBarGUI.IsEnabled())
        {
            return;
        }
        if (Game.I.IsAnyPassTurnTime())
        {
            return;
        }
        researchBarGUI.CheckEnabling();
    }

    #endregion

    #region Control
    /// <summary>
    /// Research is available after the research tutorial section, after research has started, or
    /// when a building that exists or is in progress has science as its first output.
    /// </summary>
    public bool IsAvailable()
    {
        if (Game.I.tutorialController.IsSectionCompleted(TutorialController.TutorialSection.Research))
        {
            return true;
        }
        return _hasStartedResearch || MayWeResearchToday();
    }

    bool MayWeResearchToday()
    {
        bool mayWeResearchToday = false;
        foreach (var b in Game.I.buildingsHandler.AllBuildings())
        {
            if (b.IsBuilt || b.IsWip)
            {
                // Only the first output resource is compared with the science type.
                if (b.HasOutputResources()
                    && b.outputResources[0].type == scienceResourceType)
                {
                    mayWeResearchToday = true;
                    break;
                }
            }
        }
        return mayWeResearchToday;
    }

    /// <summary>
    /// Daily completion step. For example, 55 points against a target of 40 leaves 15, which
    /// becomes overflow, and the research then completes. Notification, clearing the turn flag and
    /// showing pending unlocks follow in that order.
    /// </summary>
    public IEnumerator CheckDailyCompletionCO()
    {
        if (!GConfig.I.EnabledResearch)
        {
            yield break;
        }
        if (_currentIsCompleted)
        {
            _currentPoints -= targetPoints;
            overflowPoints = _currentPoints;
            CompleteCurrentResearch();
        }

        if (Config.PRODUCTION_DURING_PASS_TURN)
        {
            NotifyLastDiscoveredBuildings();
        }

        ClearLastTurnPoints();
        yield return Game.I.passTurnController.ShowPendingUnlocksAndInstructionsCO();
    }

    public void StartNewDay() { }
    /// <summary>
    /// Once something is being researched, SetCurrentResearchingBuilding has already folded the
    /// overflow into _currentPoints, so zeroing it here stops it being added again on a later
    /// selection.
    /// </summary>
    public void StartPhaseMorning() 
    {
        if(!GConfig.I.EnabledResearch)
        {
            return;
        }
        if (IsCurrentlyResearchingSomething())
        {
            overflowPoints = 0;
        }
    }

    #region Points
    /// <summary>
    /// Adds gained points. When everything is discovered the points are dropped, and with no
    /// current research they go into overflow. Otherwise the points are added and completion is
    /// flagged. For example, 30 plus 15 against a target of 40 gives 45, so the bar is animated
    /// from 30 as complete.
    /// </summary>
    public void AddPoints(int addedPoints)
    {       
        if (HasDiscoveredAllBuildings())
        {
            return;
        }
        if (currentlyResearchingDefinitionBuilding == null && !_hasStartedResearch)
        {
            overflowPoints+= addedPoints;
            return;
        }
        else if (currentlyResearchingDefinitionBuilding == null)
        {
            overflowPoints += addedPoints;
            return;
        }
        else
        {
            _hasStartedResearch = true;
        }

        Game.I.statisticsHandler.Increment(StatisticType.N_RESEARCH_POINTS_OBTAINED, addedPoints);
        
        int rPoints = _currentPoints;
        int newRPoints = _currentPoints + addedPoints;

        _currentIsCompleted = (newRPoints >= targetPoints);

        _currentPoints = newRPoints;

        var container = Game.I.researchRandomizer.GetContainerForDefinition(currentlyResearchingDefinitionBuilding);
        // When the definition has no container, it looks for one that is an alternativeTo it, or
        // vice versa, and has a container. It then switches research to that container's first
        // definition, which reloads _currentPoints and targetPoints from that container before
        // they are stored below.
        if(container == null)
        {
            Debug.LogError("Null container - hotfix with available building instead");
            //THIS IS A HOTFIX!!! The building is available but not the right one... Get the available one
            foreach (var d in Game.I.buildingsHandler.GetAllDefinitions_NoAlloc())
            {
                if (d.alternativeTo == currentlyResearchingDefinitionBuilding
                    || currentlyResearchingDefinitionBuilding.alternativeTo == d)
                {
                    BuildingResearchContainer availableContainer = Game.I.researchRandomizer.GetContainerForDefinition(d);
                    if (availableContainer != null)
                    {
                        SetCurrentResearchingBuilding(availableContainer.GetFirstDefinition());
                        container = availableContainer;
                    }
                }
            }


        }

        if (container != null)
        {
            // Stored per container so that re-selecting it later restores the progress.
            containerCurrentPoints[container.Id] = _currentPoints;
        }

        StartCoroutine(researchBarGUI.AdvanceCompletionCO(rPoints, addedPoints, targetPoints, _currentIsCompleted));
    }

    /// <summary>
    /// Only redraws the bar; _currentPoints is not changed.
    /// </summary>
    public void ForceCurrentPoints(int currentPoints)
    {
        researchBarGUI.ForcePoints(currentPoints, targetPoints);
    }

    /// <summary>
    /// Plays the tree completion for each definition gathered since the last call. Right after
    /// starting a new game or loading, the list is discarded instead, so starting and restored
    /// knowledge is not animated. test bypasses that check.
    /// </summary>
    public void NotifyLastDiscoveredBuildings(bool test = false)
    {
        if (lastDiscoveredBuildings.Count == 0)
        {
            return;
        }
        if (!test)
        {
            if (Game.I.WeJustStartedNewGame() || Game.I.HasJustLoadedData())
            {
                lastDiscoveredBuildings.Clear();
                return;
            }
        }
        
        foreach (var building in lastDiscoveredBuildings)
        {
            Game.I.researchTree.CompleteResearchOf(building);
        }

        lastDiscoveredBuildings.Clear();
    }
    
    public Transform GetBarTransform()
    {
        return researchBarGUI.transform;
    }
    #endregion

    #region Checker
    /// <summary>
    /// True if any known definition has this type. The AllBuildingsUnlocked cheat makes it true
    /// regardless.
    /// </summary>
    public bool HasKnowledgeOf(BuildingType2 bType2)
    {
        bool hasKnowOfType2 = false;
        foreach (KeyValuePair<BuildingDefinition, bool> pair in buildingKnowledgeDict)
        {
            BuildingDefinition def = pair.Key;
            if (def.buildingType2 == bType2)
            {
                if (pair.Value == true)
                {
                    hasKnowOfType2 = true;
                    break;
                }
            }
        }

        return TConfig.I.AllBuildingsUnlocked || hasKnowOfType2;
    }

    public bool HasKnowledgeOf(BuildingDefinition _def)
    {
        return HasKnowledgeOf(_def, true);
    }
    
    /// <summary>
    /// A null definition logs and returns false, and CantBeBuilt definitions always return false,
    /// even under the cheat. A missing key also returns false, cheat or not, and is added at false
    /// only when errorIfNotFound is set.
    /// </summary>
    public bool HasKnowledgeOf(BuildingDefinition _def, bool errorIfNotFound)
    {
        if (ObjectUtils.IsNull(_def))
        {
            Debug.LogError("trying to check knowledge of NULL Definition!");
            return false;
        }
        if (_def.CantBeBuilt)
        {
            return false;
        }
        if (!buildingKnowledgeDict.ContainsKey(_def))
        {
            if (errorIfNotFound)
            {
                Debug.LogWarning("no building knowledge value for definition " + _def.name + ". Adding it now at false.");
                buildingKnowledgeDict[_def] = false;
            }
            return false;
        }
        return (TConfig.I.AllBuildingsUnlocked || buildingKnowledgeDict[_def]);
    }

    public bool IsCurrentlyResearching(BuildingDefinition _def)
    {
        return (_def == currentlyResearchingDefinitionBuilding);
    }

    public bool IsCurrentlyResearchingSomething()
    {
        return currentlyResearchingDefinitionBuilding != null;
    }

    /// <summary>
    /// True when there are no prerequisites or when any single one is known; the check is any-of,
    /// not all-of.
    /// </summary>
    public bool CanReachWithKnown(BuildingDefinition _def)
    {
        var prereqs = _def.GetAllPrerequisites();

        bool prereqIsKnown = false;
        for(int P = 0; P < prereqs.Count; P++)
        {
            BuildingDefinition pre = prereqs[P];
            if(HasKnowledgeOf(pre))
            {
                prereqIsKnown = true;
                break;
            }
        }

        return (prereqs.Count == 0) | prereqIsKnown;
    }

    /// <summary>
    /// Rebuilds chosenPaths from saved data. Group ids of known buildings come first, then group
    /// ids of container choices whose tag is not already covered by a known building. For example,
    /// a known building with tag x and group g1 causes a container choice with tag x and group g2
    /// to be skipped. Distinct removes repeated group ids.
    /// </summary>
    public void RefreshPathsFromIDs(Dictionary<int,int> rContainerSelectionChoicesDefID, KnownResearchBuildingData[] knownResearchBuildingDatas)
    {
        var list_rTags = new List<string>();
        var list_rGroupIds = new List<string>();

        foreach(var knownData in knownResearchBuildingDatas)
        {
            BuildingDefinition def = Game.I.buildingsHandler.GetDefinitionByID(knownData.defID);
            if (def == null)
            {
                continue;
            }
            if(SkipResearchPaths(def))
            {
                continue;
            }

            if (DConfig.I.researchRandomizerVerbose)
            {
                Debug.LogError("We already defined usage of " + def.researchUsageGroupId + " due to def " + def.name + " being KNOWN");
            }

            list_rGroupIds.Add(def.researchUsageGroupId);
            list_rTags.Add(def.researchUsageTag);
        }
        
        foreach (int defID in rContainerSelectionChoicesDefID.Values)
        {
            if(defID == 0)
            {
                continue;
            }
            var def = Game.I.buildingsHandler.GetDefinitionByID(defID);

            if (def == null || SkipResearchPaths(def))
            {
                continue;
            }

            if (list_rTags.Contains(def.researchUsageTag))
            {
                continue;
            }
            if (DConfig.I.researchRandomizerVerbose)
            {
                Debug.LogError("We already defined usage of " + def.researchUsageGroupId + " due to def " + def.name + " being SET IN CONTAINER");
            }

            list_rGroupIds.Add(def.researchUsageGroupId);
        }

        chosenPaths = list_rGroupIds.Distinct().ToArray();

    }

    /// <summary>
    /// Definitions excluded from path logic: no tag, no group id, a nonzero group slot,
    /// elderExclusiveNoRandom, or exclusive to another elder unless the RandomWorld trait is
    /// present.
    /// </summary>
    bool SkipResearchPaths(BuildingDefinition def)
    {
        if (string.IsNullOrEmpty(def.researchUsageTag))
        {
            return true;
        }

        if (string.IsNullOrEmpty(def.researchUsageGroupId))
        {
            return true;
        }

        if (def.researchUsageGroupIdSlot != 0)
        {
            return true;
        }

        if(def.elderExclusiveNoRandom)
        {
            return true;
        }
        if(!Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.RandomWorld) && def.ExclusiveToOtherElder)
        {
            return true;
        }

        return false;
    }


    /// <summary>
    /// Makes sure every research usage tag among unlocked definitions has at least one chosen
    /// group, and picks one at random when none is. Existing choices are kept, and newGame starts
    /// from an empty set. Each definition adds its group id, so repeated ids stay in the list
    /// passed to ChooseOne.
    /// </summary>
    public void RefreshPaths(bool newGame = false)
    {
        if (newGame)
        {
            chosenPaths = new string[] { };
        }

        var paths = new Dictionary<string, StringList>();

        foreach (BuildingDefinition def in Game.I.buildingsHandler.GetAllUnlockedDefinitions())
        {
            if(SkipResearchPaths(def))
            {
                continue;
            }
            if (!paths.ContainsKey(def.researchUsageTag))
            {
                paths.Add(def.researchUsageTag, new StringList());
            }
            paths[def.researchUsageTag].Add(def.researchUsageGroupId);
        }

        var new_chosenPaths = new List<string>();
        new_chosenPaths.AddRange(chosenPaths);
        foreach (var pair in paths)
        {
            var groupIds = pair.Value;
            bool foundOneUsageThatIsChosen = false;
            foreach (string groupId in groupIds)
            {
                if (new_chosenPaths.Contains(groupId))
                {
                    foundOneUsageThatIsChosen = true;
                    break;
                }

                if (chosenPaths.Contains(groupId))
                {
                    foundOneUsageThatIsChosen = true;
                    break;
                }
            }

            if (!foundOneUsageThatIsChosen)
            {
                var chosen = RandomUtilities.ChooseOne(groupIds);
                new_chosenPaths.Add(chosen);
                if (DConfig.I.researchRandomizerVerbose)
                {
                    Debug.Log("ResearchRandomizer: from key " + pair.Key + ", chosen path " + chosen +
                        " out of " + groupIds.ToJoinedString());
                }
            }
        }

        // Choices only ever accumulate here; RefreshPathsFromIDs is what rebuilds the set from
        // saved data.
        chosenPaths = new_chosenPaths.ToArray();

        if (DConfig.I.researchRandomizerVerbose)
        {
            Debug.Log("ResearchRandomizer: Chosen paths are " + chosenPaths.ToJoinedString());
        }

    }
    /// <summary>
    /// Decides in this order. The cheat returns true. An elder override trait whose tag matches
    /// decides alone, with the named building allowed and the others refused. A building known from
    /// the start for the elder, or one with no group id, passes. Otherwise it needs its group among
    /// chosenPaths (compared case-insensitively), or the building must already be known.
    /// </summary>
    public bool HasItsPathSupported(BuildingDefinition _def)
    {

        if (TConfig.I.AllBuildingsUnlocked)
        {
            return true;
        }

        //First check if its tag is overriden by elder traits... override overrides all!
        var traits = Game.I.elderDefinitionHandler.GetTraitsFast<ChangeBuildingElderTrait>();
        foreach (var trait in traits)
        {
            foreach (var change_bPair in ((ChangeBuildingElderTrait)trait).List)
            {
                if (string.Equals(_def.researchUsageTag, change_bPair.ResearchTagOverride, System.StringComparison.OrdinalIgnoreCase)
                    && _def == change_bPair.ChosenBuilding)
                {
                    if (DConfig.I.researchRandomizerVerbosePaths)
                    {
                        Debug.Log(_def.name + " MUST be chosen for " + _def.researchUsageTag);
                    }
                    return true;

                }
                else if (string.Equals(_def.researchUsageTag, change_bPair.ResearchTagOverride, System.StringComparison.OrdinalIgnoreCase)
                    && _def != change_bPair.ChosenBuilding)
                {
                    if (DConfig.I.researchRandomizerVerbosePaths)
                    {
                        Debug.Log(_def.name + " cannot be chosen for " + _def.researchUsageTag + " as we have as override " + change_bPair.ChosenBuilding);
                    }
                    return false;
                }
            }
        }

        var subtraits = Game.I.elderDefinitionHandler.GetTraitsFast<KnownBuildingsElderTrait>();
        foreach (var trait in subtraits)
        {
            foreach (var _defKnown in ((KnownBuildingsElderTrait)trait).KnownBuildings)
            {
                if (_defKnown.ID == _def.ID)
                {
                    if (DConfig.I.researchRandomizerVerbosePaths)
                    {
                        Debug.Log(_def.name + " MUST be chosen as it is known from the start for this elder");
                    }
                    return true;
                }
            }
        }



        if (string.IsNullOrEmpty(_def.researchUsageGroupId))
        {
            return true;
        }
        


        foreach (string chosenPath in chosenPaths)
        {
            if (string.Equals(chosenPath, _def.researchUsageGroupId, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
        }

        if (HasKnowledgeOf(_def))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Filters container options in this order: the specific ID check, locked, mechanic locked,
    /// elder-exclusive (only when prerequisites must be chosen), and then path support. A
    /// definition with no prerequisites passes. Otherwise at least one prerequisite must already be
    /// chosen in containers or, when prerequisitesMustBeChosen is false, must itself pass this
    /// check recursively with false.
    /// </summary>
    public bool CouldSelectAsContainerChoice(BuildingDefinition _def, bool prerequisitesMustBeChosen = true)
    {
        if(_def.ID == 413 && Game.I.elderDefinitionHandler.GetCurrentElderDefinition().ID == 24)
        {
            if (DConfig.I.researchRandomizerVerbosePaths)
            {
                Debug.Log("ResearchRandomizer: " + _def.name + (" cannot be selected - Captain Hack for Signpost"));
            }
            return false;
        }

        if(!_def.IsUnlocked())
        {
            if(DConfig.I.researchRandomizerVerbosePaths)
            {
                Debug.Log("ResearchRandomizer: " + _def.name + (" cannot be selected as random choice as it is LOCKED."));
            }
            return false;
        }
        if(_def.UnlockingMechanic != null && !_def.UnlockingMechanic.IsUnlocked())
        {
            if (DConfig.I.researchRandomizerVerbosePaths)
            {
                Debug.Log("ResearchRandomizer: " + _def.name + (" cannot be selected as random choice as its MECHANIC is LOCKED."));
            }
            return false;
        }
        if(prerequisitesMustBeChosen && _def.ExclusiveToOtherElder)
        {
            if (DConfig.I.researchRandomizerVerbosePaths)
            {
                Debug.Log("ResearchRandomizer: " + _def.name + (" cannot be selected as random choice as it is ELDER EXCLUSIVE to ")
                    + _def.exclusiveToElder.name);
            }
            return false;
        }

        if (!HasItsPathSupported(_def))
        {
            if (DConfig.I.researchRandomizerVerbosePaths)
            {
                Debug.Log("ResearchRandomizer: " + _def.name + (" has path not supported (path required is " + _def.researchUsageGroupId) + ").");
            }
            return false;
        }

        var prereqs = _def.GetAllPrerequisites();

        if (prereqs.Count == 0)
        {
            if (DConfig.I.researchRandomizerVerbosePaths)
            {
                Debug.Log("ResearchRandomizer: " + _def.name + (" has path supported, as it has no prereqs."));
            }
            return true;
        }

        bool prereqIsChosenInContainers = false;
        foreach (BuildingDefinition pre in prereqs)
        {
            if (researchRandomizer.HasChosenInContainers(pre)
                || (!prerequisitesMustBeChosen && CouldSelectAsContainerChoice(pre, false)))
            {
                prereqIsChosenInContainers = true;
                if (DConfig.I.researchRandomizerVerbosePaths)
                {
					Debug.Log("ResearchRandomizer: " + _def.name + (" has path supported, as ") + pre.name + " is researched as prereq.");
				}
                break;
            }
        }

        if (!prereqIsChosenInContainers)
        {
			if (DConfig.I.researchRandomizerVerbosePaths)
            {
				Debug.Log("ResearchRandomizer: " + _def.name + (" has path NOT supported, as no prerequisite is researched among ") + prereqs.ToJoinedString());
			}
            return false;
        }

		if (DConfig.I.researchRandomizerVerbosePaths)
        {
			Debug.Log("ResearchRandomizer: " + _def.name + (" has path supported."));
		}
        return true;
    }


    public bool HasStartedResearch()
    {
        return _hasStartedResearch;
    }

    /// <summary>
    /// The cheat returns true, and before initialisation it returns false. The demo skips tiers at
    /// or above demoMaxResearchTier, and only non-upgrade containers are checked. A container with
    /// some unlocked definition whose path is supported, while its current definition is still
    /// unknown, means discovery is not finished.
    /// </summary>
    public bool HasDiscoveredAllBuildings()
    {
        if (TConfig.I.AllBuildingsUnlocked)
        {
            return true;
        }
        if(!_hasInitialisedResearch)
        {
            return false;
        }

        var tiers = GetAllTiers();
        foreach (ResearchTier tier in tiers)
        {
            if(GConfig.I.demoEnabled && tier.index >= GConfig.I.demoMaxResearchTier)
            {
                continue;
            }
            var containers = tier.GetAllContainers(false);
            for (int c = 0; c < containers.Count; ++c)
            {
                BuildingResearchContainer container = containers[c];
                if (!container.AllLocked())
                {
                    bool pathIsSupported = true;
                    foreach(var def in container.GetAllUnlockedDefinitions())
                    {
                        if (HasItsPathSupported(def))
                        {
                            pathIsSupported = false;
                            break;
                        }
                    }
                    if (!pathIsSupported && !this.HasKnowledgeOf(container.CurrentDefinition))
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// The player should be prompted only when nothing is being researched, something remains, the
    /// bar is enabled, next turn yields science, and this is not the tutorial scene.
    /// </summary>
    public bool ShouldResearchSomething()
    {
        if (IsCurrentlyResearchingSomething())
        {
            return false;
        }
        else if (HasDiscoveredAllBuildings())
        {
            return false;
        }
        else if (!researchBarGUI.IsEnabled())
        {
            return false;
        }
        else if (Game.I.resourcesHandler.GetNextTurnGain(Game.I.resourcesHandler.scienceResourceType) == 0)
        {
            return false;
        }
        else if (Config.IN_TUTORIAL_SCENE)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Caches per resource type, cleared whenever knowledge is enabled or disabled.
    /// </summary>
    public Dictionary<ResourceType, bool> couldProduceResourceKnowledgeCache = new Dictionary<ResourceType, bool>();
    public Dictionary<ResourceType, bool> couldProduceResourceCurrentCache = new Dictionary<ResourceType, bool>();
    /// <summary>
    /// The current-buildings mode computes fresh on each call, because its cache is emptied right
    /// after the lookup. The knowledge mode keeps its answer until knowledge changes, and under the
    /// cheat it is always true.
    /// </summary>
    public bool CouldProduceResource(ResourceType resType, bool withCurrentBuildings = false)
    {
        if (withCurrentBuildings)
        {
            if (couldProduceResourceCurrentCache.ContainsKey(resType))
            {
                return couldProduceResourceCurrentCache[resType];
            }
            couldProduceResourceCurrentCache[resType] = _CouldProduceResource(resType, withCurrentBuildings);
            bool res = couldProduceResourceCurrentCache[resType];
            couldProduceResourceCurrentCache.Clear();
            return res;
        }
        else
        {
            if (TConfig.I.AllBuildingsUnlocked)
            {
                return true;
            }
            if (couldProduceResourceKnowledgeCache.ContainsKey(resType))
            {
                return couldProduceResourceKnowledgeCache[resType];
            }
            couldProduceResourceKnowledgeCache[resType] = _CouldProduceResource(resType, withCurrentBuildings);
            return couldProduceResourceKnowledgeCache[resType];
        }
    }

    /// <summary>
    /// In current-buildings mode an existing building counts only if its definition is also known.
    /// </summary>
    bool _CouldProduceResource(ResourceType resType, bool withCurrentBuildings)
    {
        if (withCurrentBuildings)
        {
            for (int b = 0; b < Game.I.buildingsHandler.currentBuildings.Count; b++)
            {
                var instance = Game.I.buildingsHandler.currentBuildings[b];
                if (HasKnowledgeOf(instance.definition) && CanProduce(instance.definition, resType))
                {
                    return true;
                }
            }
        }
        else
        {
            foreach (var def in buildingKnowledgeDict.Keys)
            {
                if (HasKnowledgeOf(def) && CanProduce(def, resType))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// For trait or class types, a definition matches on the type itself or any specific resource
    /// among all info-exchange outputs, or on a specific resource in the regular exchange outputs.
    /// Solid types need a direct match in the regular exchange outputs.
    /// </summary>
    bool CanProduce(BuildingDefinition def, ResourceType resType)
    {
        var specificResources = resType.SpecificResources;
        if (resType.IsTraitOrClass)
        {
            //use all outputs including those from traits
            foreach (var res in def.GetOutputsFromAllInfoExchanges())
            {
                if (res.type == resType
                    || specificResources.Contains(res.type))
                {
                    return true;
                }
            }
            foreach (var res in def.GetOutputsFromAllExchanges())
            {
                if (specificResources.Contains(res.type))
                {
                    return true;
                }
            }
        }
        else
        {
            //just solid resources, others are covered by above
            foreach (var res in def.GetOutputsFromAllExchanges())
            {
                if (res.type == resType)
                {
                    return true;
                }
            }
        }
        return false;
    }
    #endregion

    #region Params get-set
    public void ForceStartedResearch(bool choice)
    {
        _hasStartedResearch = choice;
    }
    /// <summary>
    /// True if any known definition of this first-level type is still marked as a novel option.
    /// </summary>
    public bool HasNewDiscoveryOfType1(BuildingType bt)
    {
        foreach (BuildingDefinition def in GetKnownBuildings())
        {
            if (def.buildingType1 == bt && def.IsNovelOption())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same as above, but for the second-level type.
    /// </summary>
    public bool HasNewDiscoveryOfType2(BuildingType2 bt)
    {
        foreach (BuildingDefinition def in GetKnownBuildings())
        {
            if (def.buildingType2 == bt && def.IsNovelOption())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True only if this tier and every tier with a lower index are unlocked. For example,
    /// IsTierUnlocked(3) checks tier 3 and then tiers 0, 1 and 2.
    /// </summary>
    public bool IsTierUnlocked(int iTier)
    {
        ResearchTier t = GetTier(iTier);

        bool isUnlocked = t.IsUnlocked();
        for(int t2 = 0; t2 < t.index; t2++)
        {
            isUnlocked &= GetTier(t2).IsUnlocked();
        }
        return isUnlocked;
    }
    #endregion

    /// <summary>
    /// Re-runs the selection so that the points are reloaded from the container plus overflow and
    /// the bar is redrawn.
    /// </summary>
    public void RefreshCurrentPoints()
    {
        if (!IsCurrentlyResearchingSomething())
        {
            return;
        }
        SetCurrentResearchingBuilding(GetCurrentResearchingBuilding());
    }
    #endregion

    /// <summary>
    /// True when some known task definition adds exactly this terrain.
    /// </summary>
    public bool CanGenerateTerrain(TerrainDefinition terrainTrait)
    {
        foreach(var def in GetKnownBuildings())
        {
            if(def.IsTask() && def.TaskAddsTerrain && def.taskEffectTerrainDefinition == terrainTrait)
            {
                return true;
            }
        }
        return false;
    }
}
