using Cat.Localization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static System.Math;

/// <summary>
/// Handles the state, evolution and distribution of resources in placed buildings.
/// Receives messages from <see cref="BuildingFeedback"/>
/// </summary>
public partial class Building : GameWorldElement, IGameplayElement, ISSTarget
{
    // =======================================================================================================
    #region Members
    // =======================================================================================================

    #region Action Flow

    public IEnumerator AnimateActionCO(System.Func<IEnumerator> animCoroutine, System.Action action)
    {
        // The flag is raised before any yield and before the feedback refresh, and this coroutine
        // never clears it.
        isAnimatingAction = true;

        UpdateActivationFeedback();

        if (animCoroutine != null)
        {
            // Yielding the returned enumerator makes Unity run the nested animation to the end
            // before the code below continues.
            yield return animCoroutine();
        }
        else
        {
            // With no animation this still waits one frame, so the action never finishes in the
            // frame it started.
            yield return null;
        }

        // When picking is enabled and a pick is in progress, the final action waits until the
        // player has finished picking creatures.
        if (GConfig.I.enablePicking)
        {
            if (CreaturePicker.I.IsCreaturePicking)
            {
                yield return CreaturePicker.I.WaitForCreaturePickingCO();
            }
        }

        // The action only runs after the animation and any picking wait are both done.
        FinalActionPostAnimation(action);

    }

    #endregion

    #endregion

    /// <summary>
    /// Puts the building back into its last lasting state; a building that is not present goes back
    /// to WIP.
    /// </summary>
    public void SetStateToPreviousBuiltOrWIP()
    {
        if (!isPresent)
        {
            SetState(BuildingState.WIP, true);
            // The target is one stage above the current one, so the next commit advances
            // construction by exactly one step, e.g. current 2 gives target 3.
            TargetBuildingStage = CurrentBuildingStage + 1;
            return;
        }

        // Undamaged goes to Built and ruined goes to Ruins; a damaged but not ruined building
        // falls through to Built as well.
        if (this.IsUndamaged)
        {
            SetState(BuildingState.Built, true);
        }
        else if (this.IsRuined)
        {
            SetState(BuildingState.Ruins, true);
        }
        else
        {
            SetState(BuildingState.Built, true);
        }
    }


    #region Changes of State
    // =======================================================================================================

    public virtual void FinalDestroy(bool forceClear = false, bool wasHidden = false, bool triggerRefresh = true, bool clearForReset = false)
    {
        //exit state
        ExitState(this.state);

        // A reset clear skips the special states, the presence update and the removal of
        // creatures; only the unregistering and hiding below still run.
        if (!clearForReset)
        {
            ClearSpecialStates(Alignment.NONE);
            SetPresenceState(false, true); //we want to update the isPresent because OnDisable does not call this.

            RemoveAllCreatures();
        }

        // The building is taken out of the handler's list before it is deactivated, so it is not
        // counted when the status refresh below runs.
        Game.I.buildingsHandler.RemoveBuilding(this);
        this.SetActive(false);
        enabled = false;
        // If the building was already hidden, the visual removal calls on feedback are skipped.
        if (!wasHidden)
        {
            this.feedback.RemoveBuilding();
            this.feedback.DisablePresence();
            this.feedback.Hide();
        }

        // The global status refresh runs only for a real destruction and only when the caller asks
        // for it.
        if (!clearForReset && triggerRefresh)
        {
            Game.I.buildingsHandler.HandleBuildingStatusChange(false, false, false);
        }

        // Unsubscribing stops the disabled building from still getting gathering-phase and new-day
        // callbacks.
        Game.I.onStartPhaseGathering -= StartPhaseGathering;
        Game.I.onStartNewDay -= StartNewDay;

        ClearFX();

        this.infoUI.ClearScaleGems();

        // Any pending delayed calls are stopped, so nothing runs on the building after it is
        // destroyed.
        StopAllDelays();
    }

    /// <summary>
    /// Workers are removed with checkAutoActions set, so each of them records this building as its
    /// LastJob; creatures placed inside are removed after that.
    /// </summary>
    protected void RemoveAllCreatures()
    {
        RemoveAllWorkers(false, true);
        RemoveAllPlacedInside();

    }

    /// <summary>
    /// The null check and the reset make repeated calls do nothing.
    /// </summary>
    private void ClearFX()
    {
        if (activeFXGo != null)
        {
            SpecialFXHandler.CleanDestroyFX(activeFXGo);
            activeFXGo = null;
        }
    }

    /// <summary>
    /// Forcing stage 0 sets both the target and the current stage through a commit before the state
    /// becomes Ruins.
    /// </summary>
    public void Ruin()
    {
        Game.I.statisticsHandler.Increment(StatisticType.N_BUILDINGS_RUINED, 1);
        ForceBuildingStage(0);
        SetState(BuildingState.Ruins, true);
    }

    public void DamageDestroy(DamageType type)
    {
        // This passes the full current hitpoints; for Physical damage the damage resistance is
        // still subtracted in Damage, so the hit can fall short of zero.
        this.Damage(CurrentHitpoints, type);
    }

