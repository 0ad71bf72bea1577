using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The logic of an action (WorkAction and param) that workers perform at a building, or that is done on a creature.
// BuildingsHandler holds one per action and param, and points it at the building it is asked about.
// The steps: SupportsAction (offered here) -> CouldPerform (possible now) -> TryPerform (books the workers, pays)
// -> StartPerform when the workers are there -> turns pass -> CompletePerform (its effect), or Rollback.
public abstract class ActionLogic
{
    // A special action left midway may be paused and resumed later
    public static bool ALLOW_PAUSING_ACTIONS;

    public WorkAction Action;
    public int Param;
    public Building building;

    protected MapTerrain terrain;
    protected Creature creature;
    protected GameElement ge;

    public ActionAssignment ActionAssignment => new ActionAssignment(Action, Param);

    public ActionDefinition Definition
    {
        get
        {
            List<ActionDefinition> defs = DefinitionsHelper.GetAllDefinitions<ActionDefinition>();
            for (int i = 0; i < defs.Count; i++)
            {
                if (defs[i].Action == Action)
                {
                    return defs[i];
                }
            }
            return null;
        }
    }

    // The definition this action is about (the job trained, the class, the special state cured...)
    public virtual GameElementDefinition GED => null;

    public GameElementFeedback GEF => GED != null ? new GameElementFeedback(GED) : null;

    public JobDefinition PerformingJobDef => Definition?.PerformingJob;

    public bool IsAssigned => building != null && building.ActionChoice.action == Action && building.ActionChoice.param == Param;

    // Its cost gives resources instead of spending them
    public virtual bool IsGainAction => false;

    public virtual bool Important => false;
    public virtual bool AvailableEvenWithOtherActions => false;
    public virtual bool ShownAmongSideActions => false;
    public virtual bool CanRollbackMidAction => true;
    public virtual bool CanPauseMidAction => ALLOW_PAUSING_ACTIONS;
    public virtual string NoRollbackReason => "cannot_stop_action";
    public virtual bool UseGenericActionKey => false;
    public virtual bool RequiresPlayerInput => false;

    public virtual List<Creature> WorkerAndTargetCreatures => new List<Creature>(building.workerPips);

    public bool ShowOnSideAction => ShownAmongSideActions || SupportsAction(false);

    public virtual string TooltipText => GED != null ? $"{Definition.GetPrettyName()} {GED.GetPrettyName()}" : Definition.GetPrettyName();

    public virtual string TooltipText2 => Definition.GetDescription();

    public static bool IsWorkActionFirstStep(WorkAction action)
    {
        // actions on creatures are animated before the buildings produce, the others after
        switch (action)
        {
            case WorkAction.CureCSS:
            case WorkAction.Exile:
            case WorkAction.CorpseBury:
            case WorkAction.Execution:
            case WorkAction.Pyre:
            case WorkAction.Imprison:
                return true;
            default:
                return false;
        }
    }

    public virtual void SetTargets(MapTerrain terrain, Building building, Creature creature, GameElement ge)
    {
        this.terrain = terrain;
        this.building = building;
        this.creature = creature;
        this.ge = ge;
    }

    public virtual ActionCost Cost(bool withAdditionalCosts = true)
    {
        return Definition.DefaultCost;
    }

    public virtual bool CanPipPerformActionInBuilding(Pipo pipo)
    {
        return pipo.CanWorkAsHandyman;
    }

    public virtual bool SupportsAction(bool pop = false)
    {
        if (Definition == null)
        {
            return false;
        }
        if (ObjectUtils.IsNull(building))
        {
            return creature != null && Definition.CanBePerformedOnCreatures;
        }
        if (!IsAssigned && !AvailableEvenWithOtherActions && building.ActionChoice.HasSpecialAction())
        {
            return false;
        }
        return true;
    }

