/*
 * Tracks whether a village creature can work, which building it is assigned to and what it does
 * there, and turns that into movement. IsWorkable checks several things in turn: the class,
 * whether the creature is a child, the hunger rule for Pipo, whether it is in the village, and
 * finally a stored flag. The Usable and Unusable hooks set and clear that flag. Clearing it also
 * detaches the worker from its building. Each morning the assigned action becomes a work move
 * capped at the configured duration. CleanRemoveFromCurrentAction undoes an assignment or rolls it
 * back when the building allows it.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Worker : VillageCreature
{
    // What am I doing now ?
    protected Building workingBuilding = null;
    /// <summary>
    /// workingBuilding and workAction are set together by SetWorkingBuilding and cleared together
    /// by InternalRemoveWorkingBuilding. HasWorkingBuilding looks only at the building.
    /// </summary>
    public WorkAction workAction = WorkAction.NONE;
    /// <summary>
    /// Only the stored flag, reset to false by Initialise. IsWorkable adds further checks, so the
    /// flag being true is not enough.
    /// </summary>
    private bool isWorkable;
    // What did i do ?
    public BuildingDefinition LastJob = null;

    public bool HasWorkAction(WorkAction _workAction)
    {
        return workAction == _workAction;
    }

    public override void Initialise(Vector3 startPosition = default(Vector3), bool isLoading = false)
    {
        base.Initialise(startPosition, isLoading);
        isWorkable = false;
    }

    public virtual void InitialisePipInVillage()
    {
        // Elders and every other non-child become workable. Children keep the false flag set in
        // Initialise.
        if (IsElder)
        {
            this.SetWorkable();
        }
        else if (!IsChild)
        {
            this.SetWorkable();
        }
    }

    public bool IsWorkableAndFree(WorkAction action = WorkAction.NONE)
    {
        return IsWorkable(action) && Free;
    }

    public bool WorkableAndBusy
    {
        get
        {
            return IsWorkable() && Busy;
        }
    }

    public bool Busy
    {
        get
        {
            return !Free;
        }
    }

    public bool UnworkableAdult
    {
        get
        {
            // True for a living adult whose class allows work but who fails IsWorkable, for
            // example because the flag is off, hunger blocks it or it is outside the village.
            return !IsWorkable() && IsAdult && IsAlive && CanWork();
        }
    }

    /// <summary>
    /// Gets a value indicating whether the worker is workable for the given action
    /// </summary>
    /// <param name="action">The action we check workability for - optional</param>
    public bool IsWorkable(WorkAction action = WorkAction.NONE)
    {
        // Each check returns false early, and the flag is only read once all of them pass. A
        // hungry picky Pipo that is in the village with the flag set still gets false.
        if (!CanWork()) // Can or Cannot work based on the worker class/def type
        {
            return false;
        }

        if (this.IsChild == true) // Cannot work as Child
        {
            return false;
        }

        if (CannotWorkDueToPicky(action)) // Cannot join this work today (picky)
        {
            return false;
        }

        if (!InVillage)
        {
            return false;
        }
        return isWorkable;
    }

    public bool CannotWorkDueToPicky(WorkAction action = WorkAction.NONE)
    {
        // Only Pipo has the hunger rule; any other worker is never blocked here.
        if (!(this is Pipo))
            return false;

        Pipo tempCheck = this as Pipo;

        // Overtime cook should still be able to cook (use) on special day
        if (action == WorkAction.Use && tempCheck.jobDefinition.ID == 305)
        {
            Debug.Log($"Keep doing {action} for hungry Chefs");
            return false;
        }

        // Blocked only when the class sets NotWorkingWhileHungry and the hungry special state is
        // present.
        return tempCheck.ClassDefinition.NotWorkingWhileHungry && HasSpecialState(Game.I.specialStatesHandler.HungryCSS);
    }

    public void SetWorkable()
    {
        isWorkable = true;
    }

    public void SetUnworkable()
    {
        if (HasWorkingBuilding())
        {
            // CheckPausing runs while the building still has this worker, before the removal
            // below.
            WorkingBuilding.CheckPausing();
        }

        RemoveFromCurrentWorkingBuilding();
        // The flag is cleared last, after detaching.
        isWorkable = false;
    }

    protected override void SetAsUsable(bool choice)
    {
        if (choice)
        {
            this.SetWorkable();
        }
        else
        {
            this.SetUnworkable();
        }
    }

    public override void SetUnusable()
    {
        base.SetUnusable();
        this.SetUnworkable();
    }

    public override void SetUsable()
    {
        if (IsDead())
        { // Cannot be workable if already dead
            // Dead creatures stay unusable: neither base SetUsable nor SetWorkable runs.
            return;
        }
        base.SetUsable();
        this.SetWorkable();
    }

    /// This is only Class/def based checker 
    public virtual bool CanWork()
    {
        return true;
    }

    protected override bool CanPerformNewActionsNow()
    {
        // New actions are allowed while standing still, or while moving with no building assigned.
        return !IsOnTheMove() || workingBuilding == null;
    }

    public virtual void SetWorkingBuilding(Building building, WorkAction action = WorkAction.Use, int param = 0)
    {
        this.workingBuilding = building;
        this.workAction = action;
    }

    public virtual void InternalRemoveWorkingBuilding(bool keepTools = false)
    {
        this.workingBuilding = null;
        this.workAction = WorkAction.NONE;
    }

    public void RemoveFromCurrentWorkingBuilding()
    {
        if (!HasWorkingBuilding()) // Nothing to remove
        {
            return;
        }

        // Kept in a local so the building can still be deactivated after RemoveWorker has run.
        Building tempBuilding = this.workingBuilding;
        tempBuilding.RemoveWorker(false, this);

        // Deactivation happens only if the building is still Activated once the worker is removed.
        if (tempBuilding.Activated) // Activated, so they was using something
        {
            tempBuilding.ApplyDeactivation();
        }
    }

    public bool HasWorkingBuilding()
    {
        return this.workingBuilding != null;
    }

    public Building WorkingBuilding
    {
        get
        {
            return workingBuilding;
        }
    }

    // MOVEMENT
    public bool Do_TravelToPoint_ForWork(Vector3 pos, Building b)
    {
        TravelToPointForWorkMovement movement;
        // The delegate fills in the target building and position on the new movement. The result
        // says whether the move was accepted.
        bool result = RequestMove(out movement, delegate (TravelToPointForWorkMovement m)
        {
            m.building = b;
            m.pos = pos;
        }, false);
        return result;
    }

    protected override void ChooseMorningCourse(List<MovementBehaviour> course)
    {
        // Nothing, will be filled by refresh process
        if (this.workAction == WorkAction.CureBSS)
        {
            return;
        }

        if (this.workAction == WorkAction.CureCSS)
        {
            return;
        }

        if (this.workAction == WorkAction.Growth)
        {
            return;
        }

        if (this.workingBuilding != null)
        {
            // Buildings whose action choice is parametric are skipped too. Otherwise a work move
            // is appended.
            if (this.workingBuilding.ActionChoice.HasParametricAction())
            {
                return;
            }

            AppendWorkMove(course);
        }
    }

    public MovementBehaviour AppendWorkMove(List<MovementBehaviour> course)
    {
        int dur = GConfig.I.workDuration;

        MovementBehaviour move = GetCurrentWorkMove();
        // Null for NONE, Growth or any action the switch does not handle. It is logged and nothing
        // is added to the course.
        if (move == null)
        {
            Debug.Log($"No current work move found for action {workAction} for {base.name}", base.gameObject);
            return null;
        }

        // Every work move is capped at GConfig.I.workDuration.
        move.maxDuration = dur;
        AddExistingMovementToCourse(course, move);
        return move;
    }

    private MovementBehaviour GetCurrentWorkMove()
    {
        MovementBehaviour move = null;
        switch (workAction)
        {
            case WorkAction.Use:
                // For Use, a building with a special use action gets a CustomActionMovement that
                // calls PerformWorkingBuildingSpecialAction when the move runs. Otherwise a plain
                // WorkAtBuildingMovement is used.
                if (workingBuilding.HasSpecialUseAction())
                {
                    CustomActionMovement customAction = this.AddNewMovement<CustomActionMovement>();
                    customAction.customAction = new System.Action(PerformWorkingBuildingSpecialAction);
                    move = customAction;
                }
                else
                {
                    move = this.AddNewMovement<WorkAtBuildingMovement>();
                }
                break;

            case WorkAction.Build:
            case WorkAction.Repair:
            case WorkAction.Dismantle:
            case WorkAction.Plant:
            case WorkAction.Rebuild:
                move = this.AddNewMovement<WorkAtBuildingMovement>();
                break;

            case WorkAction.NONE:
            case WorkAction.Growth:
                break;
        }

        return move;
    }

    private void PerformWorkingBuildingSpecialAction()
    {
        WorkAction action;

        // The building's key is parsed case-insensitively, so "use" gives WorkAction.Use. A key
        // that does not parse logs a warning and nothing runs.
        if (!System.Enum.TryParse<WorkAction>(this.workingBuilding.definition.specialCreatureActionKey, true, out action))
        {
            Debug.LogWarning("No current work action found. Skipping.");
            return;
        }

        ISpecialCreatureAction specialAction = Game.I.specialCreatureActionLibrary.GetAction(action);
        if (specialAction == null)
        {
            Debug.LogWarning("No current work action found. Skipping.");
            return;
        }

        specialAction.Building = workingBuilding;
        // The action runs as a coroutine on this worker, with a list holding only this creature.
        StartCoroutine(specialAction.PerformCO(new List<Creature> { this }));
    }

    public void CleanRemoveFromCurrentAction(bool pop = true)
    {
        // We should only try to roll back things when we have an actual action going
        if (HasWorkingBuilding())
        {
            // The building decides from its spending whether the action may be undone. If it
            // refuses, the worker stays as is.
            if (!WorkingBuilding.CanRemoveCurrentActionBasedOnSpending(pop))
            {
                {
                    return;
                }
            }

            Debug.LogError($"[FORCE] CleanRemoveFromCurrentAction {base.name} from {workAction} on {WorkingBuilding.name}");

            if (this.workAction == WorkAction.Use)
            {
                var previousWorking = WorkingBuilding;
                // For Use, the building drops the assignment and is deactivated;
                // RemoveFromCurrentWorkingBuilding is not called on this path.
                previousWorking.AutoRemoveAssignment(false);
                previousWorking.ApplyDeactivation();
            }
            else
            {
                var previousWorking = WorkingBuilding;
                // Other actions are rolled back on the building. The worker is detached only if
                // the rollback reported no error; otherwise it stays attached.
                previousWorking.TryRollbackCurrentAction(false, pop);

                if (!previousWorking.tryRollbackWithError)
                {
                    Debug.LogError($"[FORCE] {base.name}: Rolled back");
                    this.RemoveFromCurrentWorkingBuilding();
                }
                else
                {
                    Debug.LogError($"[FORCE]  {base.name}: Could NOT roll back");
                }
            }
        }
    }
}
