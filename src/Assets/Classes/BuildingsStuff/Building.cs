/*
 * Holds a building's shared gameplay behaviour: switching it on and off, hover highlighting and
 * visual pulses, adding and applying building special states, advancing and ending work actions,
 * finding pips to cure, and totalling the gems it feeds into scales. Activation and special-state
 * changes ask the buildings handler to refresh every building's outputs and status, so one
 * building's change spreads to the others. Each special state is its own component, registered in
 * SSComponent, and its flags are turned into production blocks through RefreshSSEffects. Gem
 * totals go through one method that reads parameters placed in static Creature fields, so those
 * fields must be set right before each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cat.Localization;
using UnityEngine;
using UnityEngine.Serialization;
using static UnityEngine.UI.Image;

public partial class Building : GameWorldElement, IGameplayElement, ISSTarget
{
    public BuildingSaveData saveData = new BuildingSaveData();

    public Dictionary<ModifierType, int> modifiersDict = new Dictionary<ModifierType, int>();
    public Dictionary<ResourceType, int> resModifiersDict = new Dictionary<ResourceType, int>();
    public Dictionary<ResourceTrait, int> resTagModifiersDict = new Dictionary<ResourceTrait, int>();
    public List<Creature> targetCreatures = new List<Creature>();
    public List<Worker> workerPips = new List<Worker>();

    private List<int> previousResOutputs = new List<int>();

    private List<Pipo> pickablePips = new List<Pipo>();
    private List<Worker> prevWorkers = new List<Worker>();

    protected List<Resource> currentInResCache = new List<Resource>();
    public List<WorkResList> SpendingResLists = new List<WorkResList>();
    public List<WorkResList> GainingResLists = new List<WorkResList>();

    public List<WorkResList> SpecialElderGeneratedResources = new List<WorkResList>();

    public SpecialStateComponent SSComponent = new SpecialStateComponent();

    void PlayWorkSFX(bool spatialized)
    {

        // No clips to choose from means no sound plays; otherwise one working clip is picked at
        // random and played at the building's position.
        if (definition == null || definition.workingClips == null || definition.workingClips.Length==0)
            return;

        Game.I.audioController.Play(
            transform.position,
            RandomUtilities.ChooseOne(definition.workingClips), .0f, 0, false, false,
            1f, spatialized, SfxType.UI);
    }

    private void PayResource(Resource res, bool reserveToo)
    {
        // With the no-costs cheat on, the resource is credited back through the cheat path before
        // the spend feedback runs.
        if (TConfig.I.CheatNoBuildingCosts)
        {
            Game.I.resourcesHandler.AddCheatResource(res);
        }
        feedback.SpendResource(0, res, reserveToo);
    }

    public void GainResources(WorkAction workAction, List<Resource> resources)
    {
        // Hands the action and a callback that restores each listed resource to
        // UnreserveOrRestoreForAction.
        UnreserveOrRestoreForAction(workAction,
            () =>
            {
                for (var n = 0; n < resources.Count; n++)
                {
                    var res = resources[n];
                    RestoreResource(res);
                }
            }
        );
    }

    public void RestoreResources(WorkAction workAction, List<Resource> resources)
    {
        // Same shape as GainResources: the action and a callback restoring every resource in the
        // list go to UnreserveOrRestoreForAction.
        UnreserveOrRestoreForAction(workAction,
            () =>
            {
                for (var n = 0; n < resources.Count; n++)
                {
                    var res = resources[n];
                    RestoreResource(res);
                }
            }
        );
    }

    public void RestoreResource(Resource res)
    {
        if (TConfig.I.CheatNoBuildingCosts)
        {
            Game.I.resourcesHandler.AddCheatResource(res);
        }
        res.SetToMaximum(); //risurgit risources can be lowered by overloading
        // The restored resource travels back to the pool from the building's resource spawn pivot.
        Game.I.floatingManager.SendResourceToPool(feedback.resourcesSpawnPivotTR, res);
    }

    public void ActivateLivingFXs(bool choice)
    {
        // Toggles the smoke effect only if one is assigned; dwellings are never toggled by
        // Activate or Deactivate.
        if (smokeFX != null)
        {
            if (choice)
            {
                smokeFX.Play();
            }
            else
            {
                smokeFX.Stop();
            }
        }
    }

    public void Activate()
    {
        // Records the wish to stay active as well as the active state itself.
        _weWantThisActivated = true;
        activated = true;

        feedback.RefreshProduction();
        // The active effect plays only once the building is built, so an unfinished building stays
        // visually idle.
        if (activeFXGo != null && IsBuilt)
        {
            activeFXGo.GetComponent<SpecialFX>().Play();
        }
        // Global refreshes are skipped while loading or when refreshing is switched off, so a bulk
        // load does not recompute every building's outputs once per building.
        if (Game.I.buildingsHandler.EnableRefreshing && !Game.I.IsCurrentlyLoading)
        {
            Game.I.resourcesPoolGui.UpdateModificationsDueToBuilding(this, false);
            Game.I.buildingsHandler.RefreshAllBuildingsOutputs();
            Game.I.buildingsHandler.HandleBuildingStatusChange(false, false, false);
        }
        if (!(this is BuildingDwelling))
        {
            ActivateLivingFXs(true);
        }
    }
    Dictionary<System.Action, DelayedAction> delayedActions = new Dictionary<System.Action, DelayedAction>();
    protected void Deactivate()
    {
        // Unlike Activate, this leaves the wish to be active untouched, so the building can be
        // restored to its earlier intent.
        activated = false;
        feedback.RefreshProduction();
        if (activeFXGo != null)
        {
            activeFXGo.GetComponent<SpecialFX>().Stop();
        }
        // Besides loading and disabled refreshing, refreshes are also skipped during pass-turn
        // time.
        if (Game.I.buildingsHandler.EnableRefreshing && !Game.I.IsCurrentlyLoading && !Game.I.IsAnyPassTurnTime())
        {
            Game.I.resourcesPoolGui.UpdateModificationsDueToBuilding(this, false);
            Game.I.buildingsHandler.RefreshAllBuildingsOutputs();
            Game.I.buildingsHandler.HandleBuildingStatusChange(false, false, false);
        }
        if (!(this is BuildingDwelling))
        {
            ActivateLivingFXs(false);
        }
    }

    public void SetActivated(bool choice)
    {
        if (choice)
        {
            Activate();
        }
        else
        {
            Deactivate();
        }
    }

    public bool IsBeingHovered()
    {
        return _hovered;
    }

    /// <summary>
    /// Resets the per-turn preference flags, marks the building hovered, highlights related
    /// creatures and schedules OnHover one second later; Exit cancels that scheduled call through
    /// StopHover.
    /// </summary>
    public void Enter()
    {
        _wePreferredItActivatedThisTurn = false;
        _notifyJustBuilt = false;
        _weAutoRemovedWorker = false;

        TemporaryStateIcon = null;

        _hovered = true;

        //highlight creatures
        feedback.Enter();
        HighlightRelatedCreatures(true);
        calledHover = false;
        Delay(1f, OnHover);
    }

    protected virtual void HighlightRelatedCreatures(bool choice)
    {
        HiglightFor(choice, "work", workerPips);
    }

    /// <summary>
    /// Shows the icon and hover info only for creatures standing somewhere other than this
    /// building's terrain; creatures on the building's own tile, or every creature when choice is
    /// false, get the icon hidden.
    /// </summary>
    protected void HiglightFor<T>(bool choice, string icon, List<T> creatures) where T: Creature
    {
        for (var n = 0; n < creatures.Count; n++)
        {
            var creature = creatures[n];

            if (choice && creature.CurrentTerrainBelow != terrain)
            {
                //pop hoverbox
                creature.ShowIcon(icon);
                creature.ShowHoverInfo(true);
            }
            else
            {
                creature.HideIcon(icon);
            }
        }
    }

    public virtual void Exit()
    {
        _hovered = false;

        feedback.Exit();
        infoUI.Hide();
        StopHover();
    }

    public virtual void OnHover()
    {
        // Guards the delayed call arriving after the GameObject is gone.
        if (ObjectUtils.IsNull(gameObject))
        {
            return; //something happens sometimes
            //i have seen that happen after startling quit the game WITHIN the first 7 secs (so something is deferred and comes back)
        }
        calledHover = true;
        // Trait overlays on the map are not shown while the tutorial is enabled.
        if (!Game.I.tutorialController.IsEnabled())
        {
            definition.ShowTraitsOnMap(terrain);
        }
    }

    protected virtual void StopHover()
    {
        HighlightRelatedCreatures(false);
        StopDelay(OnHover);
        if (calledHover)
        {
            calledHover = false;
        }
    }

    public void ShowInfo(bool choice)
    {
        infoUI.Show(choice);
    }

    public void CheckShowInfo()
    {
        infoUI.CheckWholeShow();
    }

    public void Jumps(float period, float wave_period, float xMagnitude, float yMagnitude)
    {
        feedback.buildingSpriteFeedback.Jumps(period, wave_period, xMagnitude, yMagnitude);
    }

    public void Tremble(float period, float wave_period, float xMagnitude, float yMagnitude)
    {
        // Triggers controller vibration alongside the sprite tremble.
        StaticInput.TriggerVibrationExtended(5, 5, 5, 5);
        feedback.buildingSpriteFeedback.Tremble(period, wave_period, xMagnitude, yMagnitude);
    }

    public void PulseFocus()
    {
        PulseInfo(true);
        Pulse(PulseType.Neutral);
        // Pulses the info panel and sprite, then moves the camera to the building.
        CameraZoomer.I.MoveTo(transform.position);
    }

    public override void Pulse(PulseType pulseType = PulseType.Neutral)
    {
        feedback.buildingSpriteFeedback.Pulse(pulseType);
    }

    public void PulseInfo()
    {
        PulseInfo(true);
    }

    void PulseInfo(bool tempInfo)
    {
        // Cancelling before invoking restarts the two-second timer, so repeated pulses keep the
        // temporary info visible until two seconds after the last one.
        CancelInvoke(PulseInfoReset);
        Invoke(PulseInfoReset, 2);
        if (tempInfo)
            infoUI.ShowTemporaryInfo();
    }

    public void PulseInfoReset()
    {
        CancelInvoke(PulseInfoReset);
        infoUI.HideTemporaryInfo();
    }

    void CheckAddSpecialState(bool choice, BuildingSpecialStateDefinition bssDef)
    {
        if (choice)
        {
            AddSpecialState(bssDef);
        }
        else
        {
            ClearSpecialState(bssDef);
        }
    }

    public bool AddSpecialState(string bssName)
    {
        // Looks the definition up by name; an unknown name gives null, which the overload below
        // rejects with false.
        return AddSpecialState(Game.I.specialStatesHandler.GetBSSByName(bssName));
    }

    /// <summary>
    /// Returns true only when a new state component is actually added. Checks run in order: null,
    /// ruins, CanAffect, an existing copy being refreshed, capacity, and trait immunity, which is
    /// skipped when loading.
    /// </summary>
    public bool AddSpecialState(BuildingSpecialStateDefinition bssDef, bool loading = false)
    {
        if (bssDef == null)
        {
            return false;
        }

        if (IsState(BuildingState.Ruins))
        {
            return false; //don't do anything
        }

        if (!bssDef.CanAffect(this))
            return false;

        // When RefreshDuration reports true the state is treated as already present, so nothing
        // new is added and false is returned.
        if (SSComponent.RefreshDuration(bssDef))
        {
            return false;
        }

        if (!SSComponent.CanAddSpecialState(bssDef))
        {
            Debug.LogWarning("Trying to add SS " + bssDef.name + " but we cannot!");
            return false;
        }

        if (!loading)
        {
            // A blocking trait gives a chance to refuse the state based on its level instead of
            // blocking it outright.
            if (BlocksSS(bssDef))
            {
                ParameterizedTrait traitBlocker = null;
                var allTraits = GatherAllAffectingBuildingTraits();
                for (var x = 0; x < allTraits.Count; x++)
                {
                    var trait = allTraits[x];
                    if (trait.BlocksSpecialState(bssDef))
                    {
                        traitBlocker = trait;
                        break;
                    }
                }

                // Turns the trait level into a fraction, for example level 5 gives 5 * 10 / 100 =
                // 0.5; when the controlled roll succeeds the state is refused.
                var resWasted = traitBlocker.Level * 10 / 100f; //lvl 10 = required 100% resource, lvl 1 = required 10% resource
                if (CRandom.I.RollControlled(resWasted))
                {
                    if (!bssDef.skipNotification)
                    {
                        infoUI.PopupTempPivot(
                            new GameElementFeedback(bssDef.Icon,
                                new LocKey("ssimmune_notification", bssDef.GetPrettyName())));
                    }

                    return false;
                }
            }
        }

        // With multiple states disallowed, every existing state is cleared before the new one is
        // added.
        if (GConfig.I.allowMultipleSpecialStates == false)
        {
            ClearSpecialStates();
        }

        // Checked again after the states were cleared, since clearing may change whether the state
        // can affect this building.
        if (!bssDef.CanAffect(this))
        {
            Debug.Log("BSS " + bssDef.name + " CANNOT AFFECT THIS");
            return false;
        }

        BuildingSpecialStateLogic overridenBSS = null;
        // Finds the first existing state whose non-empty overridenByTag equals the new state's
        // traitTag; only that one is cleared.
        for (var n = 0; n < SSComponent.SpecialStates.Count; n++)
        {
            var existingBSS = SSComponent.SpecialStates[n];
            if (existingBSS.bssDef.overridenByTag != "" &&
                string.Equals(existingBSS.bssDef.overridenByTag, bssDef.traitTag))
            {
                overridenBSS = existingBSS;
                break;
            }
        }

        if (overridenBSS != null)
        {
            ClearSpecialState(overridenBSS.bssDef);
        }

        if (!bssDef.skipNotification)
        {
            // The short message and mechanic unlock appear only after the first turn and outside
            // building placement, including the first placement.
            if (Game.I.FirstTurnPassed()
                && !Game.I.BuildingPlacementHandler.IsCurrentlyBuilding() && !Game.I.isPerformingFirstPlacement
               )
            {
                ShortMessageGUI.AddMessage(LocalizationEngine.GetText("msg_bss_add",
    new string[] { definition.GetPrettyName(true), bssDef.GetPrettyName(true) })
, bssDef, this);
                MechanicsHandler.I.Unlock("BuildingSS");
            }

            // Marks the special-state panel data available whenever the state is not silent, even
            // when the message above was suppressed.
            Game.I.ActionsUi_Left.buildingSSDict.SetDataAvailable();
        }


        Game.I.buildingsHandler.SetASpecialStateWasSeen();
        Game.I.statisticsHandler.Increment(StatisticType.N_BUILDING_SS_ADDED, bssDef.UNIQUE_ENTITY_ID);

        // Hints and analytics are skipped while a building is being placed.
        if (!Game.I.BuildingPlacementHandler.IsCurrentlyBuilding())
        {
            if (!bssDef.gameplayBased)
            {
                Game.I.instructionsHandler.UnlockHint("BuildingSpecialEffects");
                Game.I.instructionsHandler.UnlockHint("BSS_Curing");
            }

            if (bssDef.name == "BSS_Abandoned")
            {
                Game.I.instructionsHandler.UnlockHint("BSS_Abandoned");
                Game.I.instructionsHandler.UnlockHint("Build_dismantle");
                Game.I.instructionsHandler.TriggerPlayHints();
            }

            if (bssDef.IsProducingScaleGems())
            {
                Game.I.instructionsHandler.UnlockHint("AdditionalAttackGems");
            }

            if (GConfig.I.sendAnalytics)
            {
                AnalyticsHelper.Send("bss_assigned", new Dictionary<string, object>()
                {
                    {"bssDef", bssDef.name},
                    {"buildingDef", definition.name}
                });
            }
        }

        if (this == null)
        {
            Debug.LogError("Trying to add a BSS to a NULL building! SKIP!");
            return false;
        }

        // Each special state lives in its own component on this GameObject; it is registered with
        // SSComponent before Initialize runs.
        var ss = this.gameObject.AddComponent<BuildingSpecialStateLogic>();
        ss.bssDef = bssDef;
        SSComponent.AddSS(ss);

        ss.Initialize(this, SSComponent);

        if (!bssDef.skipNotification)
        {
            if (Game.I.GameIsStarted())
            {
                if (!Game.I.BuildingPlacementHandler.IsCurrentlyBuilding())
                {
                    infoUI.PopupTempPivot(new GameElementFeedback(bssDef.Icon, LocKey.RAW(bssDef.GetPrettyName(false))));
                    infoUI.AddNotification(bssDef.Icon, bssDef.defaultTurnsDuration);
                }
            }
        }

        // Refreshes activation, production popups and wind so the new state shows at once.
        RefreshFeedback();

        return true;

    }

    public bool HasSpecialState(BuildingSpecialStateDefinition bssDef)
    {
        return SSComponent.HasSpecialState(bssDef);
    }

    public void ClearAction(bool keepTargetCreatures = false)
    {
        // Clears animation, any special creature action and the chosen action; resource pool
        // modifications are not updated while loading.
        StopWorkAnimation();

        Game.I.specialCreatureActionLibrary.RemoveFromSpecialAction(this);
        this.ActionChoice.ClearAction();

        if (!Game.I.IsCurrentlyLoading)
        {
            Game.I.resourcesPoolGui.UpdateModificationsDueToBuilding(this, false);
        }

        if (!keepTargetCreatures)
        {
            targetCreatures.Clear();
        }
    }

    public bool IsProfessionalBuilding()
    {
        return definition.IsProfessional;
    }

    public IEnumerator TryAdvanceActionCompletion(int nTurns = 1)
    {
        // Does nothing when there is no parametric action or when a paused action may not advance.
        if (!ActionChoice.HasParametricAction())
        {
            yield break;
        }

        if (ActionLogic.ALLOW_PAUSING_ACTIONS && ActionChoice.IsPaused())
        {
            Debug.Log("Cannot advance action as it is paused");
            yield break;
        }

        Print($"TryAdvanceActionCompletion by {nTurns}");
        // Counts turns down, for example remainingTurns 2 with nTurns 1 leaves 1 and nothing
        // happens; the next call reaches 0, plays the completion animation with
        // CompleteCurrentAction as its callback, then ends the action as completed.
        ActionChoice.remainingTurns -= nTurns;
        if (ActionChoice.remainingTurns <= 0)
        {
            var logic = ActionLogicFor(ActionChoice.action, ActionChoice.param);
            yield return logic.AnimateActionCompletionCO(this, CompleteCurrentAction);

            EndAction(true);
        }
    }

    public ActionLogic CurrentActionLogic => ActionLogicFor(this.ActionChoice.action, this.ActionChoice.param);

    public ActionLogic ActionLogicFor(WorkAction action, int param = 0)
    {
        // The action logic comes from the buildings handler for this action, its parameter and
        // this building.
        return Game.I.buildingsHandler.GetActionLogic(action, param, this);
    }

    void CompleteCurrentAction()
    {
        CurrentActionLogic?.CompletePerform(this, false);
    }

    void RollbackCurrentAction()
    {
        CurrentActionLogic?.Rollback();

        // isAnimatingAction stays true until the rollback animation, or the skipped-animation
        // path, runs its callback and resets it.
        isAnimatingAction = true;
        if (PERFORM_ACTION_VERBOSE)
        {
            Debug.LogError($"[Action] AnimateAction RollbackCurrentAction {CurrentActionLogic.Action} {name}");
        }

        if (ALWAYS_SKIP_ACTION_ANIMATIONS)
        {
            FinalActionPostAnimation(() => { isAnimatingAction = false; });
        }
        else
        {
            StartCoroutine(AnimateActionCO(feedback.ExitSpecialActionCO, () => { isAnimatingAction = false; }));
        }
    }

    public void EndAction(bool completed, bool keepTargetCreatures = false)
    {
        // The action is captured before ClearAction resets it, since the TrainProfession check
        // below still needs it.
        var action = ActionChoice.action;
        RemoveAllWorkers(false, false);
        //IMPORTANT! FIRST REMOVE ALL WORKERS (is not just for visuals, some workers are removed and performed) AND THEN RESET THE ACTION
        //RESET THE ACTION

        
        //see ActionHandler.OnTurnStarted to see how building returns to idle, it is based upon CURRENT ACTION: when it is not None and FINISHED performing, it goes back to idle.
        feedback.ClearStructure();

        ClearAction(keepTargetCreatures);

        // After a completed training, the keep-trained setting restores the wish to be active.
        if (action==WorkAction.TrainProfession)
        {
            if (completed)
            {
                if (GConfig.I.keepTrainedOnTheJob)
                {
                    _weWantThisActivated = true; //restore "activated" state to pre-perform state
                }
            }
        }
    }

    public bool IsClassBuilding()
    {
        return definition.IsClassBuilding();
    }

    public bool HasAnySpecialState(Alignment alignment = Alignment.NONE)
    {
        return SSComponent.HasAnySpecialState(alignment);
    }

    public BuildingSpecialStateLogic GetSpecialState(int sequentialIndex)
    {
        return SSComponent.GetSpecialState(sequentialIndex);
    }

    public BuildingSpecialStateLogic GetSpecialState(BuildingSpecialStateDefinition ssDef)
    {
        return SSComponent.GetSpecialState(ssDef);
    }

    public int SpecialStatesNumber
    {
        get
        {
            return SSComponent.SpecialStatesNumber;
        }
    }

    public void ClearSpecialStates(Alignment ofAlignment = Alignment.NONE)
    {
        SSComponent.ClearSpecialStates(ofAlignment);
    }

    public void ClearSpecialState(BuildingSpecialStateDefinition bssDef)
    {
        SSComponent.ClearSpecialState(bssDef);

    }

    void UpdateSpecialStates()
    {
        SSComponent.UpdateSpecialStates();
    }

    public override void CheckEventReaction(EventDefinition eventDef)
    {
        SSComponent.CheckEventReaction(eventDef);
    }

    public void RefreshSSEffects()
    {
        // Each flag becomes true if any current state sets it: halved production, blocked
        // production and all pips blocked are checked for every building.
        bool h = false;
        for (int n = 0; n < SSComponent.SpecialStates.Count; n++)
        {
            if (SSComponent.SpecialStates[n].bssDef.productionHalved)
            {
                h = true;
                break;
            }
        }

        SetHalvedProduction(h);

        bool p = false;
        for (int n = 0; n < SSComponent.SpecialStates.Count; n++)
        {
            if (SSComponent.SpecialStates[n].bssDef.productionBlocked)
            {
                p = true;
                break;
            }
        }
        SetBlockedProduction(p);

        bool a = false;
        for (int n = 0; n < SSComponent.SpecialStates.Count; n++)
        {
            if (SSComponent.SpecialStates[n].bssDef.allPipsBlocked)
            {
                a = true;
                break;
            }
        }

        SetAllPipsBlocked(a);

        // Growth and dwelling blocks are only computed for dwellings.
        if (this is BuildingDwelling)
        {
            var dw = this as BuildingDwelling;
            bool g = false;
            for (int n = 0; n < SSComponent.SpecialStates.Count; n++)
            {
                if (SSComponent.SpecialStates[n].bssDef.growthBlocked)
                {
                    g = true;
                    break;
                }
            }
            dw.SetGrowthBlocked(g);

            bool d = false;
            for (int n = 0; n < SSComponent.SpecialStates.Count; n++)
            {
                if (SSComponent.SpecialStates[n].bssDef.dwellingBlocked)
                {
                    d = true;
                    break;
                }
            }
            dw.SetDwellingBlocked(d);
        }

        // Run after the blocks are applied, so a change in dwelling blocks can let homeless
        // creatures find homes.
        Game.I.buildingsHandler.CheckForHomelessCreaturesFindingHomes();
    }

    public bool HasSomeFreePipNeedingCure(CreatureSpecialStateDefinition cssDef)
    {
        // Returns false straight away when no trait of this building can cure the state.
        if (!CanCure(cssDef))
            return false;

        return GetPatientsForCuring(cssDef).Count > 0;
    }

    public List<Pipo> GetPatientsForCuring(CreatureSpecialStateDefinition cssDef)
    {
        // Starts from every pip that has the state and is not barred from being cured of it.
        var allList = Game.I.pipsHandler.GetAllPips().Where((p) =>
        {
            return p.HasSpecialState(cssDef) && !p.CannotBeCuredFrom(cssDef);
        }).ToList();

        if (allList.Count == 0)
            return allList;

        // For states that do not stop work, only free pips stay as patients; any pip with an
        // occupying action is removed in every case.
        if (!cssDef.cannotWork)
        {
            allList.RemoveWhere((p) => { return !p.Free; });
        }

        allList.RemoveWhere((p) => { return p.HasActionOccupying; });
        if (HasWorkers())
        {
            //STILL as worker (worker pips get removed on turn end, this check is still needed
            Debug.LogError("STILL HAD AS WORKER: " + workerPips[0].name, workerPips[0].gameObject);
            // A first worker that still holds the state and can be cured is added back as a
            // patient, and this case is logged as an error.
            if (workerPips[0].HasSpecialState(cssDef) && !workerPips[0].CannotBeCuredFrom(cssDef))
            {
                //temporarily allow cures of worker
                allList.Add(workerPips[0] as Pipo);
            }
        }

        return allList;
    }

    public ParameterizedTrait TraitForCuring(CreatureSpecialStateDefinition cssDef)
    {
        ParameterizedTrait found = null;
        // Definition traits are checked first, then dynamic traits, and the last matching trait
        // found is returned.
        void Action(ParameterizedTrait x)
        {
            if (x.CanCure(cssDef))
            {
                found = x;
            }
        }

        for (int n = 0; n < definition.AllTraits.r.Count; n++)
        {
            Action(definition.AllTraits.r[n]);
        }

        for (int n = 0; n < DynamicTraits.Pairs.Count; n++)
        {
            Action(DynamicTraits.Pairs[n].ptr);
        }

        return found;
    }

    public bool CanCure(CreatureSpecialStateDefinition cssDef)
    {
        return TraitForCuring(cssDef) != null;
    }

    public bool Walkable
    {
        get
        {
            return definition.flagWalkable;
        }
    }
    public bool Enterable
    {
        get
        {
            return definition.flagEnterable;
        }
    }

    public void AddSpecialStateNotification(BuildingSpecialStateLogic ss)
    {
        infoUI.AddNotification(ss.bssDef.Icon, ss.LastingTurns, false, true);
    }

    public void RemoveSpecialStateNotification(BuildingSpecialStateLogic ss)
    {
        infoUI.RemoveNotification(ss.bssDef.Icon);
    }

    public void SetBlockedProduction(bool choice)
    {
        blockedProduction = choice;
        // Blocking production also removes every worker and clears the current action.
        if (choice)
        {
            RemoveAllWorkers(false,false);
            ClearAction();
        }
    }

    public void SetHalvedProduction(bool choice)
    {
        halvedProduction = choice;
    }

    public void SetAllPipsBlocked(bool choice)
    {
        allPipsBlocked = choice;
        // Blocking all pips removes every worker but keeps the current action.
        if (choice)
        {
            RemoveAllWorkers(false, false);
        }
    }

    public void HoldCurrentProduction()
    {
        feedback.HoldCurrentProduction();
    }

    public void ReleaseCurrentProduction()
    {
        feedback.ReleaseCurrentProduction();
    }

    public void HideGUI()
    {
        feedback.ForceHideGUI();
    }

    public void RefreshFeedback()
    {
        UpdateActivationFeedback();
        feedback.RefreshDynamicProductionPopUp();
        feedback.RefreshProduction();
        // Reapplies the current global wind force so the refreshed building matches the others.
        ApplyWind(Game.I.WindHandler.WindForce);
    }

    public void RefreshDesaturation()
    {
        UpdateActivationFeedback();
    }

    public virtual void UpdateActivationFeedback()
    {
        feedback.UpdateActivationFeedback();
    }

    public override void PlaceHere(GameObject go, bool reparent = false)
    {
        Terrain.PlaceHere(go, reparent);

        go.transform.position = transform.position;
    }

    public void SpawnHere(GameWorldElement el)
    {
        terrain.PlaceCreatureHere(el, true);
    }

    protected void Print(string s)
    {
        // If reading the name or GameObject throws, the message is still logged as an error with a
        // null-building tag.
        try
        {
            Debug.Log(name + " " + s, gameObject);
        }
        catch (Exception ex)
        {
            Debug.LogError("[NULL building] " + s);
            Debug.LogError(ex);
        }
    }

    public static void SPrint(Building b, string s)
    {
        try
        {
            Debug.Log(b.name + " " + s, b.gameObject);
        }
        catch (Exception e)
        {
            Debug.LogError("[NULL building] " + s);
            Debug.LogError(e);
        }
    }

    public bool HasSpecialUseAction()
    {
        // A building has a special use action whenever its definition's action key is not empty.
        return definition.specialCreatureActionKey != "";
    }

    /// <summary>
    /// Scale gem totals cached by the composite key built in GetTotGemsForScale; emptied by
    /// ClearModificationCaches.
    /// </summary>
    private Dictionary<int,int> totGemsCache = new Dictionary<int,int>();

    /// <summary>
    /// Sums max values of gems that pass Creature.GemFunc for the chosen function, so callers must
    /// set the matching static Creature.GemFuncParam fields before calling.
    /// </summary>
    private int GetTotalGemsWithFunc(GemFuncType gemFuncType, GemSourceType gemSourceType = GemSourceType.ALL, GameElementDefinition parameterDef = null, bool forTopPulsing = false)
    {
        int total = 0;
        void Action(ParameterizedTrait ptr)
        {
            BuildingTrait trait = (BuildingTrait)ptr.trait;
            if (trait.ScaleGem == null)
                return;

            Resource r = trait.ScaleGem;
            if (Creature.GemFunc(r, gemFuncType))
                total += r.max;
        }

        if (gemSourceType == GemSourceType.ALL || gemSourceType == GemSourceType.Production)
        {
            // Production outputs count only when the building is active and the caller asks for
            // top pulsing.
            if (Activated && forTopPulsing)
            {
                for (int n = 0; n < outputResources.Length; n++)
                {
                    Resource r = outputResources[n];
                    if (Creature.GemFunc(r, gemFuncType)) 
                        total += r.max;
                }
            }
        }

        if (gemSourceType == GemSourceType.ALL || gemSourceType == GemSourceType.SS)
        {
            for (int n = 0; n < SSComponent.SpecialStates.Count; n++)
            {
                BuildingSpecialStateLogic ss = SSComponent.SpecialStates[n];
                // A parameter definition limits the special-state source to that one state.
                if (parameterDef != null && ss.bssDef != parameterDef)
                    continue;
                if (ss.bssDef.IsProducingScaleGems())
                {
                    // While curing a state, the gem of the state being cured is left out, since
                    // its ID equals the action parameter.
                    if (ActionChoice.HasAsCurrentAction(WorkAction.CureBSS))
                    {
                        if (ActionChoice.param != ss.bssDef.ID)
                        {
                            var r = ss.bssDef.producedScaleGem;
                            if (Creature.GemFunc(r, gemFuncType))
                                total += r.max;
                        }
                    }
                    else
                    {
                        var r = ss.bssDef.producedScaleGem;
                        if (Creature.GemFunc(r, gemFuncType))
                            total += r.max;
                    }
                }
            }
        }

        if (gemSourceType == GemSourceType.ALL || gemSourceType == GemSourceType.Traits)
        {
            // Definition and dynamic trait gems count only when traits are active.
            if (TraitsAreActive())
            {
                var allTraits = definition.AllTraits.r;
                for (var n = 0; n < allTraits.Count; n++)
                {
                    Action(allTraits[n]);
                }

                for (int i = 0; i < DynamicTraits.Pairs.Count; i++)
                {
                    Action(DynamicTraits.Pairs[i].ptr);
                }
            }
        }

        return total;
    }

    public int GetTotalProducedGems(ResourceType gemResType, bool forTopPulsing = false)
    {
        // Sets the resource type the gem function reads, then counts production, special-state and
        // trait gems.
        Creature.GemFuncParam1 = gemResType;
        return GetTotalGemsWithFunc(GemFuncType.Res, GemSourceType.ALL, null, forTopPulsing);
    }

    /// <summary>
    /// Clears caches that hold info that change for example when you change the building's production. Not caches like "isUnreacheable".
    /// </summary>
    public void ClearModificationCaches()
    {
        totGemsCache.Clear();
    }

    public int GetTotGemsForScale(ScaleDefinition scale, bool forLowering, GemSourceType gemSourceType = GemSourceType.ALL, GameElementDefinition parameterDef = null)
    {
        // Packs scale, lowering flag, source and parameter into one key, for example scale 3,
        // lowering, source 2 and parameter 5 give 300000 + 1000 + 20000 + 5 = 321005.
        var refCompKey = scale.ID * 100000 + (forLowering == true ? 1000 : 0) + (int)gemSourceType * 10000 + (parameterDef != null ? parameterDef.ID : 0);
        int existing;
        if (totGemsCache.TryGetValue(refCompKey, out existing))
        {
            return existing;
        }

        Creature.GemFuncParam2 = scale;
        Creature.GemFuncParam3 = forLowering;
        // Called without top pulsing, so cached totals never include production outputs.
        totGemsCache[refCompKey] = GetTotalGemsWithFunc(GemFuncType.Scale, gemSourceType, parameterDef);
        return totGemsCache[refCompKey];
    }

    public int GetTotGemsForScale_ForElder(ScaleDefinition scale, bool forLowering, GemSourceType gemSourceType = GemSourceType.ALL, GameElementDefinition parameterDef = null)
    {
        // Sums every elder-generated resource that matches the scale and direction, without using
        // the cache.
        int tot = 0;
        for (int n = 0; n < SpecialElderGeneratedResources.Count; n++)
        {
            foreach (var res in SpecialElderGeneratedResources[n].Resources)
            {
                if (res.MatchesScale(scale, forLowering))
                {
                    tot += res.max;
                }
            }
        }
        return tot;
    }

    public CreatureSpecialStateDefinition CSSDefForAddition => SSComponent.CSSDefForAddition;

    public bool IsMarkedForCSSAddition
    {
        get
        {
            // Marked only when the building has workers and one of them still lacks the state to
            // be added.
            if (!HasWorkers())
                return false;

            if (GetWorkerForCSSAddition() == null)
                return false;

            return true;
        }
    }

    Worker GetWorkerForCSSAddition()
    {
        // Returns the first worker without the state, or null when there is no state or every
        // worker already has it.
        var cssDef = CSSDefForAddition;
        if (cssDef == null)
            return null;

        Worker found = null;

        var workers = GetWorkers();

        for (int i = 0; i < workers.Count; i++)
        {
            var worker = workers[i];
            if (!worker.HasSpecialState(cssDef))
            {
                found = worker;
                break;
            }
        }

        return found;
    }

    public IEnumerator AnimateMarkedCSSAdditionCO()
    {
        // Requires IsMarkedForCSSAddition to hold, since the worker found here is used directly.
        var cssDef = CSSDefForAddition;
        var worker = GetWorkerForCSSAddition();

        if (!TConfig.I.SuperFastPassTurn_PrepareAnims)
        {
            yield return worker.PrepareForAnimationCO(true);
        }

        // The state is added between the optional preparation and the post-animation wait, then
        // the worker's logic resumes.
        worker.AddSpecialState(cssDef, -1, false, true);

        if (!TConfig.I.FastPassTurn_PassTurnSpeed)
        {
            yield return new WaitForSeconds(GConfig.I.pipPostMarkedAnimationWait);
        }
        worker.UnpauseAllLogic();
    }

    public bool WillCureUnreachableAfter(Building b)
    {
        if (!IsUnreachable)
        {
            return false;
        }

        return Game.I.BuildingPlacementHandler.CanBeReachedWithRoad(this, b); //this will exclude the <b> building for testing (supposed to be removed right after)
    }

    bool TestUnreachable()
    {
        // Unreachable means no road connection for this building.
        return !Game.I.BuildingPlacementHandler.CanBeReachedWithRoad(this);
    }

    bool TestAbandoned()
    {
        bool ab = false;

        // Unbuilt buildings are never abandoned.
        if (!IsBuilt)
        {
            return false;
        }

        // Zero real output marks abandonment when the global setting is on, or for pip dwellings
        // regardless of it.
        if (ZERO_PRODUCTION_BECOMES_ABANDONED || definition.IsPipDwelling())
        {
            ab |= !CanActuallyProduceSomeOutput(false, DEBUG_ABANDONED);
            if (DEBUG_ABANDONED)
            {
                if (ab)
                {
                    Debug.LogError("Building " + name + " is ABANDONED due to !CanActuallyProduceSomeOutput", gameObject);
                }
            }
        }
        if (NEW_ABANDONED_MECHANIC)
        {
            // Under the newer mechanic, failing the production requirements also marks
            // abandonment.
            ab = ab || !FulfillsRequirementsForProduction(true, DEBUG_ABANDONED);
            if (DEBUG_ABANDONED)
            {
                if (ab)
                {
                    Debug.LogError("Building " + name + " is ABANDONED due to !FulfillsRequirementsForProduction", gameObject);
                }
            }
        }

        return ab;
    }

    List<Creature> occupyCreatures_Cache = new List<Creature>();

    List<Creature> filteredCreatures_cache = new List<Creature>();

    DynamicTraits dynamicTraits = new DynamicTraits();
    int prevExchangeId = -1;
    List<ParameterizedTrait> paramTraitsCache = new List<ParameterizedTrait>();

    public bool CanUseForActions
    {
        get
        {
            // Actions are allowed unless production is blocked by a special state.
            return !blockedProduction;
        }
    }

    private List<Creature> placedInsideCreatures = new List<Creature>();
}