    public virtual bool CouldPerform(bool pop = false)
    {
        if (ObjectUtils.IsNull(building))
        {
            return true;
        }
        if (!IsGainAction && !Game.I.resourcesHandler.CheckCanPayCost(Cost().Resources, pop))
        {
            return false;
        }
        if (!HasWorkersForThis(pop))
        {
            if (pop)
            {
                EH.I.Pop_NoWorker(Action, building, Definition.NeededWorkers_Actual(building));
            }
            return false;
        }
        return true;
    }

    public bool HasWorkersForThis(bool pop = false)
    {
        return Game.I.pipsHandler.HasWorkableFreeFor(building, Action, Param, out _, out _, pop);
    }

    public bool IsLocked(bool pop = false)
    {
        return !CouldPerform(pop);
    }

    public abstract bool _TryPerform(bool pop = false);

    public bool TryPerform(bool pop = false, ActionContext context = null)
    {
        if (context != null)
        {
            SetTargets(context.terrain, context.building, context.creature, context.target);
        }
        if (ALLOW_PAUSING_ACTIONS && building != null && IsAssigned && building.ActionChoice.IsPaused())
        {
            if (!HasWorkersForThis(pop))
            {
                return false;
            }
            building.ReassignCurrentAction();
            return true;
        }
        if (!CouldPerform(pop) || !_TryPerform(pop))
        {
            return false;
        }
        if (ObjectUtils.IsNull(building))
        {
            StartPerform();
            CompletePerform(null, true);
        }
        else if (Cost().Turns <= 0)
        {
            StartPerform();
            CompletePerform(building, true);
        }
        else
        {
            building.PerformAction(Action, Param, StartPerform, Definition.NeededWorkers_Actual(building));
        }
        Game.I.actionsHandler.UpdateCurrentAvailableActions();
        return true;
    }

    public void StartPerform()
    {
        if (!ObjectUtils.IsNull(building))
        {
            List<Resource> resources = Cost().Resources;
            if (IsGainAction)
            {
                if (GConfig.I.spendOnCommit) building.ReserveGaining(Action, resources);
            }
            else if (GConfig.I.spendOnCommit)
            {
                building.ReserveSpending(Action, resources);
            }
            else
            {
                resources.ForEach(r => Game.I.resourcesHandler.Remove(r));
            }
        }
        _StartPerform();
    }

    protected virtual void _StartPerform()
    {
        // what the action does as soon as it starts: nothing for most of them
    }

    public void CompletePerform(Building b, bool instant)
    {
        if (!ObjectUtils.IsNull(b) && IsGainAction && !GConfig.I.spendOnCommit)
        {
            Cost().Resources.ForEach(r => Game.I.resourcesHandler.Add(r));
        }
        _CompletePerform(b);
        if (!instant)
        {
            Game.I.actionsHandler.UpdateCurrentAvailableActions();
        }
    }

    protected abstract void _CompletePerform(Building b);

    public virtual void Rollback()
    {
        if (ObjectUtils.IsNull(building) || Cost().Turns <= 0)
        {
            return;
        }
        if (IsGainAction)
        {
            if (GConfig.I.spendOnCommit) building.UnreserveGaining(Action);
        }
        else
        {
            building.UnreserveOrRestoreForAction(Action, () => Cost().Resources.ForEach(r => Game.I.resourcesHandler.Add(r)));
        }
    }

    // Fills the choice a building keeps of this action
    public void Assign(ActionChoice choice)
    {
        choice.AssignAction(Action, Param, GED, Cost().Turns);
    }

    // What the player chooses before the action starts (none for most actions)
    public virtual IEnumerator PlayerInputCO()
    {
        yield break;
    }

    // Shown when the last turn of the action passes, then completion is called
    public IEnumerator AnimateActionCompletionCO(Building b, System.Action completion)
    {
        yield return CustomCompletionActionCO(b);
        completion();
    }

    protected virtual IEnumerator CustomCompletionActionCO(Building b)
    {
        yield break;
    }

    public override string ToString()
    {
        return $"{GetType().Name} {Action}({Param}) on {(building != null ? building.name : "-")}";
    }
}
