/*
 * Handles luring a wild creature into an animal dwelling to tame it. Cost charges food: the food
 * already reserved while the action is assigned, or else the first affordable food among those
 * expanded from the creature's eaten food. _StartPerform occupies the lure target and sends it in
 * front of the building. Rollback frees the dwelling's CurrentLureTarget, while completion tames
 * that target and homes it there. Both then send the creature on a new free course and clear
 * CurrentLureTarget.
 */
using System;
using System.Collections.Generic;

public class Action_LureCreature : ActionLogic
{
	private BuildingDwelling Dwelling => building as BuildingDwelling;

	public override ActionCost Cost(bool withAdditionalCosts = true)
	{
		int amount = Definition.DefaultCost.Resources[0].max;
		// The default is the eaten food of the spawned creature definition, and it is kept if
		// nothing else qualifies.
		ResourceType creatureFood = Dwelling.definition.spawnedCreatureDefinition.EatenFood;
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
			// A default WorkResList has null Resources, so an unmatched search keeps the default
			// food.
			if (workRes.Resources != null)
			{
				creatureFood = workRes.Resources[0].type;
			}
		}
		else
		{
			List<ResourceType> list = new List<ResourceType>();
			list.Add(creatureFood);
			// Expands the single eaten food into a list of candidates, which are tried in order;
			// the first unlocked, creature-allowed and affordable one is charged.
			ResourceType.ExpandResources(list);
			for (int i = 0; i < list.Count; i++)
			{
				ResourceType food = list[i];
				if (food.IsUnlocked() && !food.DisabledAsFood_Creatures && Game.I.resourcesHandler.CanPayFor(food, amount))
				{
					creatureFood = food;
					break;
				}
			}
		}
		Resource res = Resource.CreateSingle(creatureFood);
		res.SetMax(Definition.DefaultCost.Resources[0].max);
		return new ActionCost
		{
			Turns = Definition.DefaultCost.Turns,
			Resources = new System.Collections.Generic.List<Resource> { res }
		};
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
		if (!building.definition.IsAnimalDwelling())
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
		if (!building.IsBuilt)
		{
			return false;
		}
		if (!building.definition.IsAnimalDwelling())
		{
			return false;
		}
		if (!Dwelling.HasSpaceOnly(pop))
		{
			return false;
		}
		// Dwellings that spawn children automatically never offer luring.
		if (Dwelling.definition.autoSpawnsChildren)
		{
			return false;
		}
		// EH.If shows "no_lure_target" when pop is set and the condition holds, so a missing
		// target both blocks the action and tells the player why.
		if (EH.If(Dwelling.GetLureTarget() == null, "no_lure_target", pop))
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

	protected override void _StartPerform()
	{
		// The target is occupied before it travels, so other actions do not claim it on its way.
		Creature lureTarget = Dwelling.GetLureTarget();
		Game.I.creaturesHandler.OccupyCreature(lureTarget, Action);
		lureTarget.SpeakShortRandom();
		lureTarget.Do_TravelInFrontOfBuilding(Dwelling);
		base._StartPerform();
	}

	public override void Rollback()
	{
		base.Rollback();
		// Works on CurrentLureTarget rather than calling GetLureTarget again.
		Creature lureTarget = Dwelling.CurrentLureTarget;
		Game.I.creaturesHandler.FreeCreature(lureTarget);
		lureTarget.PerformNewFreeCourse();
		Dwelling.CurrentLureTarget = null;
	}

	protected override void _CompletePerform(Building b)
	{
		BuildingDwelling buildingDwelling = b as BuildingDwelling;
		Creature lureTarget = buildingDwelling.CurrentLureTarget;
		// The creature is tamed before SetAsHomeFor registers it with the dwelling.
		lureTarget.Tame();
		Cat.Debug.LogError("Set as home " + buildingDwelling?.ToString() + " for " + lureTarget.name, lureTarget.gameObject);
		buildingDwelling.SetAsHomeFor(lureTarget);
		lureTarget.PerformNewFreeCourse();
		buildingDwelling.CurrentLureTarget = null;
	}
}
