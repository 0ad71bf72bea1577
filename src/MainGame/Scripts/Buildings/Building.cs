/*
 * Holds a building's runtime state and drives its life cycle on the map. SetState runs the exit
 * hook of the old state and then the enter hook of the new one (Planning, Planned, WIP, Built,
 * Ruins), and each hook forwards to the feedback view. Entering Built or Ruins flips presence
 * through SetPresenceState, which switches every static and dynamic trait on or off and asks the
 * placement and map controllers to recompute distances and reachable borders. UID, hitpoints and
 * the action choice live in saveData, which ResetState replaces, so that call wipes them all.
 * UpdateOutputResources recomputes each output's maximum through a fixed chain of modifiers, then
 * feeds the reserved-value refresh and the elder-trait bonus entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cat.Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using UnityEngine.UI;

public partial class Building : GameWorldElement, IGameplayElement, ISSTarget
{
    public bool DEBUG_CONSTRUCTION = false;

    /// <summary>
    /// View side of the building; every Enter/Exit state hook below calls into it, so it must be
    /// assigned before any state transition happens.
    /// </summary>
    public BuildingFeedback feedback;
    public GameElementInfoUI infoUI;

    public BuildingDefinition definition;
    public MapTerrain terrain;
    public bool activated = false; // meaning that we have the requisites to produce and the associated functionality is on (for exampale, a planted has no need to be specifically activated, but it only runs on its produced)

    /// <summary>
    /// Set through SetWeWantActivated, and also set to true when planning starts unless
    /// PLAN_SEPARATE_FROM_WORKER is on.
    /// </summary>
    public bool _weWantThisActivated;
    public bool _wePreferredItActivatedThisTurn;
    public bool _weAutoRemovedWorker;

    /// <summary>
    /// Raised by EnterStateBuilt on every entry into Built, including entries made while a save is
    /// loading.
    /// </summary>
    public bool _notifyJustBuilt = false;

    public bool _wasActivatedLastTurn = false;

    /// <summary>
    /// Serialized as the enum member's name, so renaming a BuildingState member breaks older saves
    /// while reordering members does not.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public BuildingState state;

    /// <summary>
    /// Index into definition.AvailableResourceExchangesList.Item, used by CurrentExchange and
    /// passed to the output computation; ResetState puts it back to 0.
    /// </summary>
    public int currentExchangeId;
    public bool blockedProduction = false;
    /// <summary>
    /// When set, UpdateOutputResources halves each output after the modifiers are added and before
    /// special-state multipliers and worker bonuses apply.
    /// </summary>
    public bool halvedProduction = false;
    public bool allPipsBlocked = false;

    public int CurrentProductionStage = 0;
    /// <summary>
    /// Last maximum returned by RecomputeMaxHipoints. It starts at 0, so the first recompute treats
    /// the whole maximum as a gain.
    /// </summary>
    int prevMaxHitpoints = 0;

    public int loadedInputCreatureUID = -1;

    public BuildingDefinition actionBuildingDef;

    Creature producedCreature;

    /// <summary>
    /// Size of both slot arrays allocated in ResetState; OccupyPosSlot returns -1 once all five of
    /// a kind are taken.
    /// </summary>
    const int MAX_POS_SLOTS = 5;
    /// <summary>
    /// Front slots use this array and Inner slots use the next one; both stay null until ResetState
    /// has run.
    /// </summary>
    bool[] occupiedPosSlotIndices;
    bool[] occupiedInnerIndices;

    /// <summary>
    /// UpdateOutputResources rewrites the max of each entry in place and does nothing at all while
    /// this array is null.
    /// </summary>
    public Resource[] outputResources;
    public Resource[] inputResources;

    FXSmoke smokeFX;

    bool isPresent = false;

    int startExchangeId;

    GameObject activeFXGo;

    bool builtAlready = false;
    bool _hovered = false;

    public bool AdvancingActionsAtMorning;
    public bool isInstantBonus = false;
    public bool isAnimatingAction = false;
    bool hasBookedWorkers = false;
    public bool isWipAdvancing = false;

    public Sprite TemporaryStateIcon;

    static ResourceType _GoodNatureGem = null;

    // for load

    public int[] loadedWorkerSequentialIDs;

    // auxiliary

    List<Resource> insaneInputResources = new List<Resource>();

    // logic

    public static bool DEBUG_PIPO_ASSIGNMENT => PERFORM_ACTION_VERBOSE;
    /// <summary>
    /// Read from the config on every access, so it can change at runtime.
    /// </summary>
    public static bool DEBUG_DAMAGE => DConfig.I.debugBuildingDamage;
    public MapTerrain selectedWorkTerrain;
    int prevProdStage;

    public bool tryRollbackWithError;
    protected bool calledHover;
    bool firstTime;
    List<RoadController.RoadEdge> currentRoad;
    AffinityTerrain_BuildingTrait extractingTrait;
    int nCreaturesEntered;
    public bool skipDesaturation;

    #region
    /// <summary>
    /// Re-applies the smoke offset with the same scale factor as SetupFXs; the two must stay in
    /// step or the smoke jumps when either runs.
    /// </summary>
    void ContinuousCheck()
    {
        // better to be done in Update ensuring it's active only during placement maybe, i mean only the clamp, not refreshing
        if (smokeFX != null)
            smokeFX.transform.localPosition = definition.smokePosition * 0.015625f;
    }
    #endregion

    #region
    /// <summary>
    /// Runs every frame, and highlighting is only requested while the building is hovered.
    /// </summary>
    public void Update()
    {
        if (IsBeingHovered())
        {
            HighlightRelatedCreatures(true);
        }
    }

    #endregion

    #region get data
    /// <summary>
    /// Read from saveData, so after ResetState swaps in fresh save data it holds that object's
    /// value until RegisterUID runs again.
    /// </summary>
    public int UID
    {
        get { return this.saveData.UID; }
    }

    /// <summary>
    /// Draws a new id from the shared Building.UIDs source and records the definition ID beside it
    /// in the save data.
    /// </summary>
    public void RegisterUID()
    {
        this.saveData.UID = Building.UIDs.Get();

        this.saveData.DefID = this.definition.ID;
    }
    #endregion

    /// <summary>
    /// Returns null when the definition declares no outputs or the runtime array is empty;
    /// otherwise seqIndex must be below outputResources.Length.
    /// </summary>
    public ResourceType GetOutputResourceType(int seqIndex = 0)
    {
        if (!definition.HasAnyOutputResources())
            return null;

        if (this.outputResources.Length == 0)
            return null;

        return this.outputResources[seqIndex].type;
    }

    /// <summary>
    /// Lazy sequence: it yields the trait definition of each elder-trait output only for
    /// ElderTraits production that is activated and has reached its final production stage; in
    /// every other case it yields nothing.
    /// </summary>
    public IEnumerable<TraitDefinition> EnumerateProducedActiveTraits()
    {
        if (IsOfProductionType(ProductionType.ElderTraits))
        {
            if (Activated && OutTraitsActivated)
            {
                for (int iOutRes = 0; iOutRes < outputResources.Length; iOutRes++)
                {
                    var outRes = outputResources[iOutRes];

                    if (outRes.IsElderTrait())
                        yield return outRes.type.TraitDef;
                }
            }
        }
    }

    #region load
    /// <summary>
    /// prevResOutputs holds the old maxima in the same order as newResOutputs. For each Use entry
    /// of GainingResLists, changed maxima are copied into that entry. If anything changed, every
    /// output's global total is adjusted by removing the old amount and adding the new one.
    /// Example: old [3,2] and new [4,2] gives Remove 3 then Add 4 for the first type, and Remove 2
    /// then Add 2 for the second, a net gain of one unit of the first type.
    /// </summary>
    void RefreshReservedValues(List<int> prevResOutputs, Resource[] newResOutputs)
    {
        foreach (var wrList in GainingResLists)
        {
            if (wrList.WorkAction == WorkAction.Use)
            {
                bool valuesChanged = false;

                for (int iOutput = 0; iOutput < newResOutputs.Length; iOutput++)
                {
                    if (newResOutputs[iOutput].max != prevResOutputs[iOutput])
                    {
                        Debug.LogWarning(string.Format(
                            "RESOURCES CHANGED FOR {0}: Max is now {1} previous was {2}",
                            name, newResOutputs[iOutput].max, prevResOutputs[iOutput]
                        ), gameObject);

                        valuesChanged = true;

                        wrList.Resources[iOutput].max = newResOutputs[iOutput].max;
                    }
                }

                if (valuesChanged)
                {
                    for (int iOutput = 0; iOutput < newResOutputs.Length; iOutput++)
                    {
                        // Unchanged outputs go through the same remove/add pair, which nets to
                        // zero, so the loop does not need to track which index changed.
                        Game.I.resourcesHandler.Remove(newResOutputs[iOutput].type, prevResOutputs[iOutput]);
                        Game.I.resourcesHandler.Add(newResOutputs[iOutput].type, newResOutputs[iOutput].max);
                    }
                }
            }
        }
    }
    #endregion

    #region pip workers

    /// <summary>
    /// Logic specific to the action wins when it exists; only when it is missing does the check
    /// fall back to the pip's own rule for use, procreation or handyman work.
    /// </summary>
    public bool CanWorkHere(Pipo pipo, WorkAction workAction = WorkAction.Use, int param = 0)
    {
        var actionLogic = ActionLogicFor(workAction, param);

        if (actionLogic != null)
            return actionLogic.CanPipPerformActionInBuilding(pipo);

        switch (workAction)
        {
            case WorkAction.Use:
                return pipo.CanWorkInside(this);
            case WorkAction.Growth:
                return pipo.CanProcreateInside(this);
            default:
                return pipo.CanWorkAsHandyman;
        }
    }
    #endregion

    #region building life-cycle
    /// <summary>
    /// Both stages are reset to 0 by ResetState and EnterStateRuins and can only be changed from
    /// inside the class.
    /// </summary>
    public int CurrentBuildingStage { get; private set; }
    public int TargetBuildingStage { get; private set; }

    public int CurrentHitpoints
    {
        get { return this.saveData.CurrentHitPoints; }
        set { this.saveData.CurrentHitPoints = value; }
    }

    public int MaxHitpoints
    {
        // Every read recomputes, and the recompute can change CurrentHitpoints when the maximum
        // moved since the last call.
        get { return RecomputeMaxHipoints(); }
    }

    // this way upgrades are handled correctly
    public int RecomputeMaxHipoints(bool refreshMaxOnly = false)
    {
        // The maximum is the definition's base plus the hitpoint trait bonus, then filtered by the
        // terrain. The change since the previous maximum is applied to the current hitpoints, so
        // upgrades and downgrades keep the damage taken.
        int maxHP = definition.Hitpoints;

        // this needs to be cached, it's a bit slowish to list the iteration here
        maxHP += definition.ValueFromTraits<HitpointsBonus_BuildingTrait>();

        // this additional bonus is negative and applies to a subset of buildings
        terrain.FilterMaxHitpoints(ref maxHP);

        // Example: previous max 10, current 7, new max 15 gives delta 5 and current 12. Dropping
        // back to 10 gives delta -5 and current 7, clamped to the range 0 to max.
        int deltaHP = maxHP - prevMaxHitpoints;

        // While loading, or when only the maximum is refreshed, the saved current hitpoints are
        // left as they are, but the new maximum is still recorded below.
        if (!refreshMaxOnly && !Game.I.IsCurrentlyLoading)
            CurrentHitpoints = Mathf.Clamp(CurrentHitpoints + deltaHP, 0, maxHP);

        prevMaxHitpoints = maxHP;

        return maxHP;
    }

    /// <summary>
    /// Unbuilt buildings never count as damaged; IsUndamaged below has no such guard.
    /// </summary>
    public bool IsDamaged
    {
        get { return IsBuilt && CurrentHitpoints < MaxHitpoints; }
    }

    public bool IsUndamaged
    {
        get { return CurrentHitpoints == MaxHitpoints; }
    }

    /// <summary>
    /// True for a built building at zero hitpoints as well as for one explicitly in the Ruins
    /// state.
    /// </summary>
    public bool IsRuined
    {
        get { return (this.CurrentHitpoints == 0 && this.IsBuilt) || IsState(BuildingState.Ruins); }
    }

    public int CurrentDamage
    {
        get { return this.MaxHitpoints - this.CurrentHitpoints; }
    }

    /// <summary>
    /// Example: a build cost of 4 turns at stage 1 leaves 3 stages.
    /// </summary>
    public int StagesLeftToBuild
    {
        get
        {
            return MaxBuildingStage - CurrentBuildingStage;
        }
    }

    /// <summary>
    /// Throws if currentExchangeId is past the end of the definition's exchange list.
    /// </summary>
    public ResourceExchange CurrentExchange
    {
        get { return definition.AvailableResourceExchangesList.Item[currentExchangeId]; }
    }

    public Creature InputCreature { get; private set; }
    public void ClearInputCreature() { InputCreature = null; }
    public bool HasInputMachine() { return InputCreature != null && InputCreature.IsMachine; }

    public int[] loadedTargetCreatureUIds
    {
        get { return this.saveData.TargetCreatureUIDs; }
    }

    public bool HasActionAssigned
    {
        get
        {
            return ActionChoice.HasAction();
        }
    }

    /// <summary>
    /// Stored in saveData, so ResetState's fresh save data also replaces the action choice.
    /// </summary>
    public ActionChoice ActionChoice
    {
        get
        {
            return this.saveData.actionChoice;
        }
        set
        {
            this.saveData.actionChoice = value;
        }
    }

    public bool WillPerformSpecialAction
    {
        get
        {
            return ActionChoice.HasSpecialAction();
        }
    }

    public bool HasActionTurnsLeft { get { return ActionTurnsLeft > 0; } }

    /// <summary>
    /// Picks the counter that matches the action: build actions report stages left to build, Use
    /// reports production stages left, parametric actions report their own remaining turns, and
    /// anything else reports 0.
    /// </summary>
    public int ActionTurnsLeft
    {
        get
        {
            if (ActionUtils.IsBuildAction(ActionChoice.action))
                return this.StagesLeftToBuild;

            if (ActionChoice.action == WorkAction.Use)
                return ProductionStagesLeft;

            if (ActionChoice.HasParametricAction())
                return ActionChoice.remainingTurns;

            return 0;
        }
    }

    [JsonConverter(typeof(StringEnumConverter))] // was crashing saving a save with planted being saved
    public BuildingType BuildingType
    {
        get { return definition.buildingType1; }
    }

    public bool HasMachine()
    {
        return producedCreature != null;
    }

    /// <summary>
    /// Only one produced creature is tracked; a later call overwrites the reference. The creature
    /// is parented here first and then moved to the definition's machine slot relative to the
    /// building.
    /// </summary>
    public void AddMachine(Creature c)
    {
        producedCreature = c;

        PlaceHere(c.gameObject);

        // it's been placed at the middle
        c.SetPos(base.transform.position + (Vector3)definition.producedMachineSlot);
    }

    /// <summary>
    /// Clears and returns the reference only; the creature's GameObject stays where it is.
    /// </summary>
    public Creature RemoveMachine()
    {
        var c = producedCreature;
        producedCreature = null;
        return c;
    }

    public int NCurrentOutputs { get { return outputResources.Length; } }
    public int NCurrentInputs { get { return inputResources.Length; } }

    /// <summary>
    /// Crop buildings count as present even when ruined or under construction. When checking for
    /// future abandonment, a building queued for Dismantle counts as absent. Otherwise the flag
    /// kept by SetPresenceState decides.
    /// </summary>
    public bool Present
    {
        get
        {
            if (HasTrait(Game.I.traitsHandler.CropTrait))
            {
                if (IsRuined || IsWip)
                    return true;
            }

            if (Building.ALLOW_CHECK_FUTURE_ABANDONED && Building.CHECK_FOR_FUTURE_ABANDONED && ActionChoice.action == WorkAction.Dismantle)
                return false;

            return isPresent;
        }
    }

    /// <summary>
    /// Applies only to Scales production: off when scales behave like products, otherwise either
    /// plain activation or reaching the final production stage, depending on the config.
    /// </summary>
    bool OutScalesActivated
    {
        get
        {
            if (IsOfProductionType(ProductionType.Scales))
            {
                if (GConfig.I.scalesLikeProducts)
                    return false;

                if (GConfig.I.easierScalesMechanics)
                    return Activated;
                else
                    return HasReachedMaxProductionStage();
            }

            return false;
        }
    }

    bool OutTraitsActivated
    {
        get
        {
            if (IsOfProductionType(ProductionType.ElderTraits))
            {
                return HasReachedMaxProductionStage();
            }

            return false;
        }
    }
    #endregion

    #region exchange life-cycle
    /// <summary>
    /// Both this and MaxBuildingStage evaluate the Build action's cost on every access.
    /// </summary>
    public List<Resource> BuildCost
    {
        get { return ActionLogicFor(WorkAction.Build).Cost(true).Resources; }
    }

    public int MaxBuildingStage
    {
        get { return ActionLogicFor(WorkAction.Build).Cost(true).Turns; }
    }
    #endregion

    public MapTerrain Terrain
    {
        get { return terrain; }
    }

    #region access
    public MapTerrain GetTerrain() { return terrain; }

    float WipStagePeriod
    {
        get { return FlowConfig.I.wipStagePeriod; }
    }

    float WorkTimeMax
    {
        get { return Game.I.passTurnController.WorkTimeMax; }
    }

    /// <summary>
    /// Initialise runs before the hitpoints are set because MaxHitpoints reads from the new
    /// definition. Saved hitpoints survive a load.
    /// </summary>
    public void SetDefinition(BuildingDefinition definition)
    {
        this.definition = definition;
        Initialise();
        if (!Game.I.IsCurrentlyLoading)
            CurrentHitpoints = MaxHitpoints;
    }

    public void SetTerrain(MapTerrain t) { terrain = t; }

    public void SetWeWantActivated(bool choice) { _weWantThisActivated = choice; }

    /// <summary>
    /// Pixel offsets step by a fixed delta per slot before conversion to world space. Example: slot
    /// 2 sits at the base position plus twice the delta.
    /// </summary>
    public Vector3 GetResourceStackPosition(int iSlot)
    {
        return base.transform.position + (Vector3)ViewGrid.PixelToWorld(GConfig.I.resStackPos + GConfig.I.resStackPosDelta * iSlot);
    }

    public Vector3 GetEntrancePosition()
    {
        return base.transform.position + (Vector3)ViewGrid.PixelToWorld(definition.entranceOffset);
    }

    public Vector3 GetWaitFrontPosition(int slotIndex = 0)
    {
        return base.transform.position + (Vector3)ViewGrid.PixelToWorld(GConfig.I.waitFrontPosition + GConfig.I.waitFrontSlotDelta * slotIndex);
    }

    /// <summary>
    /// A fixed world-space offset, unlike its neighbours, which convert pixel offsets.
    /// </summary>
    public Vector3 GetMiddleFrontPosition()
    {
        return base.transform.position + new Vector3(0f, -0.3f, 0f);
    }

    public Vector3 GetWIPFrontPosition(int slotIndex)
    {
        return base.transform.position + (Vector3)ViewGrid.PixelToWorld(GConfig.I.wipFrontPosition + GConfig.I.wipFrontSlotDelta * slotIndex);
    }

    public Vector3 GetMidFrontPosition(int slotIndex = 0)
    {
        return base.transform.position + (Vector3)ViewGrid.PixelToWorld(GConfig.I.midFrontPosition + GConfig.I.midFrontSlotDelta * slotIndex);
    }

    /// <summary>
    /// During buildup, waiting workers line up at the construction front; otherwise they use the
    /// definition's wait offset.
    /// </summary>
    public Vector3 GetWorkWaitPosition(int slotIndex)
    {
        if (IsInBuildup)
            return GetWIPFrontPosition(slotIndex);

        return GetWaitOffsetPos(slotIndex);
    }

    /// <summary>
    /// Counts a repair as buildup too; the _NoPlanned variant differs only in excluding the Planned
    /// state.
    /// </summary>
    public bool IsInBuildup { get { return IsState(BuildingState.WIP) || IsState(BuildingState.Planned) || ActionChoice.action == WorkAction.Repair; } }
    public bool IsInBuildup_NoPlanned { get { return IsState(BuildingState.WIP) || ActionChoice.action == WorkAction.Repair; } }

    /// <summary>
    /// Buildup uses the construction front, a definition without work offsets uses the wait front,
    /// and the rest use the indexed work offset.
    /// </summary>
    public Vector3 GetWorkActionPosition(int slotIndex)
    {
        if (IsInBuildup)
            return GetWIPFrontPosition(slotIndex);

        if (definition.workOffsets.Length == 0)
            return GetWaitFrontPosition(slotIndex);

        return GetWorkOffsetPos(slotIndex);
    }

    /// <summary>
    /// Offsets are chosen by the worker's position in workerPips: indexes 1 to 3 use the matching
    /// numbered list, and index 0, any larger index or a worker not in the list (-1) use the
    /// default list. When the chosen list is empty, two points 10 pixels either side of the centre
    /// are used.
    /// </summary>
    public Vector2[] GetWorkOffsets(Worker worker)
    {
        if (IsInBuildup)
            return GConfig.I.wipWorkOffsets;

        var index = workerPips.IndexOf(worker);
        Vector2[] workOffsets;

        switch (index)
        {
            case 1:
                workOffsets = definition.workOffsets2;
                break;
            case 2:
                workOffsets = definition.workOffsets3;
                break;
            case 3:
                workOffsets = definition.workOffsets4;
                break;
            default:
                workOffsets = definition.workOffsets;
                break;
        }

        if (!workOffsets.HasElements())
        {
            Debug.LogWarning("Could not find work offsets for " + definition.name + " at index " + index + ". Using default ones.");

            workOffsets = new Vector2[] { new Vector2(-10f, 0f), new Vector2(10f, 0), };
        }

        return workOffsets;
    }

    public Vector2 ApplyWorkOffset(Vector2 offset)
    {
        return base.transform.position + (Vector3)ViewGrid.PixelToWorld(offset);
    }

    /// <summary>
    /// With no offsets defined this returns the building's own position; an index past the end logs
    /// a warning and falls back to the first offset.
    /// </summary>
    public Vector2 GetWorkOffsetPos(int offsetIndex)
    {
        if (!definition.workOffsets.HasElements())
            return base.transform.position;

        if (offsetIndex >= definition.workOffsets.Length)
        {
            Debug.LogWarning(string.Format("Building {0} has no work offset at index {1}", name, offsetIndex));

            return base.transform.position + (Vector3)ViewGrid.PixelToWorld(definition.workOffsets[0]);
        }

        return base.transform.position + (Vector3)ViewGrid.PixelToWorld(definition.workOffsets[offsetIndex]);
    }

    /// <summary>
    /// A zero offset means none is set, so the per-slot front position is used; a set offset
    /// ignores the index, and all waiters share one point.
    /// </summary>
    Vector2 GetWaitOffsetPos(int offsetIndex)
    {
        if (definition.workWaitOffset == Vector2.zero)
            return GetWaitFrontPosition(offsetIndex);

        return base.transform.position + (Vector3)ViewGrid.PixelToWorld(definition.workWaitOffset);
    }
    #endregion

    /// <summary>
    /// Claims the lowest free slot of the given kind and returns its index, or -1 when all are
    /// taken. Example: slots [true,false,true,...] returns 1 and marks it taken. The caller must
    /// later pass the same index and kind to FreePosSlot.
    /// </summary>
    public int OccupyPosSlot(OccupySlotType slotType)
    {
        bool[] slots = null;
        switch (slotType)
        {
            case OccupySlotType.Front:
                slots = occupiedPosSlotIndices;
                break;
            case OccupySlotType.Inner:
                slots = occupiedInnerIndices;
                break;
            default:
                break;
        }

        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i] == false)
            {
                slots[i] = true;

                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// An index out of range is logged and ignored; freeing a slot that is already free is silent.
    /// </summary>
    public void FreePosSlot(int index, OccupySlotType slotType)
    {
        bool[] slots = null;

        switch (slotType)
        {
            case OccupySlotType.Front:
                slots = occupiedPosSlotIndices;
                break;
            case OccupySlotType.Inner:
                slots = occupiedInnerIndices;
                break;
            default:
                break;
        }

        if (index >= slots.Length || index < 0)
        {
            Debug.LogError($"FREEING {index} but we have {slots.Length}");

            return;
        }

        slots[index] = false;
    }

    /// <summary>
    /// SetState(None) runs first so the previous state's exit hook still sees the old fields.
    /// Replacing saveData then resets UID, hitpoints and action choice together, and the slot
    /// arrays are allocated afresh with every slot free.
    /// </summary>
    protected virtual void ResetState()
    {
        SetState(BuildingState.None, true);
        activated = false;
        workerPips.Clear();
        hasBookedWorkers = false;
        targetCreatures.Clear();
        CurrentBuildingStage = 0;
        TargetBuildingStage = CurrentBuildingStage;
        _hovered = false;
        SSComponent.ResetState(this, definition);
        currentExchangeId = 0;
        IsAnimatingWork = false;
        saveData = new BuildingSaveData();
        firstTime = true;
        builtAlready = false;
        occupiedPosSlotIndices = new bool[MAX_POS_SLOTS];
        occupiedInnerIndices = new bool[MAX_POS_SLOTS];
    }

    #region building state / cycle
    /// <summary>
    /// Registers the building with the buildings handler as soon as planning starts, before it is
    /// placed or built.
    /// </summary>
    protected void EnterStatePlanning()
    {
        Game.I.buildingsHandler.AddBuilding(this);
        if (!PLAN_SEPARATE_FROM_WORKER)
            _weWantThisActivated = true;

        feedback.EnterStatePlanning();
    }

    protected void ExitStatePlanning()
    {
        feedback.ExitStatePlanning();
    }

    /// <summary>
    /// A planned building always starts from building stage 0.
    /// </summary>
    protected void EnterStatePlanned()
    {
        ForceBuildingStage(0);
        feedback.EnterStatePlanned();
    }

    public void ExitStatePlanned()
    {
        feedback.ExitStatePlanned();
    }

    /// <summary>
    /// Construction starts at full hitpoints unless a save is loading, in which case the saved
    /// value is kept.
    /// </summary>
    void EnterStateWip()
    {
        if (!Game.I.IsCurrentlyLoading)
            CurrentHitpoints = MaxHitpoints;

        feedback.EnterStateWip();
    }

    void ExitStateWip()
    {
        feedback.ExitStateWip();
    }

    /// <summary>
    /// Smoke is created only when the definition gives both a non-zero position and a positive
    /// rate, and an existing smoke object is reused. Any previous active effect is cleared before
    /// the definition's effect is spawned, placed slightly forward on z and stopped, so it starts
    /// idle.
    /// </summary>
    void SetupFXs()
    {
        if (definition.smokePosition != Vector2.zero && definition.smokeRate > 0)
        {
            if (smokeFX == null)
            {
                smokeFX = Game.I.specialFXHandler.SpawnFX(Game.I.specialFXHandler.smokeEffectFX).GetComponent<FXSmoke>();
                smokeFX.transform.SetParent(base.transform);
            }

            smokeFX.transform.localPosition = definition.smokePosition * 0.015625f;
            smokeFX.SetSmokeParameters(definition.smokeRate, definition.smokeGradient);
        }

        ClearFX();

        if (definition.ActiveFX != null)
        {
            activeFXGo = Game.I.specialFXHandler.SpawnFX(definition.ActiveFX);
            activeFXGo.transform.AssignParent(transform);
            activeFXGo.transform.localPosition = new Vector3(0f, 0f, -0.01f);
            activeFXGo.GetComponent<SpecialFX>().Stop();
        }
    }

    /// <summary>
    /// Order matters here: effects and presence come first so traits are active before the handlers
    /// and feedback react to the new Built state.
    /// </summary>
    protected virtual void EnterStateBuilt()
    {
        SetupFXs();
        SetPresenceState(true, true);
        _notifyJustBuilt = true;

        if (!Game.I.SaveGameData.CurrentlyLoading)
        {
            Game.I.buildingsHandler.HandleBuiltBuilding(this);
            feedback.EnterStateBuilt();
        }

        // Dwellings keep their output pop-ups; every other building hides them on completion.
        if (!(this is BuildingDwelling))
            feedback.HideOutResourcePopUps();
        feedback.RefreshProduction();

        // Instant bonuses start at the full depletion cap; others go through the regular cap
        // refill check.
        if (definition.IsSelfDepleting)
        {
            if (isInstantBonus)
                saveData.Cap = definition.DepletionCap;
            else
                CheckCapRefilling(true);
        }

        // Pavement is created only when the building could not stand on the terrain without it.
        if (BuildingPlacementHandler.PAVEMENT_MERGE_BUILD && definition.CanAutoBuildPavement)
        {
            if (!definition.buildableTrait.CanBuildOn_IgnorePavements(terrain))
                AutoCreatePavement(definition, terrain);
        }

        if (definition.HasMultipleExchanges() && !definition.IsDwelling())
            Game.I.instructionsHandler.UnlockHint("BuildingExchanges");

        if (definition.IsRoadPost && definition.ID != 31)
        {
            Game.I.instructionsHandler.UnlockHint("Roads", Game.I.tutorialController.IsSectionCompleted(TutorialController.TutorialSection.RiskArrival));
            Game.I.instructionsHandler.UnlockHint("BSS_Unreachable", true);
        }

        // Analytics fire only on the first build outside loading; builtAlready is set even during
        // a load, so a loaded building never reports later.
        if (!builtAlready && !Game.I.SaveGameData.CurrentlyLoading)
        {
            AnalyticsHelper.Send("building_built", new Dictionary<string, object>
            {
                { "buildingDef", definition.name }
            }, true);
        }
        builtAlready = true;
    }
    protected virtual void ExitStateBuilt()
    {
        feedback.ExitStateBuilt();
    }

    /// <summary>
    /// Lowers the target stage to 0 so construction runs backwards, then shows the dismantling
    /// feedback.
    /// </summary>
    public void Action_Dismantle()
    {
        // if already ruined solve it immediately (no need to select worker to dismantle)
        RetractToTargetBuildingStage(0);
        feedback.EnterStateDismantling();
    }

    /// <summary>
    /// Presence goes off first, so traits deactivate, then hitpoints and both stages drop to 0.
    /// Special states and all creatures are removed before the message is posted, and plants and
    /// tasks get neither the hint nor the message.
    /// </summary>
    protected virtual void EnterStateRuins()
    {
        SetPresenceState(false, true);
        CurrentHitpoints = 0;
        CurrentBuildingStage = 0;
        TargetBuildingStage = CurrentBuildingStage;
        if (!definition.IsPlanted && !definition.IsTask() && !Game.I.IsQuitting)
            Game.I.instructionsHandler.UnlockHint("Build_ruins");
        ClearSpecialStates(Alignment.NONE);
        feedback.EnterStateRuins();
        RemoveAllCreatures();

        if (!definition.IsPlanted && !definition.IsTask())
            ShortMessageGUI.AddMessage(LocalizationEngine.GetText("msg_building_ruins", definition.GetPrettyName(true)),
                definition, this, true);
    }

    protected void ExitStateRuins()
    {
        feedback.ExitStateRuins();
    }

    public bool IsState(BuildingState state) { return this.state == state; }

    /// <summary>
    /// NeedsRefresh is raised even when the state does not change. Otherwise the old state's exit
    /// hook runs, the field is assigned, the action is optionally cleared, and then the new enter
    /// hook runs, so enter hooks already see the new state. The handlers are not notified while a
    /// save is loading.
    /// </summary>
    public void SetState(BuildingState state, bool clearAction = true)
    {
        NeedsRefresh = true;

        if (state == this.state)
            return;

        ExitState(this.state);
        this.state = state;
        if (clearAction)
            ClearAction();
        EnterState(state);

        if (!Game.I.IsCurrentlyLoading)
        {
            Game.I.buildingsHandler.HandleBuildingStatusChange();
            Game.I.buildingsHandler.HandleBuildingChangedState(this, state);
        }
    }

    /// <summary>
    /// Dismantling and None have no enter hook.
    /// </summary>
    void EnterState(BuildingState state)
    {
        switch (state)
        {
            case BuildingState.Built:
                EnterStateBuilt();
                break;
            case BuildingState.WIP:
                EnterStateWip();
                break;
            case BuildingState.Planning:
                EnterStatePlanning();
                break;
            case BuildingState.Planned:
                EnterStatePlanned();
                break;
            case BuildingState.Ruins:
                EnterStateRuins();
                break;
            case BuildingState.Dismantling:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Mirrors EnterState: Dismantling and None have no exit hook.
    /// </summary>
    void ExitState(BuildingState state)
    {
        switch (state)
        {
            case BuildingState.Built:
                ExitStateBuilt();
                break;
            case BuildingState.WIP:
                ExitStateWip();
                break;
            case BuildingState.Planning:
                ExitStatePlanning();
                break;
            case BuildingState.Planned:
                ExitStatePlanned();
                break;
            case BuildingState.Ruins:
                ExitStateRuins();
                break;
            case BuildingState.Dismantling:
                break;
            default:
                break;
        }
    }
    #endregion

    #region presence state
    /// <summary>
    /// Acts only on a real change of presence. With optimizeDuringLoad set during a load, the flag
    /// changes but the trait hooks and the distance and border recomputes are skipped.
    /// </summary>
    void SetPresenceState(bool newIsPresent, bool optimizeDuringLoad = false)
    {
        if (isPresent && !newIsPresent)
        {
            isPresent = false;
            if (!optimizeDuringLoad || !Game.I.IsCurrentlyLoading)
            {
                OnPresenceOff();
                Game.I.BuildingPlacementHandler.RecomputeDistances(false);
                Game.I.mapController.RefreshReachableBorders(false, false, true);
            }
        }
        else if (!isPresent && newIsPresent)
        {
            isPresent = true;
            if (!optimizeDuringLoad || !Game.I.IsCurrentlyLoading)
            {
                Game.I.researchHandler.CheckResearchEnabling();
                OnPresenceOn();
                Game.I.BuildingPlacementHandler.RecomputeDistances(false);
                Game.I.mapController.RefreshReachableBorders(false, false, true);
            }
        }
    }

    /// <summary>
    /// Activates every trait of the definition and every dynamic trait; OnPresenceOff reverses both
    /// loops.
    /// </summary>
    void OnPresenceOn()
    {
        Game.I.resourcesHandler.HandleCouldProduceFrom(this);
        NeedsRefresh = true;
        Game.I.buildingsHandler.HandleBuildingStatusChange();

        for (int iT = 0; iT < definition.AllTraits.r.Count; iT++)
        {
            definition.AllTraits.r[iT].Activate();
        }
        for (int iT = 0; iT < DynamicTraits.Pairs.Count; iT++)
        {
            DynamicTraits.Pairs[iT].ptr.Activate();
        }
    }

    void OnPresenceOff()
    {
        NeedsRefresh = true;

        for (int iT = 0; iT < definition.AllTraits.r.Count; iT++)
        {
            definition.AllTraits.r[iT].Deactivate();
        }
        for (int iT = 0; iT < DynamicTraits.Pairs.Count; iT++)
        {
            DynamicTraits.Pairs[iT].ptr.Deactivate();
        }
    }
    #endregion

    #region
    /// <summary>
    /// Each output's max is built in stages: the definition's value, then dynamic and terrain trait
    /// filters, then flat resource and tag modifiers, halving, special-state multipliers and worker
    /// bonuses, and finally rounding up. Example: base 3, +1 resource modifier gives 4, halved
    /// gives 2, a 0.5 special-state bonus gives 3, a +1 worker bonus gives 4.
    /// </summary>
    public void UpdateOutputResources()
    {
        if (outputResources == null)
        {
            if (BuildingDefinition.DEBUG_OUT_RESOURCE_COMPOSITION)
                Debug.Log(name + ": Not updating Output as resources are null.");
            return;
        }

        // Filled in the same order as outputResources so RefreshReservedValues can compare the two
        // by index.
        if (FIX_ENHANCERS && !Game.I.IsCurrentlyLoading)
            previousResOutputs.Clear();

        for (int iOutput = 0; iOutput < outputResources.Length; iOutput++)
        {
            // Recorded before the zero-output check, so skipped outputs still keep the two lists
            // aligned.
            if (FIX_ENHANCERS && !Game.I.IsCurrentlyLoading)
                previousResOutputs.Add(outputResources[iOutput].max);

            float outputVal;
            bool anyResulted;

            outputVal = definition.GetOutputResourcesValue(terrain, out anyResulted, currentExchangeId, iOutput, true, false, false, this);

            // With no resulting output the max becomes 0, and outside placement a current Use
            // assignment is dropped; the rest of the chain is skipped for this output.
            if (!anyResulted)
            {
                outputResources[iOutput].max = 0;
                if (!Game.I.BuildingPlacementHandler.IsChoosingPosition() && ActionChoice.HasAsCurrentAction(WorkAction.Use))
                    AutoRemoveAssignment();
                continue;
            }

            float old = 0;
            float @new = 0;

            FilterByAllDynamicTraits(outputResources[iOutput], ref outputVal, true);
            FilterByTerrainTraits(outputResources[iOutput], ref outputVal);

            old = outputVal;

            // res modifiers
            if (this.resModifiersDict.ContainsKey(this.outputResources[iOutput].type))
                outputVal += this.resModifiersDict[this.outputResources[iOutput].type];

            @new = outputVal;
            if (BuildingDefinition.DEBUG_OUT_RESOURCE_COMPOSITION)
                if (old != @new) Cat.Debug.Log(string.Format("{0} out from {1} to {2} due to res modifier", name, old, @new));

            // res tag modifiers

            old = outputVal;

            foreach (var key in this.resTagModifiersDict.Keys)
            {
                if (this.outputResources[iOutput].type.HasTrait(key))
                    outputVal += this.resTagModifiersDict[key];
            }

            @new = outputVal;
            if (BuildingDefinition.DEBUG_OUT_RESOURCE_COMPOSITION)
                if (old != @new) Cat.Debug.Log(string.Format("{0} out from {1} to {2} due to res TAG modifier", name, old, @new));

            // flags
            old = outputVal;
            // optionally harcoded to stop producing (and showing pips)
            if (halvedProduction)
            {
                outputVal /= 2;
            }

            @new = outputVal;
            if (BuildingDefinition.DEBUG_OUT_RESOURCE_COMPOSITION)
                if (old != @new) Cat.Debug.Log(string.Format("{0} out from {1} to {2} due to halved production", name, old, @new));

            // special states

            foreach (var ss in this.SSComponent.SpecialStates)
            {
                // Each qualifying special state multiplies the running value, so two bonuses of
                // 0.5 turn 2 into 4.5.
                if (ss.bssDef.productionBonus > 0)
                {
                    old = outputVal;
                    outputVal *= 1 + ss.bssDef.productionBonus;
                    @new = outputVal;
                    if (BuildingDefinition.DEBUG_OUT_RESOURCE_COMPOSITION)
                        if (old != @new) Cat.Debug.Log(string.Format("{0} out from {1} to {2} due to {3}", name, old, @new, ss.bssDef.name));
                }
            }


            // workers / animals bonuses
            if (HasWorkers())
                foreach (Pipo pip in workerPips)
                {
                    old = outputVal;
                    // Each pip's bonus receives the running total after the previous pip, so
                    // bonuses can depend on the order of workerPips.
                    outputVal += pip.BonusForResource(outputResources[iOutput].type, +@new);
                    @new = outputVal;
                    if (BuildingDefinition.DEBUG_OUT_RESOURCE_COMPOSITION)
                        if (old != @new) Cat.Debug.Log(string.Format("{0} out from {1} to {2} due to bonus from {3}", name, old, @new, pip.name));
                }

            // Rounds up, so 2.5 becomes 3 and 2.01 becomes 3.
            outputResources[iOutput].max = Mathf.CeilToInt(outputVal);
        }

        // Runs after every max is final because both current values derive from the updated
        // outputs.
        ComputeCurrentOutputResourceValue();
        ComputeCurrentInputResourceValue();

        feedback.UpdateProductionOutput();

        if (Building.FIX_ENHANCERS && !Game.I.IsCurrentlyLoading)
            RefreshReservedValues(previousResOutputs, outputResources);

        // The gem entry exists only while a planted building is one stage before its final stage;
        // at any other stage it is removed, and the check keeps a single entry at most.
        if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.BonusOnPlantGrowth) && definition.IsPlanted)
        {
            if (CurrentBuildingStage == MaxBuildingStage - 1)
            {
                // True when no existing entry already carries the gem.
                var specialResGem = SpecialElderGeneratedResources.All(x => x.Resources[0].type.ID != GoodNatureGem.ID);
                if (specialResGem)
                {
                    var extraRes = new Resource(GoodNatureGem, 4);
                    SpecialElderGeneratedResources.Add(new WorkResList
                    {
                        WorkAction = WorkAction.Execution,
                        Resources = new List<Resource>() { extraRes }
                    });
                }
            }
            else
            {
                SpecialElderGeneratedResources.RemoveWhere(x => x.Resources[0].type.ID == GoodNatureGem.ID);
            }
        }

        // Each hungry animal in the dwelling adds 5 to the malus. The entry is added once with the
        // amount at that moment and removed once no animal is hungry.
        if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.MalusOnAnimalDeath))
        {
            if (this is BuildingDwelling bd)
            {
                int malus = 0;
                foreach (var creature in bd.DwellingCreatures)
                {
                    if (creature.definition.isAnimal && creature.HasSpecialState(Game.I.specialStatesHandler.HungryCSS))
                    {
                        malus += 5;
                    }
                }

                if (malus > 0)
                {
                    var specialResSerenity = SpecialElderGeneratedResources.All(x => x.Resources[0].type.ID != Creature.deadSerenityGem.type.ID);
                    if (specialResSerenity)
                    {
                        var extraRes = new Resource(Creature.deadSerenityGem.type, malus);
                        SpecialElderGeneratedResources.Add(new WorkResList
                        {
                            WorkAction = WorkAction.Execution,
                            Resources = new List<Resource>() { extraRes }
                        });
                    }
                }
                else
                {
                    SpecialElderGeneratedResources.RemoveWhere(x => x.Resources[0].type.ID == Creature.deadSerenityGem.type.ID);
                }
            }
        }
    }
    #endregion
}
