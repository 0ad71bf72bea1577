// A pip that lives elsewhere (or nowhere) moves into this dwelling.
public class Action_ChangeHome : ActionLogic
{
	private BuildingDwelling Dwelling => building as BuildingDwelling;

	public override bool CanPipPerformActionInBuilding(Pipo pipo)
	{
		return !pipo.IsVip && pipo.homeBuilding != Dwelling && Dwelling.CanHaveAsDweller(pipo);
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
		if (!building.definition.IsPipDwelling())
		{
			return false;
		}
		return Dwelling.HasSpaceForAdditionalCreatures();
	}

	public override bool _TryPerform(bool pop = false)
	{
		return true;
	}

	protected override void _CompletePerform(Building b)
	{
		BuildingDwelling newHome = b as BuildingDwelling;
		// Space is checked again at completion, since the dwelling may have filled while the
		// action's turns passed; then nothing happens.
		if (b.workerPips.Count == 0 || !newHome.HasSpaceForAdditionalCreatures())
		{
			return;
		}
		// Only the first worker moves in.
		Creature mover = b.workerPips[0];
		// A pip with a home leaves it through that old home; a homeless pip is simply given this
		// one.
		if (ObjectUtils.NotNull(mover.homeBuilding))
		{
			mover.homeBuilding.DirectlyMoveHome(mover, newHome);
		}
		else
		{
			newHome.SetAsHomeFor(mover);
		}
	}
}