    public void Damage(int damagePerTurn, DamageType damageType)
    {

        // Ruins and Planned buildings ignore all damage.
        if (this.IsState(BuildingState.Ruins))
        {
            return;
        }

        if (this.IsState(BuildingState.Planned))
        {
            return;
        }

        if (damageType == DamageType.Physical)
        {
            // Physical damage is reduced by resistance and floored at 0, e.g. 3 damage against
            // resistance 5 becomes 0 and returns below.
            int dR = modifiersDict[ModifierType.Damage_Resistance];
            damagePerTurn -= dR;
            damagePerTurn = Mathf.Max(0, damagePerTurn);
        }

        if (damagePerTurn <= 0)
        {
            return;
        }

        //just a little animation feedback.
        if (IsWip)
        {
            // A WIP building takes damage equal to its whole hitpoints, so any hit that gets past
            // resistance brings it to 0.
            damagePerTurn = CurrentHitpoints;
        }

        // Task buildings get no impact sound, no hit feedback and no terrain icon.
        if (!definition.IsTask())
        {
            Game.I.audioController.Play("ev_impact", 0.0f, 0.1f, false, false, 1f, false, SfxType.UI, false);
            feedback.DamageHit();
        }

        // Hitpoints stay in 0..MaxHitpoints, e.g. 5 HP hit for 7 becomes 0.
        int newHitpoints = Mathf.Clamp(CurrentHitpoints - damagePerTurn, 0, MaxHitpoints);
        CurrentHitpoints = newHitpoints;

        Game.I.instructionsHandler.UnlockHint("Build_repair");

        if (!definition.IsTask())
        {
            terrain.InfoUI.TemporaryStateIcon.Set(Game.I.spritesHandler.GetGeneralIcon("damage"));
            terrain.InfoUI.RefreshTempWarning();
        }

        UpdateActivationFeedback();

        // At zero hitpoints a planted building is cleared from the terrain; any other building
        // becomes Ruins.
        if (CurrentHitpoints == 0)
        {
            if (definition.IsPlanted)
            {
                terrain.ClearBuilding(false, false);
                terrain.InfoUI.TemporaryStateIcon.Set(Game.I.spritesHandler.GetGeneralIcon("destroy"));
                terrain.InfoUI.RefreshTempWarning();
            }
            else
            {
                SetState(BuildingState.Ruins, true);

                if (!definition.IsTask())
                {
                    terrain.InfoUI.TemporaryStateIcon.Set(Game.I.spritesHandler.GetGeneralIcon("clearruins"));
                    terrain.InfoUI.RefreshTempWarning();
                }
            }


        }
    }

    public Transform Transform => tr;

    
    public GameElementInfoUI InfoUI => infoUI;

    /// <summary>
    /// Healing is clamped to MaxHitpoints, e.g. 8/10 cured by 5 becomes 10, and a building that
    /// ends undamaged returns to Built.
    /// </summary>
    public void CureDamage(int curedDamage)
    {
        CurrentHitpoints = Mathf.Clamp(CurrentHitpoints + curedDamage, 0, MaxHitpoints);

        UpdateActivationFeedback();

        if (IsUndamaged)
        {
            SetState(BuildingState.Built, true);
        }
    }

    #endregion

    #region Worker and Resource Management
    // =======================================================================================================

    public void ToggleLocking()
    {
        // Flips the saved per-building flag in place; nothing else is updated here.
        saveData.nolockWorker = !saveData.nolockWorker;
    }

