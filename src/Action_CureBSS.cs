// Curing a building of one special state (one logic per state): it costs the state's removal cost.
public class Action_CureBSS : ActionLogic
{
	private readonly BuildingSpecialStateDefinition bssDef;

	public Action_CureBSS(BuildingSpecialStateDefinition bssDef)
	{
		this.bssDef = bssDef;
	}

	public override GameElementDefinition GED => bssDef;

	public override ActionCost Cost(bool withAdditionalCosts = true)
	{
		return bssDef.RemovalCost;
	}

	public override bool SupportsAction(bool pop = false)
	{
		if (!base.SupportsAction(pop))
		{
			return false;
		}
		if (!bssDef.CanBeCured)
		{
			return false;
		}
		return building.HasSpecialState(bssDef);
	}

	public override bool _TryPerform(bool pop = false)
	{
		return true;
	}

	protected override void _CompletePerform(Building b)
	{
		b.ClearSpecialState(bssDef);
	}
}
