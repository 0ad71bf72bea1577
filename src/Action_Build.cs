using System.Collections.Generic;

// Building on a planned place (or again on ruins): it costs the definition's build cost over its building stages,
// and the pavement below too when it must be laid first. The stages advance each morning (Building.TryAdvanceActions).
public class Action_Build : ActionLogic
{
	public override ActionCost Cost(bool withAdditionalCosts = true)
	{
		BuildingDefinition def = building.definition;
		ActionCost c = new ActionCost { Resources = new List<Resource>(), Turns = def.MaxBuildingStages };
		def.buildCost.ForEach(r => c.Resources.Add(new Resource(r.type, r.max))); // the whole cost, to reserve and pay
		if (withAdditionalCosts && BuildingPlacementHandler.PAVEMENT_MERGE_BUILD && def.CanAutoBuildPavement && !def.buildableTrait.CanBuildOn_IgnorePavements(building.terrain))
		{
			BuildingDefinition pavementTask = def.buildableTrait.Task;
			if (pavementTask != null)
			{
				Resource.Merge(c.Resources, pavementTask.buildCost, c.Resources);
				c.Turns += pavementTask.MaxBuildingStages;
			}
		}
		return c;
	}

	public override bool SupportsAction(bool pop = false)
	{
		if (!base.SupportsAction(pop))
		{
			return false;
		}
		return building.IsRuined || !building.IsBuilt;
	}

	public override bool _TryPerform(bool pop = false)
	{
		return true;
	}

	// The turns are over: the last stages are laid now if the morning advances did not reach them
	protected override void _CompletePerform(Building b)
	{
		if (b.IsWip && b.CurrentBuildingStage < b.MaxBuildingStage)
		{
			b.ForceBuildingStage(b.MaxBuildingStage);
		}
	}
}
