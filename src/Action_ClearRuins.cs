// Clearing the ruins of a building: what can be taken from them comes back, the place is freed.
public class Action_ClearRuins : ActionLogic
{
	public override bool IsGainAction => true;

	public override ActionCost Cost(bool withAdditionalCosts = true)
	{
		return building.definition.DismantlingCost;
	}

	public override bool SupportsAction(bool pop = false)
	{
		if (!base.SupportsAction(pop))
		{
			return false;
		}
		return building.IsRuined;
	}

	public override bool _TryPerform(bool pop = false)
	{
		return true;
	}

	protected override void _CompletePerform(Building b)
	{
		b.terrain.ClearBuilding();
	}
}
