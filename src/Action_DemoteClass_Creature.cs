// Done on a pip: he goes back to having no class (after the player confirms).
public class Action_DemoteClass_Creature : ActionLogic
{
	public override bool SupportsAction(bool pop = false)
	{
		if (!base.SupportsAction(pop))
		{
			return false;
		}
		Pipo pipo = creature as Pipo;
		if (pipo == null || pipo.IsDead() || pipo.IsVip)
		{
			return false;
		}
		return pipo.ClassDefinition.Trainable;
	}

	public override bool _TryPerform(bool pop = false)
	{
		return true;
	}

	protected override void _CompletePerform(Building b)
	{
		(creature as Pipo).TryDemoteClass();
	}
}