    /// <summary>
    /// Assigns workers in instant mode to then be swapped after a recap is presented.
    /// </summary>
    bool DirectAddWorkers(ActionAssignment workAction, int nWorkers)
    {
        // Stops at the first failure and returns false; workers added before it stay added, e.g.
        // asking for 3 when the second fails leaves 1 added.
        for (int i = 0; i < nWorkers; i++)
        {
            bool added = DirectAddWorker(workAction);

            if (!added)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Reserves workers without moving them, either through an interactive pick or by taking them
    /// directly.
    /// </summary>
    bool BookWorkers(ActionAssignment assignment, int nWorkers, bool autoPick = false)
    {

        if (DEBUG_CONSTRUCTION || DEBUG_PIPO_ASSIGNMENT)
        {
            Print("Booking worker");
        }

        bool picked = true;
        // The picking path only collects candidates and starts a picking phase, so it returns true
        // before any worker is actually taken.
        if (!autoPick && CreaturePicker.PICK_FIRST_SELECT_ACTION && CreaturePicker.PICK_BUTTON_HELD && GConfig.I.enablePicking)
        {
            if (nWorkers > 0)
            {

                // pickablePips is a reused list, so it must be cleared before it is filled again.
                pickablePips.Clear();

                foreach (var item in PipsHandler.I.GetAllAlivePips_NoAlloc())
                {
                    // Candidates must be workable for this building and action; busy pips are kept
                    // only when the picker allows busy ones.
                    if (Game.I.pipsHandler.IsWorkablePip(item, this, assignment.Action, assignment.Param))
                    {
                        if (CreaturePicker.PICK_ALSO_BUSY | !item.Busy)
                        {
                            pickablePips.Add(item);
                        }
                    }
                }

                CreaturePicker.I.StartPickingPhase(assignment.Action, assignment.Param, nWorkers, pickablePips, this, true);
            }
        }
        else
        {

            // Workers are taken without travel (moveHimHere false); a failure marks the booking as
            // failed but the loop still tries the rest.
            for (int i = 0; i < nWorkers; i++)
            {
                bool taken = TakeWorker(assignment, null, false);

                if (!taken)
                {
                    picked = false;
                }

            }
        }


        // On failure hasBookedWorkers stays unset, while any workers already taken remain in
        // workerPips.
        if (!picked) { return false; }


        // While this flag is set, RemoveWorker refuses to remove anyone.
        hasBookedWorkers = true;

        return true;


    }

    /// <summary>
    /// Sends booked workers to their wait spots unless in instant mode, then lifts the block on
    /// removal.
    /// </summary>
    void AddBookedWorkers(bool instantMode = false)
    {
        if (!instantMode)
        {
            MoveBookedWorkersHere();
        }

        hasBookedWorkers = false;
    }

    void FeedbackGetWorkers(WorkAction action, int param = 0, bool getElder = true, int firstNew = 0)
    {
        if (!Game.I.SaveGameData.CurrentlyLoading)
        {
            // The elder follows only when the first worker is not the elder, and never during a
            // save-game load.
            if (getElder)
            {
                if (workerPips.HasElements() && !workerPips[0].IsElder)
                {
                    if (Game.I.elder.NotNull())
                    {
                        Game.I.elder.FollowWorkerTo(this);
                    }
                }
            }
        }

        for (int i = 0; i < workerPips.Count; i++)
        {
            Worker worker = workerPips[i];

            // Only workers at or after firstNew get the float feedback, e.g. with 1 worker before
            // and 3 now, indices 1 and 2 do; every worker has its working building set.
            if (i >= firstNew)
            {
                feedback.AddOneWorker_SendFloat();
            }
            worker.SetWorkingBuilding(this, action, param);
        }
    }

    /// <summary>
    /// Adds worker and activates this building. Used for Instant Mode.
    /// </summary>

    public void DirectAddWorkerAndActivate(ActionAssignment action, Worker prechosenWorker = null, bool fromPicking = false)
    {
        // Only a Use assignment activates the building after the worker is added.
        DirectAddWorker(action, prechosenWorker, getElder: true, fromPicking: fromPicking);

        if (action.Action == WorkAction.Use)
        {
            ApplyActivation();
        }

    }

    /// <summary>
    /// Adds worker and does not increment/activate the building. Used at load.
    /// </summary>

    public bool DirectAddWorker(ActionAssignment action, Worker prechosenWorker = null, bool getElder = true, bool atLoad = false, bool fromPicking = false)
    {
        // Adds one worker, records the action choice and sends feedback without starting
        // activation.
        ActionLogic actionLogic = ActionLogicFor(action.Action, action.Param);

        GameElementDefinition specificDefinition;
        // Use and NONE carry no specific definition; other actions take it from their action
        // logic.
        if (action.Action == WorkAction.Use || action.Action == WorkAction.NONE)
        {
            specificDefinition = null;
        }
        else
        {
            specificDefinition = actionLogic.GED;
        }

        // Without action logic the minimum workers from the building definition is the limit.
        int neededWorkers = actionLogic != null ? actionLogic.Definition.NeededWorkers_Actual(this) : definition.neededWorkersMin;

        // At load an extra worker beyond the needed count is rejected with an error instead of
        // being added.
        if (atLoad)
        {
            if (workerPips.Count >= neededWorkers)
            {
                Debug.LogError($"Trying to add a worker at {name} for action {action} but it already has {workerPips.Count}");
                return false;
            }
        }

        if (DEBUG_CONSTRUCTION || DEBUG_PIPO_ASSIGNMENT)
        {
            Print("Adding worker");
        }
        // The count before adding lets FeedbackGetWorkers float feedback only for the new worker.
        int nBefore = workerPips.Count;
        bool added = TakeWorker(action, prechosenWorker);

        if (added)
        {

            // Turns are only filled when the worker came from picking and the action is not Use;
            // otherwise 0 is passed.
            int turnsRemaining = fromPicking && action.Action != WorkAction.Use ? actionLogic.Cost(withAdditionalCosts: true).Turns : 0;
            ActionChoice.AssignAction(action.Action, action.Param, specificDefinition, turnsRequired: turnsRemaining);
            Game.I.resourcesPoolGui.UpdateModificationsDueToBuilding(this, false);

            FeedbackGetWorkers(action.Action, action.Param, getElder, nBefore);

            // With an insane worker the input is replaced by one unit of a random current resource
            // type, which GetCurrentInputResources then returns.
            if (HasInsaneWorker)
            {
                ResourceType randomType = Game.I.resourcesHandler.GetRandomResourceTypeFromCurrent(false);

                insaneInputResources = new List<Resource> { new Resource(randomType, 1) };
            }
        }
        else
        {
            Debug.LogWarning("Cannot get a free worker!");
        }

        return added;
    }

    public bool RemoveWorker(bool keepTools = false, Worker alreadyChosenPip = null)
    {
        // Booked workers cannot be removed until AddBookedWorkers clears the flag.
        if (hasBookedWorkers)
        {
            return false;
        }

        if (DEBUG_CONSTRUCTION || DEBUG_PIPO_ASSIGNMENT)
        {
            Print("Removing worker");
        }

        bool removed = workerPips.Count > 0;

        if (removed)
        {
            // Removes the chosen pip or, if none is given, the last one in workerPips.
            FreeLastPipFromWorking(keepTools, alreadyChosenPip);

            feedback.RemoveOneWorker_SendFloat();

            // Dwellings keep their activation wish when a worker leaves; every other building
            // drops it.
            if (definition.IsDwelling())
            {
                //we keep the building activated.
            }
            else
            {
                _weWantThisActivated = false;
            }
        }
        else
        {
            Debug.LogWarning("We already freed all of our Pips!");
        }

        return removed;
    }

    /// <summary>
    /// To be used when a building is changed to Conclude or Use.
    /// In this mode we just remove the building if it is activated, and return its input resources.
    /// </summary>
    public void AutoRemoveAssignment(bool force = false)
    {
        // Active buildings are deactivated and their inputs refunded; force also marks the
        // building as preferred active this turn, even if it was not active.
        if (activated || force)
        {
            if (activated)
            {
                DeactivateAndRestoreInputResources();
            }

            if (force)
            {
                _wePreferredItActivatedThisTurn = true;
            }
        }

        // All workers are released in every case, each recording this building as LastJob.
        RemoveAllWorkers(false, true);
    }

    public void RemoveAllWorkers(bool keepTools = false, bool checkAutoActions = false)
    {
        if (checkAutoActions)
        {
            // A snapshot is needed because RemoveWorker empties workerPips during the loop.
            prevWorkers.Clear();
            prevWorkers.AddRange(workerPips);
        }

        int count = this.workerPips.Count;
        // Each call removes the last worker, so the loop runs once per original worker; while
        // workers are booked every call returns false and none are removed.
        for (int i = count - 1; i >= 0; i--)
        {
            RemoveWorker(keepTools);
        }

        if (checkAutoActions)
        {
            foreach (var pip in prevWorkers)
            {
                // Each former worker remembers this building's definition as its last job.
                pip.LastJob = this.definition;
            }
        }
    }

    #endregion

    #region Loading
    // =======================================================================================================

    public void LoadAssignedCreatures()
    {
        //backup, as FreeLastPipFromWorking() will clear the action.
        ActionChoice choice = new ActionChoice();
        // The action choice itself is left on saveData; only remainingTurns is saved and written
        // back below.
        choice.remainingTurns = saveData.actionChoice.remainingTurns;

        if (loadedWorkerSequentialIDs.HasElements())
        {
            for (int i = 0; i < loadedWorkerSequentialIDs.Length; i++)
            {
                int pipWorkerUID = loadedWorkerSequentialIDs[i];

                Pipo pip = Game.I.pipsHandler.GetPipByUID(pipWorkerUID);

                // Missing pips are logged and skipped, so fewer workers than saved can be
                // restored.
                if (pip == null)
                {
                    Cat.Debug.LogError($"Trying to load workerid {pipWorkerUID} but it was not found. Skipping it");
                    continue;
                }

                // The pip is placed at the first wait spot before being added.
                pip.TeleportPos(GetWaitFrontPosition(0));

                // Adds with the saved assignment and atLoad set, so the needed-worker limit is
                // enforced and activation is not applied.
                bool added = DirectAddWorker(saveData.actionChoice.ActionAssignment, pip, true, true);
            }
        }

        bool skipped = false;

        saveData.actionChoice.remainingTurns = choice.remainingTurns;
        // Only special actions that are not paused are assigned to the action library.
        if (saveData.actionChoice.HasSpecialAction() && !saveData.actionChoice.paused)
        {
            ActionLogic actionLogic = ActionLogicFor(saveData.actionChoice.action, saveData.actionChoice.param);
            // Too few restored workers wipes the action choice and sets skipped, except for Plant
            // on a WIP building.
            if (workerPips.Count < actionLogic.Definition.NeededWorkers_Actual(this))
            {
                if (!(saveData.actionChoice.action == WorkAction.Plant && IsWip)) //round 2 has no workers
                {
                    Debug.LogError($"Number of loaded pips is lower than the number needed by action {actionLogic.Definition.name} at building {name}! Skip assigning Pips to it!", gameObject);
                    saveData.actionChoice = new ActionChoice();
                    skipped = true;
                }
            }


            if (!skipped)
            {
                Game.I.specialCreatureActionLibrary.AssignToSpecialAction(this, saveData.actionChoice.action, actionLogic.WorkerAndTargetCreatures.ToArray(), null, actionLogic.UseGenericActionKey);
            }
        }



        // Creatures saved as placed inside are put back; missing ones are logged and skipped.
        if (saveData.PlacedInsideUIDs.HasElements())
        {
            for (int i = 0; i < saveData.PlacedInsideUIDs.Length; i++)
            {
                int placedInsideUID = saveData.PlacedInsideUIDs[i];
                Creature creature = Game.I.creaturesHandler.GetCreatureByUID(placedInsideUID);

                if (creature == null)
                {
                    Debug.LogError($"Could not load any creature with UID {placedInsideUID}. Skipping it.");
                    continue;
                }

                AddPlacedInside(creature);
            }
        }


        // A dwelling with a Use action is reset to NONE and marks the load as skipped.
        if (saveData.actionChoice.action == WorkAction.Use && definition.IsDwelling())
        {
            Debug.LogError($"Dwelling {name} having {saveData.actionChoice.action} action!!");
            skipped = true;
            saveData.actionChoice.action = WorkAction.NONE;
        }


        if (saveData.TargetCreatureUIDs.HasElements())
        {
            targetCreatures.Clear();

            // Targets are only kept for these six actions; any other action marks the load as
            // skipped, so the targets are freed.
            if (!(saveData.actionChoice.action == WorkAction.CureCSS || saveData.actionChoice.action == WorkAction.CorpseBury || saveData.actionChoice.action == WorkAction.Execution ||
                saveData.actionChoice.action == WorkAction.Exile || saveData.actionChoice.action == WorkAction.Pyre || saveData.actionChoice.action == WorkAction.Imprison))
            {
                skipped = true;
            }

            for (int i = 0; i < saveData.TargetCreatureUIDs.Length; i++)
            {
                int targetUID = saveData.TargetCreatureUIDs[i];

                Pipo pip = Game.I.pipsHandler.GetPipByUID(targetUID);

                if (pip == null)
                {
                    Debug.LogError($"Could not load target creature with UID {targetUID}. Skipping it.");
                    continue;
                }

                Debug.LogError($"Loaded TargetCreatureUIDs {pip.name} into {name} {saveData.actionChoice.action}", gameObject);

                // When skipped, the target pip is set free and not added to targetCreatures.
                if (skipped)
                {
                    Debug.LogError("SKIPPED ON LOAD!");
                    pip.SetFree();
                }
                else
                {
                    if (saveData.actionChoice.action != WorkAction.NONE)
                    {
                        pip.SetOccupied(saveData.actionChoice.action);
                        if (saveData.actionChoice.action == WorkAction.CureCSS)
                        {
                            // CureCSS targets are also flagged as action controlled.
                            pip._isActionControlled = true;
                        }
                    }


                    targetCreatures.Add(pip);
                }
            }

            // Emptying the saved targets stops them from being loaded a second time.
            saveData.TargetCreatureUIDs = new int[0];
        }



        // A UID of 0 means no input creature was saved.
        if (this.loadedInputCreatureUID != 0)
        {
            Creature inputCreature = Game.I.creaturesHandler.GetCreatureByUID(loadedInputCreatureUID);

            if (inputCreature == null)
            {
                Debug.LogError($"Could not load input creature with UID {loadedInputCreatureUID}. Skipping it.");
            }
            else if (skipped)
            {
                // On a skipped load the input creature is freed instead of occupied.
                inputCreature.SetFree();
            }
            else
            {
                inputCreature.SetOccupied(this.saveData.actionChoice.action);

                this.InputCreature = inputCreature;
            }

            loadedInputCreatureUID = 0;
        }


    }

    #endregion

    #region Worker Management
    // =======================================================================================================

    public List<Worker> GetWorkers()
    {
        // Returns the live list, so changes by callers change this building's workers.
        return this.workerPips;
    }

    public int NWorkers => workerPips.Count;

    public bool HasWorkers()
    {
        return workerPips.Count > 0;
    }

    public bool HasAnyWorkerWithAction(WorkAction workAction)
    {
        for (int i = 0; i < workerPips.Count; i++)
        {
            if (workerPips[i].HasWorkAction(workAction))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Picks a worker in this order: the given pip, the elder for build actions when the current
    /// elder definition is named "Elder_Dad", the elder for elder buildings, and otherwise the
    /// nearest workable free pip to wait spot 0.
    /// </summary>
    public bool TakeWorker(ActionAssignment actionAssignment, Worker alreadyChosenPip = null, bool moveHimHere = true)
    {
        if (DEBUG_PIPO_ASSIGNMENT || Action_CureCSS.VERBOSE)
        {
            Print($"{this} TAKING WORKER!");
        }

        int waitingPosition = 0;
        Vector3 spot = GetWorkWaitPosition(waitingPosition);

        Worker pip = null;

        if (alreadyChosenPip.NotNull())
        {
            pip = alreadyChosenPip;
        }
        else if (actionAssignment.Action.IsBuildAction() && Game.I.elderDefinitionHandler.GetCurrentElderDefinition().Name == "Elder_Dad")
        {
            pip = Game.I.elder;
        }
        else if (definition.IsForElder())
        {
            pip = Game.I.elder;
        }
        else
        {
            pip = Game.I.pipsHandler.FindWorkableFreePipCloseTo(spot, this, actionAssignment, true);

            foreach (Pipo creature in Game.I.pipsHandler.GetAllPips())
            {
                // The forced-pick flag is cleared on every pip after the search, so it only
                // affects this one lookup.
                creature.ForcePickingForWork = false;
            }
        }

        if (pip != null)
        {
            if (DEBUG_PIPO_ASSIGNMENT || Action_CureCSS.VERBOSE)
            {
                Print($"{name} Taken Worker {pip.name} for {actionAssignment}");
            }

            // Prevents duplicates when an already listed pip is passed in; it is still set
            // occupied below.
            if (!workerPips.Contains(pip))
            {
                workerPips.Add(pip);
            }

            pip.SetOccupied(actionAssignment.Action);

            // With moveHimHere false the worker stays where it is until MoveBookedWorkersHere
            // sends it.
            if (moveHimHere)
            {
                pip.Do_TravelToPoint_ForWork(spot, this);
            }

            return true;
        }
        else
        {
            Debug.LogError("Could not choose worker in " + base.name, base.gameObject);

            return false;
        }
    }

    private void MoveBookedWorkersHere()
    {
        // Worker j goes to wait spot j, so booked workers spread over separate positions.
        for (int j = 0; j < workerPips.Count; j++)
        {
            Vector3 spot = GetWorkWaitPosition(j);
            workerPips[j].Do_TravelToPoint_ForWork(spot, this);
        }
    }

    public void FreeLastPipFromWorking(bool keepTools = false, Worker alreadyChosenPip = null)
    {
        if (DEBUG_PIPO_ASSIGNMENT)
        {
            Print($"{this} FREED PIPO!");
        }

        Worker pipo = null;
        if (alreadyChosenPip != null)
        {
            pipo = alreadyChosenPip;
        }
        else
        {
            // Without a chosen pip the list must not be empty; the last worker is released first.
            pipo = workerPips[workerPips.Count - 1];
        }

        // The pip leaves the building before it is removed from the list and freed in the
        // creatures handler.
        pipo.InternalRemoveWorkingBuilding(keepTools);

        workerPips.Remove(pipo);

        Game.I.creaturesHandler.FreeCreature(pipo);

        pipo.HideIcon("work");
    }

    #endregion

    #region Building Stage management
    // =======================================================================================================

    public void AdvanceTargetBuildingStage(int NActionSteps)
    {
        AdvanceTargetBuildingStageBy(NActionSteps);
    }

    public void AdvanceTargetBuildingStageBy(int nSteps)
    {
        // The target is clamped to 0..MaxBuildingStage, e.g. target 3 plus 2 with max 4 gives 4.
        SetTargetBuildingStage(Mathf.Clamp(TargetBuildingStage + nSteps, 0, MaxBuildingStage));
    }

    public void RetractToTargetBuildingStage(int toStage)
    {
        SetTargetBuildingStage(Mathf.Clamp(toStage, 0, MaxBuildingStage));
    }

    public void CommitBuildingStage()
    {
        // Only the commit changes the current stage; advancing only moves the target.
        CurrentBuildingStage = TargetBuildingStage;

        if (IsWip)
        {
            // A WIP building that reaches the maximum stage finishes building with the recorded
            // action.
            if (CurrentBuildingStage == MaxBuildingStage)
            {
                //BUILT, SAd face
                FinishedWipping(ActionChoice.action);
            }
        }


        // Visual stage feedback follows the committed stage, after any completion handling.
        feedback.SetBuildingStage(CurrentBuildingStage);

        if (DEBUG_CONSTRUCTION)
        {
            Print($"Commit! {state} {CurrentBuildingStage}");
        }
    }

    public void UpdateBuildingStageSprite()
    {
    }

    public void FinishedWipping(WorkAction action)
    {
        // Repair uses its own message; every other action gets the built message.
        string message = "msg_building_built";
        if (action == WorkAction.Repair)
        {
            message = "msg_building_repaired";
        }
        ShortMessageGUI.AddMessage(LocalizationEngine.GetText(message, 
            definition.GetPrettyName()), definition, this, true);

        if (!Game.I.SaveGameData.CurrentlyLoading)
        {
            // Built statistics are not counted while a save is loading.
            Game.I.statisticsHandler.Increment(StatisticType.N_BUILDINGS_BUILT, definition.UNIQUE_ENTITY_ID, 1);
        }

        // The first worker is captured before RemoveAllWorkers empties the list.
        Worker pip = this.workerPips.FirstOrDefault();

        RemoveAllWorkers();

        _weWantThisActivated = false;
        Deactivate();

        
        SetState(BuildingState.Built, true);

        // The builder stays wanted on the job only if it can Use the building, builders are kept
        // by config, the building is not an instant bonus and needs at most one worker.
        if (pip != null && this.CanWorkHere(pip as Pipo, WorkAction.Use) && GConfig.I.keepBuildersOnTheJob && !isInstantBonus && this.definition.neededWorkersMin <= 1)//so it turns them green
        {


            // Planted buildings never keep their builder active.
            if (definition.IsPlanted)
            {
                _weWantThisActivated = false;
            }
            else
            {
                _weWantThisActivated = true;
            }

        }

        

        // Planted growth grants 4 good nature gems when the elder has the matching trait and the
        // game is not being generated.
        if (definition.IsPlanted && !Game.I.IsGeneratingGame && Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.BonusOnPlantGrowth))
        {
            Resource gemResource = new Resource(GoodNatureGem, 4);

            this.infoUI.PopupTempPivot(new GameElementFeedback(GoodNatureGem.SpecificIcon, LocKey.RAW($"+{gemResource.max}"), LocKey.EMPTY(), 0));

            Game.I.StartCoroutine(Game.I.resourcesHandler.DirectlyAddResource(gemResource, this.transform));
        }
    }

    /// <summary>
    /// The gem resource type is looked up by name on first access and cached afterwards.
    /// </summary>
    public static ResourceType GoodNatureGem => _GoodNatureGem ?? (_GoodNatureGem = Game.I.resourcesHandler.GetResourceTypeByName("Nature_Good_Gem"));

    public void ForceBuildingStage(int new_buildingStage)
    {
        // Sets the target and commits at once, with no animation between them.
        SetTargetBuildingStage(new_buildingStage);
        CommitBuildingStage();
        UpdateBuildingStageSprite();
    }

    public void SetTargetBuildingStage(int new_buildingStage)
    {
        TargetBuildingStage = new_buildingStage;
        if (DEBUG_CONSTRUCTION)
        {
            Print($"Target building phase set to {TargetBuildingStage}");
        }
    }

    public void TestAnimateBuildingStage(int fromStage, int toStage, float period)
    {
        // Snaps to the start stage first, then animates up to the end stage.
        ForceBuildingStage(fromStage);
        SetTargetBuildingStage(toStage);
        AnimateToTargetBuildingStage(period);
    }

    private void AnimateToTargetBuildingStage(float period)
    {
        StartCoroutine(AnimateToTargetBuildingStageCO(period));
    }

    public IEnumerator AnimateToTargetBuildingStageCO(float period, bool isRepair = false, bool isSpecialAction = false)
    {

        // Special actions animate the feedback to stage 0 and never commit.
        if (isSpecialAction)
        {
            yield return this.feedback.AnimateToTargetBuildingStageCO(period, 0);
            yield break;
        }

        if (this.TargetBuildingStage == this.CurrentBuildingStage)
        {
            if (!isRepair)
            {
                //to avoid the animation getting stuck from the wip_building pause event
                this.CommitBuildingStage();
            }

            yield break;
        }

        yield return this.feedback.AnimateToTargetBuildingStageCO(period, this.TargetBuildingStage);

        // For repairs the stage animates but the current stage is not committed here.
        if (!isRepair)
        {
            this.CommitBuildingStage();
        }
    }

    public IEnumerator AnimateWipAdvancingCO(float period, bool isRepair = false)
    {
        // The flag stays set through the wait and the animation and is cleared only at the end.
        isWipAdvancing = true;

        Print("START WIP ADVANCE");

        // Waits for the action to be ready before animating the stage advance.
        yield return WaitForActionReadyAndCommit(false);

        yield return AnimateToTargetBuildingStageCO(period, isRepair);

        if (!isRepair)
        {
            // Repairs keep the work animation running; other advances stop it.
            StopWorkAnimation();
        }

        Print("FINISHED WIP ADVANCE");
        isWipAdvancing = false;

    }

    private void AnimateFullClearingStage(bool explode)
    {
        StartCoroutine(AnimateFullClearingStageCO(explode));
    }

    private IEnumerator AnimateFullClearingStageCO(bool explode)
    {
        // The clearing animation starts only after the action is ready and committed.
        yield return WaitForActionReadyAndCommit(false, true);

        if (explode)
        {
            // The explosion runs half a second later through a delayed call; otherwise the ruins
            // clearance effect is spawned here.
            MonoExtensions.InvokeM(this, Explode, 0.5f);
        }
        else
        {
            SpecialFX fx = Game.I.specialFXHandler.LoadAndSpawnFX("EventAssets/Parametrized/Buildings/PAR_FXBuilding_RuinsClearance", 2.0f);
            PlaceHere(fx.gameObject, true);
        }

        // The feedback animates to the definition's full stage count, using the WIP stage period.
        yield return feedback.AnimateToTargetBuildingStageCO(WipStagePeriod, definition.MaxBuildingStages);
    }

    private void Explode()
    {
        this.feedback.Explosion();
    }

    #endregion

    #region Resource Management
    // =======================================================================================================

    private bool HasInsaneWorker
    {
        // True as soon as any one worker is insane.
        get
        {
            for (int i = 0; i < workerPips.Count; i++)
            {
                if (workerPips[i].Insane)
                {
                    return true;
                }
            }

            return false;
        }
    }

    //For now Insane pips do not change input/output with their insanity jobs. Make this a method in the future if that's needed.
    public Resource GetInputResource(int sequentialIndex)
    {
        // Indexes inputResources directly, so an out-of-range index throws.
        return inputResources[sequentialIndex];
    }

    public virtual Resource[] GetCurrentInputResourcesOLD()
    {
        return definition.InputResources(currentExchangeId);
    }

    public virtual List<Resource> GetCurrentInputResources()
    {
        // Insane workers replace the definition inputs with the list set in DirectAddWorker.
        if (HasInsaneWorker)
        {
            return insaneInputResources;
        }

        // Entries are copied into the cache, so forcing amounts below never changes the
        // definition's resources.
        Resource[] res = definition.InputResources(currentExchangeId);

        //copy resources
        currentInResCache.Clear();

        

        
        // The returned cache list is reused, so a later call overwrites what an earlier caller
        // got.
        if (definition.HasCreaturesInsideAsX)
        {
            for (int i = 0; i < res.Length; i++)
            {
                currentInResCache.Add(new Resource(res[i].type, res[i].current));
                // Every input amount becomes the number of creatures inside, e.g. 3 creatures make
                // each input 3.
                currentInResCache[i].ForceTo(this.NPlacedInside);
            }
        }
        else if (definition.IsSelfDepleting)
        {
            for (int i = 0; i < res.Length; i++)
            {
                currentInResCache.Add(new Resource(res[i].type, res[i].current));
                // Self-depleting buildings set each input to the remaining cap.
                currentInResCache[i].ForceTo(this.saveData.Cap);
            }
        }
        else
        {
            for (int i = 0; i < res.Length; i++)
            {
                currentInResCache.Add(new Resource(res[i].type, res[i].current));
            }
        }




        return currentInResCache;
    }



    private Resource[] CopyResources(Resource[] from)
    {
        // Deep copies type and current amount into new Resource objects.
        Resource[] copies = new Resource[from.Length];
        for (int i = 0; i < from.Length; i++)
        {
            Resource create = from[i];
            copies[i] = new Resource(create.type, create.current);
        }

        return copies;
    }

    private List<Resource> CopyResources(List<Resource> from)
    {
        List<Resource> copies = new List<Resource>(from.Count);
        for (int i = 0; i < from.Count; i++)
        {
            Resource create = from[i];
            copies.Add(new Resource(create.type, create.current));
        }

        return copies;
    }

    public Resource[] GetCurrentOutputResourcesFromDefinition()
    {
        return definition.OutputResources(currentExchangeId);
    }

    /// <summary>
    /// Pays the build cost of a planned building
    /// </summary>
    public void PayForPlanned()
    {
        // Instant bonus buildings cost nothing.
        if (isInstantBonus)
        {
            return;
        }

        foreach (var item in BuildCost)
        {
            // Each cost is set to its maximum before it is spent.
            item.SetToMaximum();
        }

        if (TConfig.I.CheatNoBuildingCosts)
        {
            // With the no-cost cheat the costs are added to the pool first, so the spend that
            // follows is covered.
            Game.I.resourcesHandler.AddCheatResources(BuildCost);
        }

        // The callback floats the spent resources from the pool to this building.
        ReserveOrSpendForAction(definition.BuildAction, BuildCost, () =>
        {
            Game.I.floatingManager.GetResourcesFromPool(transform, BuildCost, true);
        });
    }

    public void RestoreFromPlanned()
    {
        // The planned building's worker is released before the refund and the terrain clear.
        RemoveWorker();

        ActCorrect(0.0f);

        SpecialFX fx = Game.I.specialFXHandler.LoadAndSpawnFX("EventAssets/Parametrized/Buildings/PAR_FXBuilding_ClearPlanned", 2.0f);
        PlaceHere(fx.gameObject, true);

        if (!TConfig.I.CheatNoBuildingCosts)
        {
            // Costs are only refunded when the no-cost cheat is off, matching when they were
            // really paid.
            RestoreResources(definition.BuildAction, this.BuildCost);
        }

        // Removes the planned building and brings back the one that was hidden by it.
        terrain.ClearBuilding(false, false);
        terrain.RestoreHiddenBuilding();
    }

    private bool ShouldConsumeInputResources()
    {
        bool should = true;
        // Product-like types consume only at production stage 0; creatures always consume; scales
        // always consume unless configured to act like products. Types not listed default to
        // consuming.
        switch (definition.productionType)
        {
            case ProductionType.Products:
            case ProductionType.Machines:
            case ProductionType.ElderTraits:
            case ProductionType.Task:
                should = CurrentProductionStage == 0;
                break;
            case ProductionType.Creatures:
                should = true;
                break;
            case ProductionType.Scales:
                should = true;
                if (GConfig.I.scalesLikeProducts)
                {
                    should = CurrentProductionStage == 0;
                }

                break;

        }

        return should;
    }

    /// <summary>
    /// Checks both output and input resources and sends popups to the FloatingManager.
    /// Updates the GUI to the current state.
    /// </summary>
    private void CommitResLists_SendPopups()
    {
        // Nothing is committed unless spending on commit is enabled.
        if (!GConfig.I.spendOnCommit)
        {
            return;
        }

        for (int i = 0; i < SpendingResLists.Count; i++)
        {
            Building.WorkResList resList = SpendingResLists[i];

            for (int j = 0; j < resList.Resources.Count; j++)
            {
                // Each spent resource is set to maximum before its spend feedback plays.
                resList.Resources[j].SetToMaximum();
                feedback.SpendResource(j, resList.Resources[j], false);
            }

            RegisterPendingModifications(resList, Game.I.resourcesPoolGui.PendingTypes);
        }

        // Cleared so the same spending is not sent again on the next commit.
        SpendingResLists.Clear();


        for (int i = 0; i < GainingResLists.Count; i++)
        {
            Building.WorkResList resList = GainingResLists[i];

            if (BuildingsHandler.IsOutputPaused(this, resList.WorkAction))
            {
                // Paused outputs send no popups; they are still dropped when the list is cleared
                // below.
                continue;
            }

            for (int j = 0; j < resList.Resources.Count; j++)
            {
                feedback.ProduceResource(resList.Resources[j], j);
            }

            RegisterPendingModifications(resList, Game.I.resourcesPoolGui.PendingTypes);
        }

        GainingResLists.Clear();


        //Deplete terrain
        if (this.IsBuilt && this.Activated)
        {
            // Built and active self-depleting buildings lose one unit of cap on each commit.
            if (definition.IsSelfDepleting)
            {
                DepleteCap(1);
            }

            //Terrain Extraction is done at the building level to avoid recreating it at each subaction index
            if (ListUtilities.HasElements(inputResources) && inputResources[0].IsTerrainTrait())
            {
                // When the first input is a terrain trait, the selected work terrain loses one
                // unit of that trait.
                selectedWorkTerrain.Deplete((inputResources[0].type.TraitDef as ValuedTerrainTrait), 1);
            }
        }
    }

    #endregion

    #region Depletion
    // =======================================================================================================
    public void RefillCap(int v)
    {
        // Adds v only while the cap is below the definition's depletion cap, and the popups
        // refresh only in that case.
        if (saveData.Cap < definition.DepletionCap)
        {
            saveData.Cap += v;
            feedback.RefreshOutResourcePopUps();
            feedback.RefreshInResourcePopUps();
            feedback.InResourcePopUps_PopKeepOnABit();
        }      
    }


    public void RefillCapCompletely(bool init)
    {
        // Refills on init or for buildings that refill at seasons; food fields with the global
        // crop-refill trait always refill and are rebuilt from ruins at full hitpoints.
        bool valid = init || definition.AutoRefillsAtSeasons;

        if (definition.buildingType2 == BuildingType2.Food_Field && GameElementDefinition.HasGlobalTrait<CropRefill_BuildingTrait>())
        {
            valid = true;

            if (this.IsRuined)
            {
                SetState(BuildingState.Built, true);

                CurrentHitpoints = MaxHitpoints;
            }
        }

        if (valid)
        {
            // The cap is raised to the full depletion cap only if it is below it; the popups
            // refresh only then.
            if (saveData.Cap < definition.DepletionCap)
            {
                saveData.Cap = definition.DepletionCap;
                feedback.RefreshOutResourcePopUps();
                feedback.RefreshInResourcePopUps();
                feedback.InResourcePopUps_PopKeepOnABit();
            }           
        }
    }

    public void DepleteCapCompletely()
    {
        // Delegates to DepleteCap with the complete-depletion flag set.
        DepleteCap(1, true);
    }
    #endregion
}
