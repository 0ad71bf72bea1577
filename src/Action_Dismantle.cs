// Taking a built building down: its stages go back to none, the dismantling resources come back, the place is freed.
public class Action_Dismantle : ActionLogic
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
		if (Config.IN_TUTORIAL_SCENE)
		{
			return false;
		}
		return building.IsBuilt;
	}

	public override bool _TryPerform(bool pop = false)
	{
		return true;
	}

	protected override void _StartPerform()
	{
		building.Action_Dismantle();
	}

	public override void Rollback()
	{
		base.Rollback();
		building.SetTargetBuildingStage(building.CurrentBuildingStage);
	}

	protected override void _CompletePerform(Building b)
	{
		b.terrain.ClearBuilding();
	}
}
