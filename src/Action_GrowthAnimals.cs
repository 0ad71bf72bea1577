/*
 * Handles procreation in animal dwellings. SupportsAction offers it only when animals do not
 * procreate by themselves and the dwelling is built and has room. CouldPerform requires
 * N_FOR_PROCREATION usable creatures, and _TryPerform occupies that many with this action.
 * Rollback and completion free every creature occupied with it, and completion first calls
 * Complete_Growth.
 */
using System.Collections.Generic;

public class Action_GrowthAnimals : ActionLogic
{
	/// <summary>
	/// Number of creatures needed, and also the number occupied in _TryPerform.
	/// </summary>
	public static int N_FOR_PROCREATION = 2;

	private BuildingDwelling Dwelling => building as BuildingDwelling;

	public override ActionCost Cost(bool withAdditionalCosts = true)
	{
		// Charges the building's first input resource, in the amount given by the definition's
		// default cost.
		Resource research = Resource.CreateSingle(building.GetInputResource(0).type);
		research.SetMax(Definition.DefaultCost.Resources[0].max);
		ActionCost actionCost = new ActionCost
		{
			Turns = Definition.DefaultCost.Turns,
			Resources = new System.Collections.Generic.List<Resource> { research }
		};
		if (Dwelling.IsClassBuilding() && Dwelling.definition.Class.trainingCost.Resources.Count > 0)
		{
			Resource promotionCost = Resource.CreateSingle(Dwelling.definition.Class.trainingCost.Resources[0].type);
			actionCost.Resources.Add(promotionCost);
		}
		return actionCost;
	}

	public override bool SupportsAction(bool pop = false)
	{
		// When animals procreate by themselves, the manual action is never offered.
		if (BuildingDwelling.ANIMALS_AUTO_PROCREATE)
		{
			return false;
		}
		if (!base.SupportsAction(pop))
		{
			return false;
		}
		if (!building.IsBuilt)
		{
			return false;
		}
		if (!building.definition.IsAnimalDwelling())
		{
			return false;
		}
		if (!Dwelling.HasSpaceForAdditionalCreatures())
		{
			return false;
		}
		return true;
	}

	public override bool CouldPerform(bool pop = false)
	{
		if (!base.CouldPerform(pop))
		{
			return false;
		}
		if (!Dwelling.CanPerform_Growth(pop))
		{
			return false;
		}
		if (Dwelling.NDwellers < N_FOR_PROCREATION)
		{
			if (pop)
			{
				EH.I.Pop("need_animals_2");
			}
			return false;
		}
		// NDwellers counts every dweller, but some may be busy; for example, 2 dwellers with one
		// occupied give 1 usable creature, which fails this check.
		if (Dwelling.GetUsableCreatures().Count < N_FOR_PROCREATION)
		{
			if (pop)
			{
				EH.I.Pop("need_animals_2");
			}
			return false;
		}
		if (!Dwelling.IsInNeedOfAction_Growth(pop))
		{
			return false;
		}
		return true;
	}

	public override bool _TryPerform(bool pop = false)
	{
		if (!Dwelling.CanPerform_Growth(pop))
		{
			return false;
		}
		// Indexes the first N_FOR_PROCREATION creatures, relying on CouldPerform having found at
		// least that many usable ones.
		List<Creature> creatures = Dwelling.GetUsableCreatures();
		for (int i = 0; i < N_FOR_PROCREATION; i++)
		{
			Game.I.creaturesHandler.OccupyCreature(creatures[i], Action);
		}
		return true;
	}

	public override void Rollback()
	{
		// Creatures are freed before the base rollback, so none stays occupied with a cancelled
		// action.
		Dwelling.FreeAllCreaturesOccupiedWith(Action);
		base.Rollback();
	}

	protected override void _CompletePerform(Building b)
	{
		(b as BuildingDwelling).Complete_Growth();
		(b as BuildingDwelling).FreeAllCreaturesOccupiedWith(Action);
	}
}
