/*
 * Handles a growth action in a pip dwelling: a pip of the dwelling's class performs it, and it
 * charges one food plus, in class buildings, the class training resource. Cost chooses the food in
 * one of two ways. While the action is assigned, outside pass-turn time and loading, it reuses the
 * food already recorded in the dwelling's spending lists. Otherwise it searches the dwelling's
 * resource exchanges for an affordable base food, then a middle food. SupportsAction checks the
 * mechanic, the building and the room left; CouldPerform and _TryPerform defer to the dwelling's
 * growth checks, and completion calls Complete_Growth.
 */
using System;

public class Action_Growth : ActionLogic
{
	private BuildingDwelling Dwelling => building as BuildingDwelling;

	public override bool CanPipPerformActionInBuilding(Pipo pipo)
	{
		return pipo.MatchesClass(Dwelling.definition.Class);
	}

	public override ActionCost Cost(bool withAdditionalCosts = true)
	{
		// The default cost's maximum is both the amount tested with CanPayFor and the amount set
		// on the charged food.
		int amount = Definition.DefaultCost.Resources[0].max;
		ResourceType classFoodPriority = Dwelling.definition.Class.EatenFood;
		// Once the action is assigned, the food already reserved for it is kept, so the cost does
		// not switch to another food mid-turn.
		if (!Game.I.IsAnyPassTurnTime() && IsAssigned && !Game.I.IsCurrentlyLoading)
		{
			Building.WorkResList workRes = default(Building.WorkResList);
			for (int x = 0; x < Dwelling.SpendingResLists.Count; x++)
			{
				Building.WorkResList r = Dwelling.SpendingResLists[x];
				if (r.WorkAction == Action)
				{
					workRes = r;
					break;
				}
			}
			// A default WorkResList has null Resources, so when no list matches this action the
			// class's EatenFood stays the charged food.
			if (workRes.Resources != null)
			{
				classFoodPriority = workRes.Resources[0].type;
			}
		}
		else
		{
			bool calculated = false;
			// Each exchange's first input is a candidate, in list order; the first base food that
			// is unlocked, allowed for pips and affordable wins.
			for (int i = 0; i < Dwelling.definition.resourceExchanges.Count; i++)
			{
				ResourceType food = Dwelling.definition.resourceExchanges[i].inputResources[0].type;
				if (food.GetClassTrait().IsBaseFood && food.IsUnlocked() && !food.DisabledAsFood_Pips && Game.I.resourcesHandler.CanPayFor(food, amount))
				{
					classFoodPriority = food;
					calculated = true;
					break;
				}
			}
			// Middle foods are tried only when no base food qualified; if neither qualifies, the
			// class's EatenFood is charged anyway.
			if (!calculated)
			{
				for (int j = 0; j < Dwelling.definition.resourceExchanges.Count; j++)
				{
					ResourceType food2 = Dwelling.definition.resourceExchanges[j].inputResources[0].type;
					if (food2.GetClassTrait().IsMiddleFood && food2.IsUnlocked() && !food2.DisabledAsFood_Pips && Game.I.resourcesHandler.CanPayFor(food2, amount))
					{
						classFoodPriority = food2;
						calculated = true;
						break;
					}
				}
			}
		}
		Resource res = Resource.CreateSingle(classFoodPriority);
		res.SetMax(Definition.DefaultCost.Resources[0].max);
		ActionCost actionCost = new ActionCost
		{
			Turns = Definition.DefaultCost.Turns,
			Resources = new System.Collections.Generic.List<Resource> { res }
		};
		// The training resource is added with whatever amount CreateSingle gives it, without a
		// SetMax call.
		if (Dwelling.IsClassBuilding() && Dwelling.definition.Class.trainingCost.Resources.Count > 0)
		{
			Resource promotionCost = Resource.CreateSingle(Dwelling.definition.Class.trainingCost.Resources[0].type);
			actionCost.Resources.Add(promotionCost);
		}
		return actionCost;
	}

	public override bool SupportsAction(bool pop = false)
	{
		if (!base.SupportsAction(pop))
		{
			return false;
		}
		if (!MonoSingleton<MechanicsHandler>.I.HasUnlocked("Action_Procreate"))
		{
			return false;
		}
		if (!building.IsBuilt)
		{
			return false;
		}
		if (!building.CanUseForActions)
		{
			return false;
		}
		if (!building.definition.IsPipDwelling())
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
		// The dwelling's growth checks take pop, so they can show their own message when they
		// fail.
		if (!Dwelling.CanPerform_Growth(pop))
		{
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
		return true;
	}

	protected override void _CompletePerform(Building b)
	{
		(b as BuildingDwelling).Complete_Growth();
	}
}
