/*
 * Keeps a building's special states, trait queries, load-time reserves, creatures placed inside,
 * delayed callbacks and entry count. CheckSSConstraints sets off-season, abandoned and unreachable
 * states in that order, and the reachability change adds or removes the building's road. Trait
 * questions (special states, events, custom actions) all go through
 * GatherAllAffectingBuildingTraits, which clears and refills paramTraitsCache on every call. Keep
 * a returned list only until the next gather. The reserve loaders act only when
 * GConfig.I.spendOnCommit is on. Creature entry and exit counts switch dwelling living FX at the
 * zero boundary.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

public partial class Building
{
    public static bool VERBOSE_ANIM = false;
    public static bool TASKS_MAY_REQUIRE_PROFESSIONALS = true;
    public static bool DEBUG_SPECIAL_STATES = false;
    public static UIDFactory UIDs = new UIDFactory();
    /// <summary>
    /// Set only by CheckSSConstraints, and only for its second TestAbandoned call; it is cleared
    /// right after, so every other reader sees false.
    /// </summary>
    public static bool CHECK_FOR_FUTURE_ABANDONED = false;
    private static bool FIX_ENHANCERS = true;
    public static bool FIX_EXCHANGES_INIT_AT_START_TURN = true;
    public static bool PLAN_SEPARATE_FROM_WORKER = true;
    private static List<Pipo> fallbacks = new List<Pipo>();
    private static List<Pipo> freedPips = new List<Pipo>();
    private static List<Building> freedBuildings = new List<Building>();
    private static List<WorkAction> freedActions = new List<WorkAction>();
    private static List<int> freedParams = new List<int>();
    private static List<Pipo> freeWorkables_cache = new List<Pipo>();
    private static List<Pipo> pipsThatCouldReplace_TryForceRemovalFromJobs = new List<Pipo>();
    public static bool VERBOSE_FORCE_REMOVAL = true;
    public static List<Pipo> pipsThatCouldReplace_TryFreeingPipo = new List<Pipo>();
    public static bool ALLOW_FORCE_REMOVAL_OF_JOB = true;
    public static bool ALLOW_FORCE_REMOVAL_FROM_SPECIAL_ACTIONS = true;
    public static bool ALLOW_FORCE_REMOVAL_ON_SPECIAL_ACTIONS = true;
    public static bool ALWAYS_TRY_TO_SWITCH_JOB = true;
    public static bool EXPAND_RESOURCES_FROM_INPUTS = false;
    public static bool ALWAYS_SKIP_ACTION_ANIMATIONS = true;
    /// <summary>
    /// When false, CheckSSConstraints returns at once for pip dwellings, so they get none of the
    /// three states.
    /// </summary>
    public static bool NEW_ABANDONED_MECHANIC = true;
    public static bool DEBUG_ABANDONED = false;
    /// <summary>
    /// Turns on the look-ahead abandoned pass in CheckSSConstraints, which shows the abandoned icon
    /// early and refreshes warning signs.
    /// </summary>
    public static bool ALLOW_CHECK_FUTURE_ABANDONED = true;
    public static bool ZERO_PRODUCTION_BECOMES_ABANDONED = false;

    public enum OccupySlotType
    {
        Front,
        Inner,
    }

    /// <summary>
    /// Pairs an action with its resources; RegisterPendingModifications reads only each resource's
    /// type from these.
    /// </summary>
    public struct WorkResList
    {
        public WorkAction WorkAction;
        public List<Resource> Resources;
    }

    #region Special States

    public bool IsAbandonedOrOffSeason
    {
        get
        {
            return HasSpecialState(Game.I.specialStatesHandler.AbandonedBSS) || HasSpecialState(Game.I.specialStatesHandler.OffSeasonBSS);
        }
    }

    /// <summary>
    /// True only for abandoned without off-season. CheckSSConstraints passes abandoned as false
    /// whenever off-season is set, so that pass never asks for both.
    /// </summary>
    public bool IsAbandonedNotOffSeason
    {
        get
        {
            return HasSpecialState(Game.I.specialStatesHandler.AbandonedBSS) && !HasSpecialState(Game.I.specialStatesHandler.OffSeasonBSS);
        }
    }

    public bool IsUnreachable
    {
        get { return HasSpecialState(Game.I.specialStatesHandler.UnreachableBSS); }
    }

    public bool IsReachable
    {
        get { return !IsUnreachable; }
    }

    /// <summary>
    /// Order matters: off-season first and abandoned only when off-season is not set. The
    /// future-abandoned pass only changes the icon, and reachability is checked last so its early
    /// return skips nothing else.
    /// </summary>
    public void CheckSSConstraints()
    {
        // Skip while a placement preview is being positioned.
        if (Game.I.BuildingPlacementHandler.IsChoosingPosition()) return;
        if (!NEW_ABANDONED_MECHANIC && definition.IsPipDwelling()) return;

        bool stateAlreadySet = false;
        bool seasonal, outOfSeason, otherSeasonFlag;
        CheckSeasonalState(out seasonal, out otherSeasonFlag, out outOfSeason);
        // Both flags are already computed, so the non-short-circuit & gives the same result as &&.
        bool offSeason = seasonal & outOfSeason;
        CheckAddSpecialState(offSeason, Game.I.specialStatesHandler.OffSeasonBSS);
        if (offSeason) stateAlreadySet = true;

        // Off-season takes priority: with it set, TestAbandoned is not called and abandoned goes
        // in as false.
        bool abandoned = !stateAlreadySet && TestAbandoned();
        CheckAddSpecialState(abandoned, Game.I.specialStatesHandler.AbandonedBSS);

        if (ALLOW_CHECK_FUTURE_ABANDONED)
        {
            CHECK_FOR_FUTURE_ABANDONED = true;
            // Runs only when the building is neither off-season nor already abandoned. A true
            // result sets only TemporaryStateIcon, not the state itself.
            bool futureAbandoned = !stateAlreadySet && !abandoned && TestAbandoned();
            CHECK_FOR_FUTURE_ABANDONED = false;
            if (futureAbandoned)
            {
                TemporaryStateIcon = Game.I.specialStatesHandler.AbandonedBSS.SpecificIcon;
            }
            // Called after the icon may have changed, so the signs reflect the look-ahead result.
            feedback.CheckShowWarningSigns(false, false, false);
        }

        bool wasUnreachable = HasSpecialState(Game.I.specialStatesHandler.UnreachableBSS);
        bool isUnreachable = TestUnreachable();
        CheckAddSpecialState(isUnreachable, Game.I.specialStatesHandler.UnreachableBSS);
        // Going from unreachable to reachable builds a fresh road from this position. The return
        // skips the deletion branch below.
        if (wasUnreachable && !isUnreachable)
        {
            currentRoad = Game.I.mapController.BuildNewRoadTo(transform.position, this);
            return;
        }
        // Going from reachable to unreachable deletes any existing road, and nulling it stops a
        // second deletion later.
        if (!wasUnreachable && isUnreachable && currentRoad != null)
        {
            Game.I.mapController.DeleteRoad(currentRoad);
            currentRoad = null;
        }
    }

    /// <summary>
    /// True as soon as any affecting trait (own, global immunity, or a neighbour's) marks this
    /// state; an empty list gives false.
    /// </summary>
    public bool IsSusceptibleToSS(BuildingSpecialStateDefinition bssDef)
    {
        List<ParameterizedTrait> affectingTraits = GatherAllAffectingBuildingTraits();
        for (int i = 0; i < affectingTraits.Count; i++)
        {
            if (affectingTraits[i].IsSusceptibleToSS(bssDef)) return true;
        }
        return false;
    }

    public bool BlocksSS(BuildingSpecialStateDefinition bssDef)
    {
        // An unblockable state is never blocked, whatever the traits say.
        if (bssDef.Unblockable) return false;
        List<ParameterizedTrait> affectingTraits = GatherAllAffectingBuildingTraits();
        for (int i = 0; i < affectingTraits.Count; i++)
        {
            if (affectingTraits[i].BlocksSpecialState(bssDef)) return true;
        }
        return false;
    }

    #endregion

    #region Events

    /// <summary>
    /// Attraction, repulsion and immunity scan the same way: one matching affecting trait is
    /// enough. Each call rebuilds the full list, neighbours included.
    /// </summary>
    public bool AttractsEvent(EventDefinition ev)
    {
        List<ParameterizedTrait> affectingTraits = GatherAllAffectingBuildingTraits();
        for (int i = 0; i < affectingTraits.Count; i++)
        {
            if (affectingTraits[i].AttractsEvent(ev)) return true;
        }
        return false;
    }

    public bool RepelsEvent(EventDefinition ev)
    {
        List<ParameterizedTrait> affectingTraits = GatherAllAffectingBuildingTraits();
        for (int i = 0; i < affectingTraits.Count; i++)
        {
            if (affectingTraits[i].RepelsEvent(ev)) return true;
        }
        return false;
    }

    public bool ImmuneToEvent(EventDefinition ev)
    {
        List<ParameterizedTrait> affectingTraits = GatherAllAffectingBuildingTraits();
        for (int i = 0; i < affectingTraits.Count; i++)
        {
            if (affectingTraits[i].ImmuneToEvent(ev)) return true;
        }
        return false;
    }

    #endregion

    #region Traits

    public DynamicTraits DynamicTraits
    {
        get { return dynamicTraits; }
        // Swapping the whole container also refreshes the traits UI.
        set
        {
            dynamicTraits = value;
            RefreshTraitsUI();
        }
    }

    public void AddDynamicTrait(ParameterizedTrait ptr, int duration = 0)
    {
        // The trait is marked encountered before it is added; duration is passed straight to
        // DynamicTraits.Add.
        ptr.trait.SetEncountered();
        DynamicTraits.Add(ptr, duration);
        RefreshTraitsUI();
    }

    public void RemoveDynamicTrait(ParameterizedTrait ptr)
    {
        DynamicTraits.Remove(ptr);
        RefreshTraitsUI();
    }

    public void RefreshTraitsUI()
    {
        // Refreshing only hides the traits panel in infoUI.
        infoUI.HideTraits();
    }

    public bool HasDynTraits()
    {
        return dynamicTraits.Any();
    }

    /// <summary>
    /// Lazily yields the trait of each dynamic pair in stored order.
    /// </summary>
    public IEnumerable<ParameterizedTrait> DynamicParTraits
    {
        get
        {
            for (int iTrait = 0; iTrait < DynamicTraits.Pairs.Count; iTrait++)
            {
                DynamicTraits.TraitPair pair = DynamicTraits.Pairs[iTrait];
                yield return pair.ptr;
            }
        }
    }

    /// <summary>
    /// Definition traits come first, then dynamic traits. The same cache instance is returned each
    /// time, so an earlier result is overwritten by the next call.
    /// </summary>
    public List<ParameterizedTrait> GatherAllBuildingTraits()
    {
        paramTraitsCache.Clear();
        for (int i = 0; i < definition.AllTraits.r.Count; i++)
        {
            paramTraitsCache.Add(definition.AllTraits.r[i]);
        }
        for (int i = 0; i < DynamicTraits.Pairs.Count; i++)
        {
            paramTraitsCache.Add(DynamicTraits.Pairs[i].ptr);
        }
        return paramTraitsCache;
    }

    /// <summary>
    /// Builds on GatherAllBuildingTraits and appends global traits, but only SSImmunity ones. Then,
    /// for each other current building, it appends every trait whose neighbour grid covers this
    /// cell. Example: if building B has a trait whose conditionGridType neighbours include A's
    /// cell, A's list gains that trait.
    /// </summary>
    public List<ParameterizedTrait> GatherAllAffectingBuildingTraits()
    {
        GatherAllBuildingTraits();

        for (int i = 0; i < GameElementDefinition.GlobalTraits.Count; i++)
        {
            ParameterizedTrait globalTrait = GameElementDefinition.GlobalTraits[i];
            if (globalTrait.trait is SSImmunity_BuildingTrait)
            {
                paramTraitsCache.Add(globalTrait);
            }
        }

        for (int iBuilding = 0; iBuilding < Game.I.buildingsHandler.currentBuildings.Count; iBuilding++)
        {
            Building other = Game.I.buildingsHandler.currentBuildings[iBuilding];
            // Skipping itself stops its own traits being added a second time.
            if (other == this) continue;

            List<ParameterizedTrait> otherTraits = other.GatherAllBuildingTraits();
            for (int iTrait = 0; iTrait < otherTraits.Count; iTrait++)
            {
                ParameterizedTrait otherTrait = otherTraits[iTrait];
                // Each building trait must be a BuildingTrait for this cast. The grid type decides
                // which cells count as neighbours.
                List<Cell> neighbours = Game.I.grid.GetNeighboursForTraits(other.terrain.cell, ((BuildingTrait)otherTrait.trait).conditionGridType);
                for (int iCell = 0; iCell < neighbours.Count; iCell++)
                {
                    if (neighbours[iCell].Match(terrain.cell))
                    {
                        paramTraitsCache.Add(otherTrait);
                        // Stops at the first matching cell, so each of the other building's traits
                        // is added at most once.
                        break;
                    }
                }
            }
        }
        return paramTraitsCache;
    }

    public bool HasAsCustomAction(WorkAction action)
    {
        // The definition's own custom action is checked before any trait.
        if (definition.CustomAction == action) return true;
        List<ParameterizedTrait> affectingTraits = GatherAllAffectingBuildingTraits();
        for (int i = 0; i < affectingTraits.Count; i++)
        {
            if (affectingTraits[i].HasAsCustomAction(action)) return true;
        }
        return false;
    }

    /// <summary>
    /// The result is cached in extractingTrait. The search covers only definition and dynamic
    /// traits, not neighbours, and takes the first affinity trait. When none exists the cache stays
    /// null and the scan repeats on each call.
    /// </summary>
    public AffinityTerrain_BuildingTrait GetAffinityTerrainTrait()
    {
        if (extractingTrait != null) return extractingTrait;

        ParameterizedTrait found = null;
        List<ParameterizedTrait> allTraits = GatherAllBuildingTraits();
        for (int i = 0; i < allTraits.Count; i++)
        {
            if (allTraits[i].trait is AffinityTerrain_BuildingTrait)
            {
                found = allTraits[i];
                break;
            }
        }
        extractingTrait = (found != null ? found.trait : null) as AffinityTerrain_BuildingTrait;
        return extractingTrait;
    }

    #endregion

    public GameElementDefinition Definition
    {
        get { return definition; }
    }

    public virtual bool ShouldAnimate
    {
        get
        {
            // The condition reduces to IsBuilt && Activated, then animation also needs production
            // not to be blocked.
            if (IsBuilt && ((IsInMiddleOfMultiStageProduction && Activated) || Activated))
            {
                return !blockedProduction;
            }
            return false;
        }
    }

    public bool CountsForReachability(bool onPostBuildingChoice = false)
    {
        // Counts if present, or if it is the building now being positioned by placement.
        return Present || (Game.I.BuildingPlacementHandler.IsChoosingPosition() && Game.I.BuildingPlacementHandler.CurrentBuilding == this);
    }

    public bool CountsForTraits
    {
        get { return CountsForGameplayPurposes; }
    }

    public bool CountsForGameplayPurposes
    {
        // While any placement is in progress, every building counts, present or not.
        get { return Present || Game.I.BuildingPlacementHandler.IsChoosingPosition(); }
    }

    public void ClearBuilding()
    {
        // Residents are removed from a dwelling before the terrain drops the building.
        if (this is BuildingDwelling)
        {
            (this as BuildingDwelling).RemoveAllFromHome(true, true);
        }
        terrain.ClearBuilding(false, false);
    }

    #region Reserves

    public void LoadGainingReserves()
    {
        // Reserves are restored only when spending happens on commit.
        if (!GConfig.I.spendOnCommit) return;

        WorkAction action = saveData.actionChoice.action;
        // NONE, Use, Build and Plant never reserve gains; other actions do when their logic is a
        // gain action.
        if (action != WorkAction.NONE && action != WorkAction.Use
            && action != WorkAction.Build && action != WorkAction.Plant
            && CurrentActionLogic.IsGainAction)
        {
            ReserveGaining(action, CurrentActionLogic.Cost(true).Resources);
        }
    }

    public void LoadSpendingReserves()
    {
        if (!GConfig.I.spendOnCommit) return;

        WorkAction action = saveData.actionChoice.action;
        switch (action)
        {
            case WorkAction.Build:
            case WorkAction.Plant:
            case WorkAction.Rebuild:
                // Build-type costs are reserved only at stage 0, before any construction stage has
                // passed.
                if (CurrentBuildingStage == 0)
                {
                    ReserveSpending(action, BuildCost);
                }
                break;
            case WorkAction.Task:
                // A non-gain task is reserved only when remainingTurns still equals the full
                // BuildCost.Turns, meaning no turn has elapsed.
                if (!CurrentActionLogic.IsGainAction && saveData.actionChoice.remainingTurns == actionBuildingDef.BuildCost.Turns)
                {
                    ReserveSpending(action, CurrentActionLogic.Cost(true).Resources);
                }
                break;
            case WorkAction.NONE:
            case WorkAction.Use:
                break;
            default:
                // A special action already under way is not reserved again.
                if (!IsInMidSpecialAction && !CurrentActionLogic.IsGainAction)
                {
                    ReserveSpending(action, CurrentActionLogic.Cost(true).Resources);
                }
                break;
        }

        // These run after the reserves, for every action including NONE and Use. The spendOnCommit
        // early return above skips them too.
        InitialiseInOutResources();
        UpdateOutputResources();
        AutoAssignResources();
    }

    /// <summary>
    /// Adds the resource type of every pending spending and gaining entry to the caller's set. The
    /// set removes duplicates across lists.
    /// </summary>
    public void RegisterPendingModifications(HashSet<ResourceType> typesToRefresh)
    {
        for (int i = 0; i < SpendingResLists.Count; i++)
        {
            RegisterPendingModifications(SpendingResLists[i], typesToRefresh);
        }
        for (int i = 0; i < GainingResLists.Count; i++)
        {
            RegisterPendingModifications(GainingResLists[i], typesToRefresh);
        }
    }

    private void RegisterPendingModifications(WorkResList resList, HashSet<ResourceType> typesToRefresh)
    {
        for (int i = 0; i < resList.Resources.Count; i++)
        {
            typesToRefresh.Add(resList.Resources[i].type);
        }
    }

    #endregion

    public void ApplyWind(float currentWindForce)
    {
        // The sprite tick speed uses the magnitude only, while the FX receive the signed force to
        // keep direction.
        float windStrength = Mathf.Abs(currentWindForce);
        if (definition.AffectedByWind)
        {
            feedback.buildingSpriteFeedback.buildingComposite.SetTickSpeed(windStrength);
        }
        if (activeFXGo != null)
        {
            activeFXGo.GetComponent<SpecialFX>().ApplyWind(currentWindForce);
        }
        if (smokeFX != null)
        {
            smokeFX.ApplyWind(currentWindForce);
        }
    }

    #region Placed Inside

    public List<Creature> PlacedInsideCreatures
    {
        get { return placedInsideCreatures; }
    }

    public Creature GetPlacedInside(int i)
    {
        return placedInsideCreatures[i];
    }

    private void InitPlacedInside()
    {
        placedInsideCreatures.Clear();
    }

    public bool HasSpaceForPlacedInside
    {
        // Compares the current count with the definition's welcoming trait value.
        get { return NPlacedInside < NMaxPlacedInside; }
    }

    public int NPlacedInside
    {
        get { return placedInsideCreatures.Count; }
    }

    /// <summary>
    /// Reads the Value of the first PipWelcoming trait in the definition's static traits only. The
    /// definition must have one, since welcomingTrait is used without a null check.
    /// </summary>
    public int NMaxPlacedInside
    {
        get
        {
            BuildingTrait welcomingTrait = null;
            foreach (BuildingTrait trait in definition.traits)
            {
                if (trait is PipWelcoming_BuildingTrait)
                {
                    welcomingTrait = trait;
                    break;
                }
            }
            return welcomingTrait.Value;
        }
    }

    public void AddPlacedInside(Creature c)
    {
        // The creature's link is set before it joins the list, and it is notified last.
        c.placedInsideBuilding.Set(this);
        placedInsideCreatures.Add(c);
        c.OnPlacedInside(true);
    }

    public void RemovePlacedInside(Creature c)
    {
        c.placedInsideBuilding.Unset();
        placedInsideCreatures.Remove(c);
        c.OnPlacedInside(false);
    }

    /// <summary>
    /// Each creature is unlinked and notified, then the list is cleared once, so removal during the
    /// loop can't shift indices.
    /// </summary>
    public void RemoveAllPlacedInside()
    {
        for (int i = 0; i < placedInsideCreatures.Count; i++)
        {
            Creature c = placedInsideCreatures[i];
            c.placedInsideBuilding.Unset();
            c.OnPlacedInside(false);
        }
        placedInsideCreatures.Clear();
    }

    #endregion

    #region Delays

    /// <summary>
    /// Stops the timer but keeps the entry, so Delay can restart it later.
    /// </summary>
    protected void StopDelay(Action action)
    {
        if (delayedActions.ContainsKey(action))
        {
            delayedActions[action].Stop();
        }
    }

    /// <summary>
    /// Stops every timer, then drops all entries.
    /// </summary>
    protected void StopAllDelays()
    {
        foreach (KeyValuePair<Action, DelayedAction> pair in delayedActions)
        {
            pair.Value.Stop();
        }
        delayedActions.Clear();
    }

    /// <summary>
    /// Keyed by delegate: at most one DelayedAction exists per action. Calling again with an equal
    /// delegate restarts the existing timer with the new seconds instead of adding a second one.
    /// </summary>
    protected void Delay(float seconds, Action action)
    {
        if (!delayedActions.ContainsKey(action))
        {
            delayedActions[action] = new DelayedAction();
            delayedActions[action].action = action;
        }
        delayedActions[action].seconds = seconds;
        delayedActions[action].Start();
    }

    #endregion

    #region Creatures Entering

    public bool HasCreaturesEntered
    {
        get { return nCreaturesEntered > 0; }
    }

    public void OnCreatureEntered()
    {
        // Living FX start only when the first creature enters a dwelling.
        if (this is BuildingDwelling && nCreaturesEntered == 0)
        {
            ActivateLivingFXs(true);
        }
        nCreaturesEntered++;
    }

    public void OnCreatureExited()
    {
        nCreaturesEntered--;
        // Clamped so extra exits can't drive the count negative. The FX-off call can then repeat
        // at zero.
        if (nCreaturesEntered < 0) nCreaturesEntered = 0;
        if (this is BuildingDwelling && nCreaturesEntered <= 0)
        {
            ActivateLivingFXs(false);
        }
    }

    #endregion

    #region Workers & Actions

    public int NeededWorkersFor(WorkAction action, int param = 0)
    {
        // Use takes the definition's minimum directly; every other action asks its action logic.
        if (action == WorkAction.Use)
        {
            return definition.neededWorkersMin;
        }
        return Game.I.buildingsHandler.GetActionLogic(action, param, this).Definition.NeededWorkers_Actual(this);
    }

    public bool AcceptsTasks
    {
        get { return IsBuilt || IsRuined; }
    }

    public bool FastTryPerform(WorkAction action)
    {
        ActionLogic logic = ActionLogicFor(action, 0);
        // Returns false when there is no logic or it can't support or perform the action; only
        // then is TryPerform skipped.
        if (logic == null || !logic.SupportsAction(false) || !logic.CouldPerform(false))
        {
            return false;
        }
        return logic.TryPerform(false, null);
    }

    public bool NeedsRefresh { get; set; }

    public void CheckPausing()
    {
        // Pausing rolls back only an action that is mid special action.
        if (IsInMidSpecialAction)
        {
            TryRollbackCurrentAction(false, false);
        }
    }

    void EndActionAndClearIfFake()
    {
        // ActCorrect(0f) runs before the action ends. A definition marked fake-for-action is
        // removed from its terrain afterwards.
        ActCorrect(0f);

        EndAction(false, false);

        if (definition.isFakeForAction)
        {
            terrain.ClearBuilding();
        }
    }

    #endregion
}
