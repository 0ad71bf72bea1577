/// <summary>
/// Handles a terrain task that is offered only when the current elder is China and the tutorial
/// scene is not active. It costs the action building definition's build resources and one turn per
/// building stage. Starting and rolling back report to CheckTaskCompletion, and completion applies
/// the task effect to the building's terrain.
/// </summary>
public class Action_MoveTerrain : ActionLogic
{
	/// <summary>
	/// Mid-action rollback is allowed only when actions cannot be paused.
	/// </summary>
	public override bool CanRollbackMidAction => !ALLOW_PAUSING_ACTIONS;

	public override bool UseGenericActionKey => true;

	public override ActionCost Cost(bool withAdditionalCosts = true)
	{
		return new ActionCost
		{
			Resources = building.actionBuildingDef.buildCost,
			Turns = building.actionBuildingDef.MaxBuildingStages
		};
	}

	public override bool SupportsAction(bool pop = false)
	{
		if (!base.SupportsAction(pop))
		{
			return false;
		}
		// SupportsAction also runs CouldPerform, so the tutorial check covers both.
		if (!CouldPerform(pop))
		{
			return false;
		}
		if (!Game.I.elderDefinitionHandler.IsCurrent(ElderID.China))
		{
			return false;
		}
		return true;
	}

	public override bool CouldPerform(bool pop = false)
	{
		if (!base.CouldPerform(pop))
		{
			return false;
		}
		if (Config.IN_TUTORIAL_SCENE)
		{
			return false;
		}
		return true;
	}

	public override bool _TryPerform(bool pop = false)
	{
		return true;
	}

	protected override void _StartPerform()
	{
		// Started: true reports that the task began; Rollback reports false after the base
		// rollback.
		building.CheckTaskCompletion(started: true, building.actionBuildingDef);
	}

	public override void Rollback()
	{
		base.Rollback();
		building.CheckTaskCompletion(started: false, building.actionBuildingDef);
	}

	protected override void _CompletePerform(Building b)
	{
		BuildingTask.ApplyTaskEffect(b.actionBuildingDef, b, b.terrain);
	}

	public override bool CanPipPerformActionInBuilding(Pipo pipo)
	{
		// Professional tasks hand eligibility to the definition's CanWorkHere only while
		// TASKS_MAY_REQUIRE_PROFESSIONALS is set.
		if (Building.TASKS_MAY_REQUIRE_PROFESSIONALS && building.actionBuildingDef.IsTask() && building.actionBuildingDef.IsProfessional)
		{
			return building.actionBuildingDef.CanWorkHere(pipo);
		}
		return base.CanPipPerformActionInBuilding(pipo);
	}
}
