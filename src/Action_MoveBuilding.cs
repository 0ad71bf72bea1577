/// <summary>
/// Handles an action that a pip with the definition's performing job carries out; CouldPerform adds
/// no checks beyond the base class, and completion calls FinalDestroy on the building.
/// </summary>
public class Action_MoveBuilding : ActionLogic
{
	public override bool CanPipPerformActionInBuilding(Pipo pipo)
	{
		return pipo.MatchesJob(Definition.PerformingJob);
	}

	public override bool SupportsAction(bool pop = false)
	{
		return false;
	}

	public override bool CouldPerform(bool pop = false)
	{
		if (!base.CouldPerform(pop))
		{
			return false;
		}
		return true;
	}

	public override bool _TryPerform(bool pop = false)
	{
		return true;
	}

	protected override void _CompletePerform(Building b)
	{
		// Destroys the building passed in, not the building field.
		b.FinalDestroy();
	}
}
