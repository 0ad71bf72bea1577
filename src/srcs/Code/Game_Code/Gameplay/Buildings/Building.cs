/*
 * Decides whether a building may start working and carries out the player's interaction with it:
 * activation checks, a worker-stealing routine, build toggling, and rollback or pausing of special
 * actions. ActOn is the interaction entry point. It first tries a rollback or an important
 * override action, then branches by building state to ActOnWhileWIP or ActOnWhileBuiltLogic, and
 * those call the CanBeActivated chain and the Apply/Deactivate pairs. When workers are missing,
 * TryForceRemovalFromJobs picks busy pips on other buildings through TryFreeingPipo and
 * SortForForcedRemoval, then refills or stops the jobs they leave. These methods share reusable
 * instance lists (freeWorkables_cache, the freed* lists and the pipsThatCouldReplace_* lists), so
 * freeWorkables_cache must be filled before TryFreeingPipo reads it. ActOn clears reserved food
 * before acting and refreshes production afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cat;
using Cat.Localization;
using UnityEngine;
using Debug = Cat.Debug;

public partial class Building : GameWorldElement, IGameplayElement, ISSTarget
{
    /// <summary>
    /// Fails at once for an already active building; otherwise it gives the same answer as
    /// CanBeActivated with no popups and no forced job removal.
    /// </summary>
    public bool CanBeActivated_NotAlreadyActive(bool allowUnruly = false)
    {
        if (Activated)
        {
            return false;
        }
        return CanBeActivated(allowUnruly);
    }
    #region CanBeActivated

    /// <summary>
    /// A WIP building always passes because its build action is handled by ActOnWhileWIP. A
    /// machine-production building fails while it already has a machine. Every other case goes to
    /// the virtual internal check, which subclasses may override.
    /// </summary>
    public bool CanBeActivated(bool allowUnruly = false, bool pop = false, bool allowForceRemoval = false)
    {
        if (IsState(BuildingState.WIP))
        {
            return true;
        }
        if (IsOfProductionType(ProductionType.Machines))
        {
            if (HasMachine())
            {
                return false;
            }
        }
        return CanBeActivated_Internal(allowUnruly, pop, allowForceRemoval);
    }

    /// <summary>
    /// Checks run in a fixed order: blocked production, input resources, output, then workers. The
    /// first failure returns false, and with pop set only that failure shows a message. With
    /// autoChangeExchanges the current exchange can be switched as a side effect even when a later
    /// check fails.
    /// </summary>
    protected virtual bool CanBeActivated_Internal(bool allowUnruly = false, bool pop = false, bool allowForceRemoval = false)
    {
        if (blockedProduction)
        {
            if (pop)
            {
                var traitForError = definition.traitForError;
                // First with a predicate throws when nothing matches, so this popup path expects
                // at least one special state with productionBlocked set in
                // SSComponent.SpecialStates.
                BuildingSpecialStateLogic first = SSComponent.SpecialStates.First((BuildingSpecialStateLogic o) => o.bssDef.productionBlocked);

                // The longer message that names the trait is used only when the definition has an
                // error trait and the blocking state asks for it to be shown.
                if (traitForError != null && first.bssDef.showBlockingTraitOnError)
                {
                    BasicSingleton<EH>.I.Pop("prodblocked_reason", new string[] {first.bssDef.GetPrettyName(), traitForError.GetPrettyName()});
                }
                else
                {
                    BasicSingleton<EH>.I.Pop("prodblocked", new string[] { first.bssDef.GetPrettyName() });
                }
            }
            return false;
        }

        if (definition.autoChangeExchanges)
        {
            // Checked silently first, so no missing-resources popup appears before other exchanges
            // are tried; the check at 67 then runs against whatever exchange is now current and
            // may pop.
            if (!HasEnoughResourcesForProduction())
            {
                AdvanceToNextAvailableProductionExchange(false, true, 1);
            }
        }

        if (!HasEnoughResourcesForProduction(pop))
        {
            return false;
        }

        // Task definitions skip the output check.
        if (!definition.IsTask())
        {
            if (!CanActuallyProduceSomeOutput())
            {
                if (pop)
                {
                    BasicSingleton<EH>.I.Pop("nooutput");
                }
                return false;
            }
        }

        // Reached with work still to do only when the building has no workers, its definition
        // needs them and no worker can be added. allowUnruly then lets activation pass anyway.
        if (!HasWorkers())
        {
            if (definition.NeedsWorkers())
            {
                // The popup is suppressed when forced removal is enabled, because a later recheck
                // after freeing workers may still succeed and pop on its own.
                if (!CanAddWorkerForProduction(pop && !CanForceRemoveFromJobs))
                {
                    if (!allowUnruly)
                    {
                        if (allowForceRemoval)
                        {
                            if (CanForceRemoveFromJobs)
                            {
                                if (ForceRemovalOfJob || IsProfessionalBuilding() || ALWAYS_TRY_TO_SWITCH_JOB)
                                {
                                    TryForceRemovalFromJobs(WorkAction.Use);
                                    // After the attempt, the recheck with pop shows the
                                    // missing-worker message if freeing did not yield enough pips.
                                    return CanAddWorkerForProduction(pop) || allowUnruly;
                                }
                            }
                        }
                        
                        if (CanForceRemoveFromJobs && !CanAddWorkerForProduction(pop))
                        {
                            return false;
                        }
                        return false;
                    }
                }
            }
        }

        return true;
    }
    /// <summary>
    /// Frees enough pips for action on this building by taking busy pips off other buildings.
    /// First, each loop pass picks at most one candidate and records it in four parallel lists.
    /// Second, each picked pip's old building either receives a free replacement or has its action
    /// stopped. The freed pips are not assigned here; callers recheck with CanAddWorker*
    /// afterwards.
    /// </summary>
    public void TryForceRemovalFromJobs(WorkAction action, int param = 0)
    {
        int nRequiredPips = NeededWorkersFor(action);

        // check how many free workables there are
        Game.I.pipsHandler.GetWorkableFreePips(freeWorkables_cache, this, action, param);
        // The loop below runs once per missing pip. For example, 3 needed and 1 free gives passes
        // for iForcedFree 1 and 2. With enough free pips it does not run and nothing is freed.
        int nWorkablePips = freeWorkables_cache.Count;
        if (VERBOSE_FORCE_REMOVAL)
        {
            Print($"[FORCE] Trying to force removal for {action}. N needed: {nRequiredPips} N free workables: {nWorkablePips}");
        }

        // if there are not enough we force remove people from their jobs
        freedActions.Clear();
        freedParams.Clear();
        freedBuildings.Clear();
        freedPips.Clear();

        for (int iForcedFree = nWorkablePips; iForcedFree < nRequiredPips; iForcedFree++)
        {
            bool success_freeing_someone = false;
            // Candidates are rebuilt on every pass. Pips picked in earlier passes are dropped by
            // the freedPips filter below.
            List<Pipo> allWorkableBusyPips = MonoSingleton<PipsHandler>.I.GetAllWorkableBusyPips();
            // some actions (like transform) cannot free up buildings forcefully. If we start force-removing specials we might
            // be removing characters from very important actions (like snake building)
            if (!ALLOW_FORCE_REMOVAL_FROM_SPECIAL_ACTIONS)
            {
                allWorkableBusyPips.RemoveWhere(x => x.workAction != WorkAction.Use);
            }
            
            // Keeps only pips that could do action here, have a working building whose current
            // action can be removed given its spending, were not picked already, and are not
            // already counted as free workables.
            allWorkableBusyPips.RemoveWhere(x =>
            {
                if (!CanWorkHere(x, action))
                {
                    return true;
                }
                if (!x.HasWorkingBuilding())
                {
                    return true;
                }
                if (!x.WorkingBuilding.CanRemoveCurrentActionBasedOnSpending(false))
                {
                    return true;
                }
                if (freedPips.Contains(x))
                {
                    return true;
                }
                if (freeWorkables_cache.Contains(x))
                {
                    return true;
                }
                return false;
            });

            // Sorts ascending by the key from SortForForcedRemoval, so the nearest plain Use
            // workers on single-worker buildings come first.
            allWorkableBusyPips.SortBy(SortForForcedRemoval);

            if (VERBOSE_FORCE_REMOVAL)
            {
                Print($"[FORCE] PIPS THAT WE COULD FORCE SELECT: ({allWorkableBusyPips.Count}) {allWorkableBusyPips.ToJoinedString()}");
            }

            fallbacks.Clear();
            foreach (var pipo in allWorkableBusyPips)
            {
                // Pips on a professional building doing that building's own job, or on a building
                // with the same definition as this one, are kept aside as fallbacks and tried only
                // when no other candidate can be freed.
                if (pipo.WorkingBuilding.definition.IsProfessional && pipo.WorkingBuilding.definition.jobDefinition == pipo.jobDefinition)
                {
                    // had self as backup
                    fallbacks.Add(pipo);
                    continue;
                }
                if (pipo.WorkingBuilding.definition.ID == definition.ID) 
                {
                    // had self as backup
                    fallbacks.Add(pipo);
                    continue;
                }

                // TryFreeingPipo only decides and reports; the pip is taken off its job in the
                // second phase. The break keeps each pass to one freed pip.
                success_freeing_someone = TryFreeingPipo(pipo, out var freedBuilding, out var freedAction, out var freedParam);
                if (success_freeing_someone)
                {
                    if (VERBOSE_FORCE_REMOVAL)
                    {
                        Print($"[FORCE] Chosen freed Pipo {pipo} with building {freedBuilding} action {freedAction}-{freedParam}");
                    }
                    freedBuildings.Add(freedBuilding);
                    freedActions.Add(freedAction);
                    freedParams.Add(freedParam);
                    freedPips.Add(pipo);
                    break;
                }
            }

            if (!success_freeing_someone)
            {
                foreach (var pipo in fallbacks)
                {
                    success_freeing_someone = TryFreeingPipo(pipo, out var freedBuilding, out var freedAction, out var freedParam);
                    if (success_freeing_someone)
                    {
                        if (VERBOSE_FORCE_REMOVAL)
                        {
                            Print($"[FORCE] Chosen FALLBACK freed Pipo {pipo} with building {freedBuilding} action {freedAction}-{freedParam}");
                        }

                        freedBuildings.Add(freedBuilding);
                        freedActions.Add(freedAction);
                        freedParams.Add(freedParam);
                        freedPips.Add(pipo);
                        break;
                    }
                }
            }

            // A failed pass only logs; the remaining passes still run, and the caller learns of
            // the shortfall from its own worker recheck.
            if (!success_freeing_someone)
            {
                if (VERBOSE_FORCE_REMOVAL)
                {
                    Print($"[FORCE] Force removal could not find any Pip for {name} and action {action}");
                }
            }
        }

        // Second phase: handles the building each freed pip leaves behind, in the order the pips
        // were picked.
        for (int i = 0; i < freedBuildings.Count; i++)
        {
            if (VERBOSE_FORCE_REMOVAL)
            {
                Debug.LogError($"[FORCE] Reassigning freed at index {i}");
            }
            var freedToBuilding = freedBuildings[i];
            var freedToAction = freedActions[i];
            var freedToParam = freedParams[i];
            var freePip = freedPips[i];
            Game.I.pipsHandler.GetWorkableFreePips(pipsThatCouldReplace_TryForceRemovalFromJobs, freedToBuilding, freedToAction,
                freedToParam);
            // Pips already freed or already counted as free workables for this building are
            // removed, so one pip is not promised to two buildings.
            this.RemoveAllFrom(freedPips, pipsThatCouldReplace_TryForceRemovalFromJobs);
            this.RemoveAllFrom(freeWorkables_cache, pipsThatCouldReplace_TryForceRemovalFromJobs);
            var nPipsThatCouldWorkThere = pipsThatCouldReplace_TryForceRemovalFromJobs.Count;
            // NWorkers - 1 counts the workers that stay once the freed pip leaves. Example: the
            // job needs 2 and has 2. With 1 replacement, 1 + 1 >= 2 and the swap happens. With
            // none, 0 + 1 < 2 and the action is stopped.
            int nCurrentPips = freedToBuilding.NWorkers - 1;
            var nRequiredPipsThere = NeededWorkersForAction(freedToBuilding, freedToAction, freedToParam);
            bool hasEnoughPips = nPipsThatCouldWorkThere + nCurrentPips >= nRequiredPipsThere;
            if (VERBOSE_FORCE_REMOVAL)
            {
                Debug.LogError($"[FORCE] nPipsThatCouldWorkThere {nPipsThatCouldWorkThere} nRequiredPips {nRequiredPipsThere} on {freedToBuilding.name} doing {freedToAction}-{freedToParam}");
            }
            if (hasEnoughPips)
            {
                // hasEnoughPips can hold with zero replacements when the remaining workers already
                // meet the need; then the pip is only freed.
                Pipo swapPip = nPipsThatCouldWorkThere > 0 ? pipsThatCouldReplace_TryForceRemovalFromJobs[0] : null;
                if (VERBOSE_FORCE_REMOVAL)
                {
                    Debug.LogError($"[FORCE] REPLACING FREE WORKER {freePip} WITH {swapPip} TO {freedToBuilding.name} doing {freedToAction}-{freedToParam}");
                }
                freedToBuilding.FreeLastPipFromWorking(false, freePip);
                if (swapPip != null)
                {
                    // The assignment is recorded on both sides, in the building's worker list and
                    // in the pip's working building.
                    freedToBuilding.TakeWorker(new ActionAssignment(freedToAction, freedToParam), swapPip, true);
                    swapPip.SetWorkingBuilding(freedToBuilding, freedToAction, freedToParam);
                }
                // For special actions the creature action library keeps its own list of workers
                // and targets, which must be refreshed after the worker change.
                if (freedToAction != WorkAction.Use)
                {
                    List<Creature> creaturesInAssignment = freedToBuilding.CurrentActionLogic.WorkerAndTargetCreatures;
                    Game.I.specialCreatureActionLibrary.ChangeCreaturesInAssignment(freedToBuilding, creaturesInAssignment.ToArray());
                }
            }
            else
            {
                if (VERBOSE_FORCE_REMOVAL)
                {
                    Debug.LogError($"[FORCE] Removing {freePip.name} from {freedToBuilding.name} doing {freedToAction} without a replacement");
                }
                // Without a replacement the job is stopped. A build is deactivated, and other
                // special actions go through TryRollbackCurrentAction. When the building is mid
                // special action and pausing is allowed, the full clean removal is skipped,
                // leaving the rollback call to pause or refuse.
                bool instantlyPausedAction = false;
                if (freedToAction != WorkAction.Use)
                {
                    if (freedToAction == WorkAction.Build)
                    {
                        freedToBuilding.DeactivateBuildAction();
                    }
                    else
                    {
                        if (ActionLogic.ALLOW_PAUSING_ACTIONS)
                        {
                            if (freedToBuilding.IsInMidSpecialAction)
                            {
                                instantlyPausedAction = true;
                            }
                        }
                        freedToBuilding.TryRollbackCurrentAction();
                    }
                }

                if (!instantlyPausedAction)
                {
                    freedToBuilding.CleanRemoveFromCurrentAction();
                }

                // Marks the building with an icon and warning signs so the player can see a worker
                // was taken away.
                freedToBuilding.ShowFeedbackAutoRemoved();
            }
        }
    }
    /// <summary>
    /// Key that gives professional pips 3 and every other pip 0, so an ascending sort puts
    /// non-professionals first.
    /// </summary>
    private int SortHandymenFirstPips(Pipo x)
    {
        if (x.IsProfessional)
        {
            return 3;
        }
        else
        {
            return 0;
        }
    }
    /// <summary>
    /// Sort key is tier * 10000 plus the squared 2D distance to this building. Tiers are 3 for a
    /// special action, 2 for a professional, 1 for Use on a building needing more than one worker,
    /// and 0 otherwise. Example: a tier 0 pip 20 units away scores 400, while a professional next
    /// door scores about 20000. Squared distances above 10000 cross into the next tier's range.
    /// </summary>
    private int SortForForcedRemoval(Pipo x)
    {
        int level = 0;
        if (x.workAction != WorkAction.Use)
        {
            level = 3;
        }
        else if (x.IsProfessional)
        {
            level = 2;
        }
        else if (x.HasWorkingBuilding() && x.WorkingBuilding.definition.neededWorkersMin > 1)
        {
            // if it is occupying one of the buildings with MULTIPLE NEEDED WORKERS, it is more crucial. If we can break
            // up a stack for just one building we do so
            level = 1;
        }

        float dist = MathController.DistanceSquared2D(x.tr.position, tr.position);
        return level * 10_000 + (int)dist;
    }

    /// <summary>
    /// Decides whether a pip may be taken from its current job; on refusal the out values stay
    /// null, NONE and 0. Freeing needs forced removal enabled, plus either enough replacements left
    /// behind or the force input active. Use and Build jobs can always be freed; other actions only
    /// when the action logic can pause mid-action. It reads freeWorkables_cache, which the caller
    /// must have filled.
    /// </summary>
    private bool TryFreeingPipo(Pipo pipo, out Building freedBuilding, out WorkAction freedAction, out int freedParam)
    {
        freedBuilding = null;
        freedAction = WorkAction.NONE;
        freedParam = 0;
        
        var currentWorkAction = pipo.workAction;
        var currentParam = pipo.WorkingBuilding.ActionChoice.param;
        var buildingToFreeFrom = pipo.WorkingBuilding;
        // A pip with no action is treated as doing Use, so the check uses the building's base
        // worker minimum.
        if (currentWorkAction == WorkAction.NONE)
        {
            currentWorkAction = WorkAction.Use;
        }
        Game.I.pipsHandler.GetWorkableFreePips(pipsThatCouldReplace_TryFreeingPipo, buildingToFreeFrom,
            currentWorkAction,
            currentParam);
        // Pips already reserved as free workables for this building are not counted as
        // replacements elsewhere.
        this.RemoveAllFrom(freeWorkables_cache, pipsThatCouldReplace_TryFreeingPipo);
        var nPipsThatCouldWorkThere = pipsThatCouldReplace_TryFreeingPipo.Count;
        int nCurrentPips = buildingToFreeFrom.NWorkers - 1;
        var nRequiredPips = NeededWorkersForAction(buildingToFreeFrom, currentWorkAction, currentParam);
        // Same arithmetic as in the second phase of TryForceRemovalFromJobs: the remaining workers
        // plus available replacements must reach the job's need.
        bool hasEnoughPips = nPipsThatCouldWorkThere + nCurrentPips >= nRequiredPips;
        bool freeOk = false;
        if (CanForceRemoveFromJobs)
        {
            bool allowedToFree = (hasEnoughPips || ForceRemovalOfJob);
            if (allowedToFree)
            {
                if (currentWorkAction == WorkAction.Use)
                {
                    freeOk = true;
                }
                else
                {
                    if (currentWorkAction == WorkAction.Build)
                    {
                        freeOk = true;
                    }
                    else
                    {
                        freeOk = pipo.WorkingBuilding.CurrentActionLogic.CanPauseMidAction;
                    }
                }
            }
        }

        if (freeOk)
        {
            freedBuilding = buildingToFreeFrom;
            freedAction = currentWorkAction;
            freedParam = currentParam;
            if (VERBOSE_FORCE_REMOVAL)
            {
                Debug.LogError($"[FORCE] Force Removal of {pipo.name} from {buildingToFreeFrom.name} doing {currentWorkAction}-{currentParam} ({nPipsThatCouldWorkThere} could replace him)", buildingToFreeFrom.gameObject);
            }
        }

        return freeOk;
    }

    /// <summary>
    /// Removes from listFrom every element that also appears in listToRemove; the first list is
    /// only read. It walks backwards so RemoveAt does not skip the element after a removal, and
    /// Contains makes the cost the product of the two list sizes.
    /// </summary>
    private void RemoveAllFrom<T>(List<T> listToRemove, List<T> listFrom)
    {
        for (int i = listFrom.Count - 1; i >= 0; i--)
        {
            T elem = listFrom[i];
            if (listToRemove.Contains(elem))
            {
                listFrom.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Sets the auto-removed flag and a temporary pip icon, then refreshes the warning signs.
    /// </summary>
    private void ShowFeedbackAutoRemoved()
    {
        _weAutoRemovedWorker = true;
        TemporaryStateIcon = Game.I.spritesHandler.pipAdultIcon;
        feedback.CheckShowWarningSigns();
    }

    /// <summary>
    /// Use jobs need the definition's minimum worker count; other actions ask their action logic
    /// for the count actually needed on that building.
    /// </summary>
    private static int NeededWorkersForAction(Building b, WorkAction action, int param)
    {
        if (action == WorkAction.Use)
        {
            return b.definition.neededWorkersMin;
        }
        return b.ActionLogicFor(action, param).Definition.NeededWorkers_Actual(b);
    }

    private void CleanRemoveFromCurrentAction()
    {
        if (VERBOSE_FORCE_REMOVAL)
        {
            Debug.LogError($"[FORCE] CleanRemoveFromCurrentAction building {name}");
        }
        // Walks backwards, and the Count check guards the index in case removing one worker
        // shrinks workerPips by more than one.
        for (int i = workerPips.Count - 1; i >= 0; i--)
        {
            if (workerPips.Count > i)
            {
                workerPips[i].CleanRemoveFromCurrentAction(true);
            }
        }
        // Workers are removed before the assignment is cleared and the building is deactivated.
        AutoRemoveAssignment(false);
        ApplyDeactivation();
    }
    
    #endregion
    
    /// <summary>
    /// ForceRemovalOfJob needs both the config flag and the force-action input;
    /// CanForceRemoveFromJobs needs only the flag.
    /// </summary>
    public static bool ForceRemovalOfJob => ALLOW_FORCE_REMOVAL_OF_JOB && AdvancedInteractionHandler.ForceActionOn;
    public bool CanForceRemoveFromJobs => ALLOW_FORCE_REMOVAL_OF_JOB;

    #region Custom Actions

    public bool WeWantThisActivated()
    {
        return _weWantThisActivated;
    }

    /// <summary>
    /// Placement needs positive output when the building has outputs, unless the config allows
    /// zero-output building; the terrain must also accept the definition.
    /// </summary>
    public bool CanBuildOnCurrentTerrain()
    {
        bool ok = true;
        if (!GConfig.I.canBuildWithZeroOutput && this.HasOutputResources())
        {
            ok = ok && this.ProducedOutputIsPositive();
        }
        ok = ok && terrain.IsDefBuildableOn(definition);
        
        return ok;
    }

    /// <summary>
    /// Elder-trait buildings fail once the elder already has the trait they produce. After that, a
    /// building with no outputs fails; any creature output passes when zeroCreatureIsOk; otherwise
    /// at least one output needs a max above 0.
    /// </summary>
    private bool CanActuallyProduceSomeOutput(bool zeroCreatureIsOk = true, bool verbose = false)
    {
        if (IsOfProductionType(ProductionType.ElderTraits))
        {
            var elder = Game.I.elder;
            var trait = this.ProducedTraitDef();
            if (elder.HasTrait(trait))
            {
                return false;
            }
        }

        if (!outputResources.HasElements())
        {
            if (verbose)
            {
                Debug.LogError("CanActuallyProduceSomeOutput " + name + " has NO output resources");
            }
            return false;
        }
        if (zeroCreatureIsOk && this.AnyOutputResIsCreature())
        {
            return true;
        }
        for (int i = 0; i < outputResources.Length; i++)
        {
            if (outputResources[i].max > 0)
            {
                return true;
            }
        }
        if (verbose)
        {
            Debug.LogError("CanActuallyProduceSomeOutput " + name + " can NOT produce anything");
        }
        return false;
    }
    
    public bool AnyOutputResIsCreature()
    {
        for (int i = 0; i < outputResources.Length; i++)
        {
            if (outputResources[i].IsCreature())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Scans every available exchange, not only the current one, matching input types by ID.
    /// </summary>
    public bool AnyExchangeCouldConsume(ResourceType rType)
    {
        for (int i = 0; i < definition.AvailableResourceExchangesList.Item.Count; i++)
        {
            ResourceExchange possibleExchange = definition.AvailableResourceExchangesList.Item[i];
            for (int j = 0; j < possibleExchange.inputResources.Length; j++)
            {
                if (possibleExchange.inputResources[j].type.ID == rType.ID)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// WIP buildings count the build workers; built ones use the definition's rule.
    /// </summary>
    public bool NeedsWorkers()
    {
        if (IsState(BuildingState.WIP))
        {
            return definition.BuildWorkersNumber > 0;
        }
        return definition.NeedsWorkers();
    }

    /// <summary>
    /// An exchangeId of -1 means the current exchange. Definitions that hold creatures inside never
    /// require inputs.
    /// </summary>
    public bool RequiresInputResources(int exchangeId = -1) {
        if (exchangeId == -1)
        {
            exchangeId = currentExchangeId;
        }
        if (definition.HasCreaturesInsideAsX)
        {
            return false;
        }
        if (definition.HasInputResources(exchangeId))
        {
            return true;
        }
        return false;
    }

    public bool HasOutputResources()
    {
        return definition.HasOutputResources(currentExchangeId);
    }

    /// <summary>
    /// A locked current exchange never counts as positive; otherwise any output with max above 0
    /// does.
    /// </summary>
    public bool ProducedOutputIsPositive()
    {
        bool exchangeUnlocked = definition.IsExchangeUnlocked(currentExchangeId);
        if (!exchangeUnlocked)
        {
            return false;
        }

        for (int i = 0; i < outputResources.Length; i++)
        {
            if (outputResources[i].max > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// An exchangeId of -1 uses the instance's current inputResources; other ids read the
    /// definition's inputs. The checks run in this order: consumption disabled, no inputs, creature
    /// occupancy, self-depletion, then payment. Only the first input entry is tested for being a
    /// creature.
    /// </summary>
    public bool HasEnoughResourcesForProduction(bool pop = false, int exchangeId = -1)
    {
        Resource[] _inputResources = null;
        if (exchangeId == -1)
        {
            exchangeId = currentExchangeId;
            _inputResources = inputResources;
        }
        else
        {
            _inputResources = definition.InputResources(exchangeId);
        }

        if (!ShouldConsumeInputResources())
        {
            return true;
        }

        if (!RequiresInputResources(exchangeId))
        {
            return true;
        }
        // Reached only when the exchange reports input resources, which the indexing of element 0
        // relies on.
        if (_inputResources[0].IsCreature())
        {
            // An exception from the occupancy check is logged with the creature status and treated
            // as a failure instead of propagating.
            try
            {
                bool canOccupy = CanOccupyCreature(_inputResources[0].GetRelatedCreatureDefinition(), definition.IsHuntingBuilding, out _);
                if (!canOccupy)
                {
                    if (pop)
                    {
                        BasicSingleton<EH>.I.Pop("no_creature_to_occupy", new[] {_inputResources[0].type.GetPrettyName()});
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("EXCEPTION during CanOccupyCreature at " + name + ", fallback to FALSE: " + e);
                string status = Game.I.creaturesHandler.GetCreatureStatusString();
                Debug.LogError("Creatures are: "+status);
                if (pop)
                {
                    BasicSingleton<EH>.I.Pop("no_creature_to_occupy", new[] {_inputResources[0].type.GetPrettyName()});
                }
                return false;
            }
        }
        // A self-depleting building with saveData.Cap at 0 has nothing left to deplete and cannot
        // run.
        if (definition.IsSelfDepleting && saveData.Cap == 0)
        {
            if (pop)
            {
                BasicSingleton<EH>.I.Pop("nodepletion");
            }
            return false;
        }
        
        if (TConfig.I.CheatNoBuildingCosts)
        {
            // The cheat adds the input resources before the payment check, so that check passes.
            Game.I.resourcesHandler.AddCheatResources(_inputResources.ToList());
        }
        // When the combined payment fails, each non-creature input is checked alone, and every
        // short one is pulsed and listed. If none is short on its own, the method still returns
        // true.
        if (!Game.I.resourcesHandler.CanPayFor(_inputResources))
        {
            bool error = false;
            List<ResourceType> notAvailableResources = new List<ResourceType>();
            for(int i = 0; i < _inputResources.Length; i++)
            {
                Resource inputRes = _inputResources[i];
                if (!inputRes.IsCreature() && !Game.I.resourcesHandler.CanPayFor(inputRes))
                {
                    Game.I.resourcesPoolGui.PulseError(inputRes);
                    notAvailableResources.Add(inputRes.type);
                    error = true;
                }
            }
            if (error)
            {
                if (pop)
                {
                    BasicSingleton<EH>.I.Pop("noresources_specific", new[]{ListUtilities.ToJoinedStringGame(notAvailableResources)});
                }
                return false;
            }
        }

        
        
        return true;
    }
    /// <summary>
    /// Checks one input by its sequential index, always against the current exchange.
    /// </summary>
    public bool HasEnoughResourcesForInput(int sequentialIndex)
    {
        
        if (!ShouldConsumeInputResources())
        {
            return true;
        }
        
        if (!RequiresInputResources())
        {
            return true;
        }
        return Game.I.resourcesHandler.CanPayFor(GetInputResource(sequentialIndex));
    }

    public bool HasMultipleExchanges()
    {
        return definition.HasMultipleExchanges();
    }

    private void ActCorrect(float pitchOffset = 0f)
    {
        EH.ActCorrect(this, pitchOffset);
    }

    private void ActError()
    {
        EH.ActError(this);
    }

    /// <summary>
    /// Interaction entry point. It ignores input during a placement skip frame, before the first
    /// tutorial section is done, and while an action animation plays. With the spawn cheat, a
    /// dwelling gets 10 creatures instead.
    /// </summary>
    public void ActOn()
    {
        if (BuildingPlacementHandler.SkipFrameDuringInteractions > 0)
        {
            return;
        }
        if (!Game.I.tutorialController.IsSectionCompleted(TutorialController.TutorialSection.Start1))
        {
            return;
        }
        // if this is a building that has some anim active we don't allow to act
        if (isAnimatingAction)
        {
            return;
        }
        if (TConfig.I.CheatSpawnPips)
        {
            if (this is BuildingDwelling)
            {
                for (int i = 0; i < 10; i++)
                {
                    Game.I.creaturesHandler.SpawnCheatCreatureAt(this);
                }
                return;
            }
        }
        
        if (Game.I.CanAct() || ignoreInputBlocking)
        {
            // Food reservations are cleared before acting, and ReaddFoodPostAction refreshes
            // production on both exit paths below.
            RemoveFoodPreAction();
            
            if (ActionLogic.ALLOW_PAUSING_ACTIONS)
            {
                // A paused special action with no workers is resumed if workers can be found,
                // possibly by forced removal; otherwise the no-worker popup shows. Either way
                // ActOn ends here.
                if (this.ActionChoice.HasSpecialAction() && !HasWorkers())
                {
                    if (CurrentActionLogic.CanPauseMidAction)
                    {
                        bool canAddWorkers = CurrentActionLogic.HasWorkersForThis();
                        if (!canAddWorkers)
                        {
                            if (CanForceRemoveFromJobs)
                            {
                                if (ForceRemovalOfJob || ALWAYS_TRY_TO_SWITCH_JOB)
                                {
                                    TryForceRemovalFromJobs(CurrentActionLogic.Action);
                                    canAddWorkers = CanAddWorkers(CurrentActionLogic.Action, false);
                                }
                            }
                        }
                        if (!canAddWorkers)
                        {
                            BasicSingleton<EH>.I.Pop_NoWorker(CurrentActionLogic.Action, this, CurrentActionLogic.Definition.NeededWorkers_Actual(this));
                        }
                        else
                        {
                            ReassignCurrentAction();
                        }

                        ReaddFoodPostAction();
                        return;
                    }
                }
            }
            // Rollback is tried first, then an important override action; the state dispatch runs
            // only when neither handled the interaction.
            if (!TryRollbackCurrentAction() && !TryOverrideAction())
            {
                switch (state)
                {
                    case BuildingState.Planned:
                        if (PLAN_SEPARATE_FROM_WORKER)
                        {
                            ActOnWhileWIP();
                        }
                        else
                        {
                            RestoreFromPlanned();
                        }
                        break;
                    case BuildingState.WIP:
                        ActOnWhileWIP();
                        break;
                    case BuildingState.Built:
                        ActOnWhileBuiltLogic();
                        break;
                }
            }
            
            ReaddFoodPostAction();

            if (DEBUG_CONSTRUCTION)
            {
                Print($"WE WANT IT ACTIVATED? {_weWantThisActivated}");
            }
        }
    }

    private void RemoveFoodPreAction()
    {
        Game.I.buildingsHandler.CleanReservedFood();
    }
    private void ReaddFoodPostAction()
    {
        feedback.RefreshProduction();
        Game.I.buildingsHandler.HandleBuildingStatusChange(false, false, true);
    }


    /// <summary>
    /// Toggles construction: with no workers it tries to start the build, and with workers it stops
    /// it. Repair actions are left alone. A planned building must afford BuildCost before any
    /// action is performed, and it pays only after the action starts.
    /// </summary>
    private void ActOnWhileWIP()
    {
        if (this.ActionChoice.action == WorkAction.Repair)
        {
            return;
        }
        if (!HasWorkers())
        {
            WorkAction buildAction = definition.BuildAction;
            
            bool canAdd = CanAddWorkers(buildAction, !ALLOW_FORCE_REMOVAL_ON_SPECIAL_ACTIONS || !(CanForceRemoveFromJobs && (ForceRemovalOfJob || ALWAYS_TRY_TO_SWITCH_JOB)));
            if (!canAdd)
            {
                if (ALLOW_FORCE_REMOVAL_ON_SPECIAL_ACTIONS)
                {
                    if (CanForceRemoveFromJobs && (ForceRemovalOfJob || ALWAYS_TRY_TO_SWITCH_JOB))
                    {
                        TryForceRemovalFromJobs(WorkAction.Build);
                        canAdd = CanAddWorkers(buildAction, true);
                    }
                }
            }
            
            if (canAdd)
            {
                if (IsState(BuildingState.Planned) && !Game.I.resourcesHandler.CheckCanPayCost(BuildCost, true))
                {
                    return;
                }
                if (!definition.BuildsAutonomously || IsState(BuildingState.Planned))
                {
                    // Buildings that build autonomously skip the basic action once past Planned
                    // but are still activated below.
                    PerformBasicAction(buildAction, 0, () => { }, 1);
                }
                if (!TConfig.I.CheatNoBuildingCosts && IsState(BuildingState.Planned))
                {
                    PayForPlanned();
                }
                ActivateWith(buildAction);

                ActCorrect(0f);
            }
        }
        else
        {
            DeactivateBuildAction();
        }
    }

    /// <summary>
    /// Reverses a build start: removes the worker, deactivates, clears the wish flag and the
    /// action, and refunds BuildCost while the building is still Planned.
    /// </summary>
    public void DeactivateBuildAction()
    {
        RemoveWorker();
        Deactivate();
        _weWantThisActivated = false;
        UpdateActivationFeedback();
        this.ActionChoice.ClearAction();
        if (!TConfig.I.CheatNoBuildingCosts && IsState(BuildingState.Planned))
        {
            RestoreResources(definition.BuildAction, this.BuildCost);
        }

        ActCorrect(0.05f);
    }

    /// <summary>
    /// Reserves the task's end output when the task is about to finish, and drops the gain and
    /// spend reservations when it stops. Nothing happens while more than one turn remains. Example:
    /// with a cost of 1 and 0 turns left, or with 1 turn left, the output is reserved.
    /// </summary>
    public void CheckTaskCompletion(bool started, BuildingDefinition taskDef)
    {
        if (this.saveData.actionChoice.remainingTurns > 1)
        {
            return;
        }
        if (taskDef == null)
        {
            return;
        }

        int cost = taskDef.BuildCost.Turns;
        cost = Action_Task.FixTaskTurnCost(cost);

        int remainingTurns = saveData.actionChoice.remainingTurns;
        if (started)
        {
            if ((cost == 1 && remainingTurns == 0) || (remainingTurns == 1))
            {
                this.ReserveGaining(WorkAction.Task, taskDef.taskEndOutput);
            }
        }
        else
        {
            UnreserveGaining(WorkAction.Task);
            
            UnreserveSpending(WorkAction.Task);
        }
    }

    /// <summary>
    /// Only Plant starts with a turn countdown, taken from its action logic's cost; other actions
    /// start at 0.
    /// </summary>
    private void ActivateWith(WorkAction action)
    {
        this.Activate();
        this.UpdateActivationFeedback();
        if (action != WorkAction.Build)
        {
            ActCorrect();
        }
        int remainingTurns = 0;
        if (action == WorkAction.Plant)
        {
            var logic = ActionLogicFor(action);
            int turns = logic.Cost(true).Turns;
            remainingTurns = turns;
        }
        this.ActionChoice.AssignAction(action, 0, null, remainingTurns);

    }

    /// <summary>
    /// Returns true when the interaction was handled, including a refused rollback, which also sets
    /// tryRollbackWithError. Non-planted build actions other than Rebuild and non-parametric
    /// actions return false. From a side action, a mid-action rollback asks for confirmation, rolls
    /// back only in the callback, and returns false.
    /// </summary>
    public bool TryRollbackCurrentAction(bool fromSideAction = false, bool pop = true)
    {
        tryRollbackWithError = false;
        if (!this.definition.IsPlanted && ActionUtils.IsBuildAction(this.ActionChoice.action) &&
            this.ActionChoice.action != WorkAction.Rebuild)
        {
            return false;
        }

        if (!this.ActionChoice.HasParametricAction())
        {
            return false;
        }
        if (!CanRemoveCurrentActionBasedOnSpending(pop))
        {
            tryRollbackWithError = true;
            return true;
        }
        if (ActionLogic.ALLOW_PAUSING_ACTIONS)
        {
            bool isInMidSpecialAction = IsInMidSpecialAction;
            if (isInMidSpecialAction)
            {
                if (fromSideAction)
                {
                    Game.I.confirmationMessage.PoseQuestion(
                        LocalizationEngine.GetText("question_rollback_action", ActionChoice.Definition.GetPrettyName()), 
                        () =>
                    {
                        RollbackCurrentAction();
                        Game.I.buildingActionMenu.Hide();
                    });
                    return false;
                }
                // A pausable action is paused rather than rolled back. The building leaves the
                // special action, loses its workers, and a task drops its reservations.
                if (CurrentActionLogic.CanPauseMidAction)
                {
                    ActionChoice.PauseAction();
                    Game.I.specialCreatureActionLibrary.RemoveFromSpecialAction(this);
                    RemoveAllWorkers(false, false);
                    tryRollbackWithError = false;
                    if (ActionChoice.action == WorkAction.Task)
                    {
                        CheckTaskCompletion(false, this.actionBuildingDef);
                    }
                    return true;
                }
            }
        }

        if (CheckCannotRollback(pop))
        {
            tryRollbackWithError = true;
            return true;
        }

        
        RollbackCurrentAction();
        return true;
    }

    /// <summary>
    /// True only when the logic forbids rollback mid-action and the action has already begun; with
    /// pop the reason is shown in the popup and at the cursor.
    /// </summary>
    public bool CheckCannotRollback(bool pop)
    {
        if (CurrentActionLogic == null)
        {
            return false;
        }
        if (!CurrentActionLogic.CanRollbackMidAction)
        {
            bool isInMidSpecialAction = IsInMidSpecialAction;
            if (isInMidSpecialAction)
            {
                if (pop)
                {
                    BasicSingleton<EH>.I.Pop(CurrentActionLogic.NoRollbackReason);
                    Game.I.cursorGui.PopText(CurrentActionLogic.NoRollbackReason);
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True once a multi-turn special action has used at least one turn. Example: a cost of 3 turns
    /// with 2 remaining is true, and with 3 remaining it is false. Actions of 1 turn or less never
    /// count.
    /// </summary>
    public bool IsInMidSpecialAction
    {
        get
        {
            if (!ActionChoice.HasSpecialAction())
            {
                return false;
            }
            var cost = CurrentActionLogic.Cost(true).Turns;
            if (cost <= 1)
            {
                return false;
            }
            return ActionChoice.remainingTurns < cost;
        }
    }
    
    /// <summary>
    /// The handler's ActionLogic objects are shared, so each is bound to this building just for the
    /// call and then rebound to its previous building. Iteration stops at the first logic for which
    /// func returns true.
    /// </summary>
    public bool IterateActionLogics(Func<ActionLogic, bool> func)
    {
        foreach (var pair in Game.I.buildingsHandler.ActionLogicsDict.Keys)
        {
            var action = Game.I.buildingsHandler.ActionLogicsDict[pair];
            var oldBuilding = action.building;
            action.building = this;
            bool processSuccessfully = func(action);
            action.building = oldBuilding;
            if (processSuccessfully)
            {
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Any unruly worker blocks the interaction: it shows feedback and reports it as handled. A
    /// building that already has an action is never overridden. Otherwise the first important logic
    /// that can perform, and does, wins.
    /// </summary>
    private bool TryOverrideAction()
    {
        for (int i = 0; i < workerPips.Count; i++)
        {
            Worker pip = workerPips[i];
            if (pip.Unruly)
            {
                Game.I.cursorGui.PopText("nounruly");
                
                NoActivationFeedback();
                return true;
            }
        }
        if (ActionChoice.HasAction())
        {
            return false;
        }

        return IterateActionLogics((action) =>
        {
            if (action.Important)
            {
                if (action.CouldPerform(false))
                {
                    if (action.TryPerform(false))
                    {
                        return true;
                    }
                }
            }
            return false;
        });
    }

    protected virtual void ActOnWhileBuiltLogic()
    {
        if (TryOverrideAction())
        {
            return;
        }
        Action_ToggleActivation();
    }

    /// <summary>
    /// An inactive building is checked with popups and forced removal allowed; on failure
    /// couldForceActWithHold is set and the error feedback plays. An active building is
    /// deactivated.
    /// </summary>
    public void Action_ToggleActivation()
    {
        if (!activated)
        {
            if (CanBeActivated(false, true, true))
            {
                ActOnWhileBuiltLogic_ActivateLogic();
            }
            else
            {
                AdvancedInteractionHandler.couldForceActWithHold = true;
                ActError();
            }
        }
        else
        {
            ActOnWhileBuiltLogic_DeactivateLogic();
        }
    }

    public void Debug_TryToActivate()
    {
        if (!activated)
        {
            if (CanBeActivated())
            {
                ActOn();
            }
        }
    }

    /// <summary>
    /// A task aims its Task logic at this building's terrain and itself. Other buildings start a
    /// Use action with the minimum worker count, with ApplyActivation passed as the callback.
    /// </summary>
    public void ActOnWhileBuiltLogic_ActivateLogic()
    {
        if (definition.IsTask())
        {
            ActionLogic task = ActionLogicFor(WorkAction.Task);
            task.SetTargets(terrain, this, null, this);
            task.TryPerform(false);
        }
        else
        {
            StaticInput.RefreshStoppingGridFocusFlag();
            PerformBasicAction(WorkAction.Use, 0, ApplyActivation, definition.neededWorkersMin);
        }
    }

    /// <summary>
    /// Does nothing if already active, so inputs are not spent twice; otherwise it activates,
    /// spends inputs, and updates feedback and building status.
    /// </summary>
    public void ApplyActivation()
    {
        if (Activated)
        {
            return;
        }
        Activate();
        SpendAllInputsAndCheckReservingProduction();
        if (!definition.IsDwelling())
        {
            ActCorrect(0);
        }
        UpdateActivationFeedback();
        Game.I.buildingsHandler.HandleBuildingStatusChange(false, false, true);
    }

    private void ActOnWhileBuiltLogic_DeactivateLogic()
    {
        if (!activated)
        {
            return;
        }
        // With its argument true, CanBeDeactivated may refuse, and then nothing changes.
        if (!CanBeDeactivated(true))
        {
            return;
        }

        ApplyDeactivation();

        ActCorrect(0.05f);
    }

    /// <summary>
    /// Counterpart of ApplyActivation: restores inputs, removes all workers, clears the wish flag
    /// and the action, and updates the resource pool display.
    /// </summary>
    public void ApplyDeactivation()
    {
        DeactivateAndRestoreInputResources();
        RemoveAllWorkers(false, false);
        _weWantThisActivated = false;
        UpdateActivationFeedback();
        this.ActionChoice.ClearAction();
        Game.I.resourcesPoolGui.UpdateModificationsDueToBuilding(this, false);
    }

    protected void NoActivationFeedback()
    {
        ShowFeedbackCannotActivate(WorkAction.Use, true, true, true, false, true);
    }

    /// <summary>
    /// At most one warning shows, in this priority: blocked production, all pips blocked, then
    /// missing workers or growth. The last two are checked only when the resource check passes, and
    /// that check pops its own message when it fails. The error feedback always plays.
    /// </summary>
    protected void ShowFeedbackCannotActivate(WorkAction workAction, bool checkAllPipsBlocked = false,
        bool checkProdBlocked = false, bool checkWorkers = false, bool checkAction = false,
        bool checkMissingResources = false)
    {
        if (checkProdBlocked && blockedProduction)
        {
            feedback.Warn_BlockProduction();
        }
        else if (checkAllPipsBlocked && allPipsBlocked)
        {
            feedback.Warn_AllPipsBlocked();
        }
        else if (!checkMissingResources || !RequiresInputResources() || HasEnoughResourcesForProduction(true))
        {
            if (checkWorkers && NeedsWorkers() && !CheckWorkersAreAvailable(workAction, 0, false))
            {
                BasicSingleton<EH>.I.Pop_NoWorker(workAction, this, 1);
            }
            else if (checkAction && !CheckWorkersAreAvailable(workAction, 0, false) && workAction == WorkAction.Growth)
            {
                feedback.Warn_MissingGrowth();
            }
        }
        ActError();
    }

    /// <summary>
    /// The payment loop is handed to ReserveOrSpendForAction as a callback, so whether the
    /// resources are paid or only reserved depends on that method.
    /// </summary>
    public void PayResources(WorkAction workAction, List<Resource> resources)
    {
        ReserveOrSpendForAction(workAction, resources, () =>
        {
            for (int i = 0; i < resources.Count; i++)
            {
                Resource pay = resources[i];
                PayResource(pay, true);
            }
        });
    }
    
    #endregion

}
