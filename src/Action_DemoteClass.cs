// A pip of this class building's class goes back to having no class.
public class Action_DemoteClass : ActionLogic
{
	/// <summary>
	/// Replaces the base handyman check: only a pip of the building's own trainable class, and not
	/// a VIP, may take this action here.
	/// </summary>
	public override bool CanPipPerformActionInBuilding(Pipo pipo)
	{
		return !pipo.IsVip && pipo.ClassDefinition.Trainable && pipo.MatchesClass(building.definition.Class);
	}

	public override bool SupportsAction(bool pop = false)
	{
		if (!base.SupportsAction(pop))
		{
			return false;
		}
		if (!building.IsBuilt)
		{
			return false;
		}
		if (!building.IsClassBuilding())
		{
			return false;
		}
		return building.definition.Class.Trainable;
	}

	public override bool _TryPerform(bool pop = false)
	{
		return true;
	}

	protected override void _CompletePerform(Building b)
	{
		// Only the first worker loses his class; with no worker left, completion changes nothing.
		if (b.workerPips.Count > 0)
		{
			(b.workerPips[0] as Pipo).SetClass(null);
		}
	}
}
