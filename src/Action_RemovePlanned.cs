/// <summary>
/// Handles a free, zero-turn action that can run alongside other actions and calls
/// RestoreFromPlanned as soon as it starts; completion does nothing.
/// </summary>
public class Action_RemovePlanned : ActionLogic
{
	public override bool AvailableEvenWithOtherActions => true;

	public override ActionCost Cost(bool withAdditionalCosts = true)
	{
		return new ActionCost
		{
			Turns = 0,
			Resources = new System.Collections.Generic.List<Resource>()
		};
	}

	public override bool SupportsAction(bool pop = false)
	{
		if (!base.SupportsAction(pop))
		{
			return false;
		}
		if (Config.IN_TUTORIAL_SCENE)
		{
			return false;
		}
		// Outside the Planned state the action is supported only when the definition is a task.
		if (!building.IsState(BuildingState.Planned))
		{
			return building.definition.IsTask();
		}
		return true;
	}

	public override bool _TryPerform(bool pop = false)
	{
		return true;
	}

	protected override void _StartPerform()
	{
		building.RestoreFromPlanned();
	}

	protected override void _CompletePerform(Building b)
	{
	}
}
