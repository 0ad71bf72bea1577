/*
 * Handles petting in a dwelling: a worker who may work in the building pets the first usable
 * creature. _TryPerform needs a creature and either an activated building or a free handyman.
 * _StartPerform occupies the first usable creature and walks it to the building's front.
 * Completion and rollback free every creature occupied with this action.
 */
using System.Collections.Generic;
using UnityEngine;

public class Action_Pet : ActionLogic
{
	/// <summary>
	/// The creature definition exposed through GED.
	/// </summary>
	public CreatureDefinition CreatureDef;

	private BuildingDwelling Dwelling => building as BuildingDwelling;

	public override GameElementDefinition GED => CreatureDef;

	public override bool CanPipPerformActionInBuilding(Pipo pipo)
	{
		return building.CanWorkHere(pipo);
	}

	public override bool SupportsAction(bool pop = false)
	{
		base.SupportsAction(pop);
		return false;
	}

	public override bool CouldPerform(bool pop = false)
	{
		if (!base.CouldPerform(pop))
		{
			return false;
		}
		if (Config.IN_TUTORIAL_SCENE)
		{
			return false;
		}
		if (!MonoSingleton<MechanicsHandler>.I.HasUnlocked("Action_Pet"))
		{
			return false;
		}
		if (!building.IsBuilt)
		{
			return false;
		}
		if (Dwelling.GetUsableCreatures().Count < 1)
		{
			return false;
		}
		return true;
	}

	public override bool _TryPerform(bool pop = false)
	{
		// Only the first creature slot is checked; the "require_x" popup names the dwelling's
		// spawned creature.
		if (Dwelling.GetCreatures()[0] == null)
		{
			if (pop)
			{
				EH.I.Pop("require_x", Dwelling.definition.spawnedCreatureDefinition.GetPrettyName(false));
			}
			return false;
		}
		// Counts the free workable handymen; the action needs either an activated building or at
		// least one of them.
		int c = 0;
		var list = Game.I.pipsHandler.GetAllWorkableFreeHandymans();
		foreach (Pipo p in list)
		{
			c++;
		}
		if (!(building.Activated || c > 0))
		{
			if (pop)
			{
				EH.I.Pop_NoWorker(WorkAction.Pet, null, Definition.NeededWorkers_Actual(building));
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Pairs the first worker with the first usable creature, the same creature _StartPerform
	/// occupies.
	/// </summary>
	public override List<Creature> WorkerAndTargetCreatures => new List<Creature>
	{
		building.workerPips[0],
		Dwelling.GetUsableCreatures()[0]
	};

	protected override void _StartPerform()
	{
		base._StartPerform();
		// Shows the cures-special-state feedback on the building before the creature is sent over.
		building.feedback.SetStructure_CuresSpecialState();
		Creature c = Dwelling.GetUsableCreatures()[0];
		Game.I.creaturesHandler.OccupyCreature(c, Action);
		Vector3 startPos = building.GetMidFrontPosition();
		c.Do_TravelToPoint(startPos);
	}

	protected override void _CompletePerform(Building b)
	{
		(b as BuildingDwelling).FreeAllCreaturesOccupiedWith(Action);
	}

	public override void Rollback()
	{
		base.Rollback();
		Dwelling.FreeAllCreaturesOccupiedWith(Action);
	}
}
