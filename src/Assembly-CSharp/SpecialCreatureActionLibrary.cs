/*
 * Registers one special action per WorkAction from its children and pairs per-building copies of
 * them with creatures and a logic callback, then plays them in passes. Initialise must run before
 * any lookup or assignment. Buildings are added with AssignToSpecialAction, get new creatures
 * through ChangeCreaturesInAssignment and are removed with RemoveFromSpecialAction, which destroys
 * the building's action object. ExecuteAllSpecialActionsCO waits for event-controlled creatures to
 * be released, starts every matching assignment at once, and then waits again. The static counter
 * and lock are shared by all running actions, and Clear empties the assignments and resets the
 * counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpecialCreatureActionLibrary : MonoBehaviour, IClearable
{
    /// <summary>
    /// Holds one building's pending special action: the action instance, the creatures taking part
    /// and the callback that the action triggers.
    /// </summary>
    private struct ActionAssignment
    {
        public ISpecialCreatureAction action;

        public Creature[] pips;

        public global::System.Action actionLogic;

        public Building building;

        public override string ToString()
        {
            // Used only in log messages; a null creature array, callback or building prints as
            // empty.
            return $"{action} for {pips?.ToJoinedString()} logic {actionLogic?.Method.Name} building {building?.name}";
        }
    }

    private static bool VERBOSE = false;

    /// <summary>
    /// When this is on, the building's feedback shows the action's icon from commit until the
    /// action ends.
    /// </summary>
    private static bool SHOW_ICON_DURING_PERFORM_SPECIAL_ACTION = true;

    /// <summary>
    /// When this is false, actions still animate in parallel but take actionAnimationLock one at a
    /// time around TryAdvanceActionCompletion.
    /// </summary>
    public static bool ALLOW_MANY_ACTIONS_TOGETHER = true;

    /// <summary>
    /// Registered actions keyed by WorkAction, built by Initialise from the names of child
    /// GameObjects.
    /// </summary>
    private Dictionary<WorkAction, ISpecialCreatureAction> allActions;

    /// <summary>
    /// Assignments stay in this list across passes until they are removed or cleared, so each
    /// matching pass runs them again.
    /// </summary>
    private List<ActionAssignment> assignments = new List<ActionAssignment>();

    /// <summary>
    /// This field is static, so every running action and every library instance shares it.
    /// </summary>
    public static bool actionAnimationLock = false;

    /// <summary>
    /// Raised when an action passes its building null check and lowered when that action ends.
    /// Clear is the only other place that lowers it, which covers actions stopped before their end.
    /// </summary>
    public static int nSpecialActionsBeingPerformed = 0;

    public bool HasAction(WorkAction k)
    {
        return allActions.ContainsKey(k);
    }

    /// <summary>
    /// Logs an error and returns null for an unregistered key; HasAction checks the same thing
    /// without logging.
    /// </summary>
    public ISpecialCreatureAction GetAction(WorkAction k)
    {
        if (!allActions.ContainsKey(k))
        {
            Debug.LogError($"No action of key {k} could be found.");
            return null;
        }
        return allActions[k];
    }

    public void Initialise()
    {
        allActions = new Dictionary<WorkAction, ISpecialCreatureAction>();
        // Includes inactive children and components on this object itself. Each such GameObject
        // name must parse as a WorkAction, ignoring case, or Enum.Parse throws. If a name repeats,
        // the last component found is kept.
        foreach (MonoBehaviour item in GetComponentsInChildren<MonoBehaviour>(true))
        {
            if (item is ISpecialCreatureAction)
            {
                ISpecialCreatureAction value = item as ISpecialCreatureAction;
                string name = item.gameObject.name;
                WorkAction key = (WorkAction)Enum.Parse(typeof(WorkAction), name, ignoreCase: true);
                allActions[key] = value;
            }
        }
    }

    public void AssignToSpecialAction(Building building, WorkAction actionKey, Creature[] pips, global::System.Action actionLogic, bool useGeneric = false)
    {
        // With useGeneric, the NONE action stands in for any key, so that key does not need to be
        // registered.
        if (!useGeneric && !HasAction(actionKey))
        {
            Debug.LogWarning("No special action " + actionKey.ToString() + " could be found. Skipping anim.");
            Debug.LogWarning("IsAnimatingWork REMOVED for BUILDING: " + base.name, base.gameObject);
            // No animation is queued in this case, so the building's animating flag is cleared
            // right away.
            building.IsAnimatingWork = false;
            return;
        }
        ISpecialCreatureAction specialCreatureAction = (useGeneric ? GetAction(WorkAction.NONE) : GetAction(actionKey));
        // The stored assignment refers to the component on the result of Clone, not to the
        // registered entry. RemoveFromSpecialAction later destroys that GameObject.
        specialCreatureAction = specialCreatureAction.GameObject.Clone().GetComponent<ISpecialCreatureAction>();
        ActionAssignment item = new ActionAssignment
        {
            action = specialCreatureAction,
            pips = pips,
            actionLogic = actionLogic,
            building = building
        };
        // A building may be added more than once. ChangeCreaturesInAssignment and
        // RemoveFromSpecialAction act only on its first entry.
        assignments.Add(item);
        if (VERBOSE)
        {
            Debug.LogError("[Special Actions] Assigned " + item);
        }
    }

    public void ChangeCreaturesInAssignment(Building building, Creature[] newCreatures)
    {
        // A default struct has a null action, which marks "not found" below, so unknown buildings
        // are ignored.
        ActionAssignment actionAssignment = default(ActionAssignment);
        int index = -1;
        for (int i = 0; i < assignments.Count; i++)
        {
            if (assignments[i].building == building)
            {
                actionAssignment = assignments[i];
                index = i;
                break;
            }
        }
        if (actionAssignment.action != null)
        {
            actionAssignment.pips = newCreatures;
            // ActionAssignment is a struct, so the edited copy must be written back into the list.
            assignments[index] = actionAssignment;
        }
    }

    public void RemoveFromSpecialAction(Building building)
    {
        if (building == null)
        {
            Debug.LogError("Removing a NULL building. Skip. (Prolly upgraded)");
            return;
        }
        ActionAssignment actionAssignment = default(ActionAssignment);
        foreach (ActionAssignment assignment in assignments)
        {
            if (assignment.building == building)
            {
                actionAssignment = assignment;
                break;
            }
        }
        if (actionAssignment.action != null)
        {
            UnityEngine.Object.Destroy(actionAssignment.action.GameObject);
            // List.Remove compares structs field by field, so it drops the first entry that equals
            // the copy found above.
            assignments.Remove(actionAssignment);
            if (VERBOSE)
            {
                Debug.LogError("Removed " + actionAssignment);
            }
        }
    }

    /// <summary>
    /// When firstPass is true, only assignments whose building's current action is a first step
    /// run; when it is false, only the others run.
    /// </summary>
    public IEnumerator ExecuteAllSpecialActionsCO(bool firstPass)
    {
        bool mergeSpecialActionsTogether = true;
        if (DConfig.I.animSequencesVerbose)
        {
            Debug.Log("[AnimSeq] Start waiting for some creatures PRE execute special actions");
        }
        List<Creature> allCreatures = Game.I.creaturesHandler.GetAllCreatures();
        // Waits one frame at a time until no creature is still held by another sequence, and logs
        // the names of the creatures still held.
        while (allCreatures.Any((Creature x) => x.IsEventControlled()))
        {
            string waitingMessage = "[AnimSeq] Waiting for EventControlled creatures...";
            foreach (Creature item in allCreatures.Where((Creature x) => x.IsEventControlled()))
            {
                waitingMessage = waitingMessage + "\n" + item.name;
            }
            Cat.Debug.LogWarning(waitingMessage);
            yield return null;
        }
        // Iterates over a copy, so assignments added or removed while actions run do not disturb
        // the loop.
        List<ActionAssignment> currentAssignments = assignments.ToList();
        for (int i = 0; i < currentAssignments.Count; i++)
        {
            ActionAssignment assignment = currentAssignments[i];
            if (ActionLogic.IsWorkActionFirstStep(assignment.building.ActionChoice.action) == firstPass)
            {
                if (mergeSpecialActionsTogether)
                {
                    // mergeSpecialActionsTogether is always true here, so every matching action
                    // starts at once as its own coroutine and this loop waits for none of them.
                    StartCoroutine(PerformSpecialActionCO(assignment));
                }
                else
                {
                    yield return PerformSpecialActionCO(assignment);
                }
            }
        }
        // Because the started actions are not awaited directly, the pass ends only once no
        // creature is event controlled.
        if (mergeSpecialActionsTogether)
        {
            allCreatures = Game.I.creaturesHandler.GetAllCreatures();
            float waitingTime = 0f;
            if (VERBOSE)
            {
                Debug.LogError("[AnimSeq] Start waiting for some creatures POST execute special actions");
            }
            while (allCreatures.Any((Creature x) => x.IsEventControlled()))
            {
                Cat.Debug.LogWarning("Waiting for some creatures...");
                waitingTime += Time.deltaTime;
                yield return null;
            }
        }
    }

    /// <summary>
    /// True while at least one PerformSpecialActionCO is between its counter increment and its
    /// decrement.
    /// </summary>
    public static bool IsPerformingAnySpecialAction => nSpecialActionsBeingPerformed > 0;

    private IEnumerator PerformSpecialActionCO(ActionAssignment actionAssignment)
    {
        if (DConfig.I.animSequencesVerbose)
        {
            Debug.Log("[AnimSeq] >>>>>>>>> PERFORM: Special action");
        }
        WorkAction action = actionAssignment.building.ActionChoice.action;
        Building building = actionAssignment.building;
        if (building == null)
        {
            Debug.LogError("Building is null. Skipping special action.");
            yield break;
        }
        // The counter is raised only after the building null check, so the early exit above leaves
        // it unchanged.
        nSpecialActionsBeingPerformed++;
        if (DConfig.I.animSequencesVerbose)
        {
            Debug.LogError($"[AnimSeq] WaitForActionReadyAndCommit special action for {actionAssignment.action.GameObject.name} at {actionAssignment.building.name} with {actionAssignment.pips.Length} pips");
        }
        // Building, and ActionLogic further down, are set on the action only now, just before
        // PerformCO reads them.
        actionAssignment.action.Building = actionAssignment.building;
        // Waits until the building reports the action ready and committed, before any icon or
        // animation starts.
        yield return actionAssignment.action.Building.WaitForActionReadyAndCommit();
        if (SHOW_ICON_DURING_PERFORM_SPECIAL_ACTION)
        {
            actionAssignment.building.feedback.ShowForcedAction(actionAssignment.building.ActionChoice.action, actionAssignment.building.ActionChoice.param);
        }
        string buildingName = ((building != null) ? building.name : "NULL");
        string actionName = ((actionAssignment.action.GameObject != null) ? actionAssignment.action.GameObject.name : "NULL");
        if (DConfig.I.animSequencesVerbose)
        {
            Debug.Log($"[AnimSeq] InitAction special action for {actionName} at {buildingName} with {actionAssignment.pips.Length} pips");
        }
        InitAction(actionAssignment.pips);
        // The coroutine holds its own copy of the struct, so a ChangeCreaturesInAssignment made
        // after it started does not reach this list.
        List<Creature> pips = actionAssignment.pips.ToList();
        actionAssignment.action.ActionLogic = actionAssignment.actionLogic;
        // Use is rejected as a special action: the error is logged and the animation and
        // completion are skipped, but the cleanup below still runs.
        if (action == WorkAction.Use)
        {
            Debug.LogError("WRONG ACTION USE AS SPECIAL IN " + buildingName + ". SKIPPING IT");
        }
        else
        {
            if (DConfig.I.animSequencesVerbose)
            {
                Debug.Log($"[AnimSeq] Special action {action} {buildingName} Perform creatures");
            }
            yield return actionAssignment.action.PerformCO(pips);
            if (DConfig.I.animSequencesVerbose)
            {
                Debug.Log($"[AnimSeq] Special action {action} {buildingName} PreLock");
            }
            if (!ALLOW_MANY_ACTIONS_TOGETHER)
            {
                if (DConfig.I.animSequencesVerbose && actionAnimationLock)
                {
                    Debug.Log("[AnimSeq] Waiting during action anim lock...");
                }
                // Checks once per frame until whichever action holds the static lock releases it,
                // and then takes the lock.
                while (actionAnimationLock)
                {
                    if (DConfig.I.animSequencesVerbose)
                    {
                        Debug.LogWarning("[AnimSeq] Waiting during action anim lock...");
                    }
                    yield return null;
                }
                actionAnimationLock = true;
                if (DConfig.I.animSequencesVerbose)
                {
                    Debug.Log("[AnimSeq] actionAnimationLock SET from " + buildingName);
                }
            }
            if (DConfig.I.animSequencesVerbose)
            {
                Debug.Log($"[AnimSeq] Special action {action} {buildingName} PreTryAdvanceCompletion!");
            }
            // Advances the building's action completion by one, but only after its animation has
            // finished.
            yield return actionAssignment.building.TryAdvanceActionCompletion(1);
            if (!ALLOW_MANY_ACTIONS_TOGETHER)
            {
                actionAnimationLock = false;
                if (DConfig.I.animSequencesVerbose)
                {
                    Debug.Log("[AnimSeq] actionAnimationLock REMOVED from " + buildingName);
                }
            }
        }
        // Cleanup runs on both the Use path and the normal path. The building may have been
        // destroyed in the meantime, so it is checked for null before use.
        EndAction(actionAssignment.pips);
        if (actionAssignment.action.Building != null)
        {
            actionAssignment.action.Building.StopWorkAnimation();
        }
        if (DConfig.I.animSequencesVerbose)
        {
            Debug.Log($"[AnimSeq] Special action {action} {buildingName} Finished!");
        }
        if (SHOW_ICON_DURING_PERFORM_SPECIAL_ACTION && actionAssignment.building != null)
        {
            actionAssignment.building.feedback.UnsetForcedData();
        }
        // Camera zoom-follow is stopped at the end of every action, whichever building it was
        // following.
        CameraZoomer.I.StopZoomFollow();
        if (DConfig.I.animSequencesVerbose)
        {
            Debug.Log("[AnimSeq] >>>>>>>>> ENDED: Special action");
        }
        if (!ALLOW_MANY_ACTIONS_TOGETHER && actionAnimationLock)
        {
            Debug.LogError("ACTION ANIMATION LOCK IS STILL ON!");
        }
        nSpecialActionsBeingPerformed--;
    }

    private void InitAction(Creature[] pips)
    {
    }

    private void EndAction(Creature[] pips)
    {
    }

    /// <summary>
    /// Resets only the list and the counter; actionAnimationLock and the assignments' action
    /// GameObjects are left as they are.
    /// </summary>
    public void Clear()
    {
        assignments.Clear();
        nSpecialActionsBeingPerformed = 0;
    }
}
