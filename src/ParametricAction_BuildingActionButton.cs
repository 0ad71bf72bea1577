/*
 * Side action that delegates to the action logic the buildings handler returns for its WorkAction,
 * param and current building, fetching it again on every use. Targets are forwarded to that logic,
 * and its tooltips, lock state and visibility are used directly.
 */
using UnityEngine;

public class ParametricAction_BuildingActionButton : SideActionLogic
{
	public WorkAction action;
	public int param;

	private ActionLogic Logic
		=> Game.I.buildingsHandler.GetActionLogic(action, param, building);
	
	public override void SetTargets(MapTerrain terrain, Building building, Creature creature, GameElement ge)
	{
		base.SetTargets(terrain, building, creature, ge);
		Logic.SetTargets(terrain, building, creature, ge);
	}

	public ParametricAction_BuildingActionButton(WorkAction action, int param)
	{
		this.action = action;
		this.param = param;
	}

	public override bool Action(ActionContext context)
	{
		if (Building.VERBOSE_FORCE_REMOVAL) Building.SPrint(context.building, $"[Action] Action {action} on {context.building?.name}");
		return Logic.TryPerform(true, context);
	}
	
	public override string TooltipText => Logic.TooltipText;
	public override string TooltipText2 => Logic.TooltipText2;
	
	/// <summary>
	/// The building's currently chosen action is never shown as locked, whatever the logic reports.
	/// </summary>
	public override bool LockedCheck(bool pop = false)
	{
		if (SelectedCheck())
		{
			return false;
		}
		
		return Logic.IsLocked(pop);
	}

	public override bool ShowCheck()
	{
		return Logic.ShowOnSideAction;
	}

	public override bool SelectedCheck()
	{
		// With no building, for example a bare terrain target, nothing is ever selected.
		if (building == null) return false;
		
		return action == building.ActionChoice.action;
	}
}
