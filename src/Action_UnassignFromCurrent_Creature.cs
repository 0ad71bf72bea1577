/// <summary>
/// Handles removing a pip from its current action; it applies only to non-VIP pips whose workAction
/// is not NONE, and completion calls CleanRemoveFromCurrentAction.
/// </summary>
public class Action_UnassignFromCurrent_Creature : ActionLogic
{
	public override bool SupportsAction(bool pop = false)
	{
		if (!base.SupportsAction(pop))
		{
			return false;
		}
		// Creatures that are not pips fail the cast and are refused.
		Pipo pipo = creature as Pipo;
		if (pipo is null)
		{
			return false;
		}
		if (pipo.IsVip)
		{
			return false;
		}
		if (pipo.workAction == WorkAction.NONE)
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
		(creature as Pipo).CleanRemoveFromCurrentAction();
	}
}
