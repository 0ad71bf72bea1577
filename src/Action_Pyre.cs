/*
 * Handles a pyre. _TryPerform picks a random dead worker in the village, the completion coroutine
 * has the worker drag it here, and completion calls FinalDestroy on the body. The target is read
 * from targetCreatures[0] in every later step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Action_Pyre : CustomActionLogic
{
	public override bool CanPipPerformActionInBuilding(Pipo pipo)
	{
		return building.CanWorkHere(pipo);
	}

	public override bool _TryPerform(bool pop = false)
	{
		// A target must be a worker-type creature that is in the village, not alive and not placed
		// inside any building.
		List<Creature> targetables = Game.I.creaturesHandler.GetAllCreatures().LWhere((Creature c) => c.definition.IsWorker() && c.InVillage && !c.IsAlive && !c.HasPlacedInsideBuilding);
		if (targetables.Count == 0)
		{
			if (pop)
			{
				EH.I.Pop("notarget");
			}
			return false;
		}
		Creature c2 = targetables.ChooseOne();
		// Add appends without clearing, so index 0 stays the first stored target.
		building.targetCreatures.Add(c2);
		return true;
	}

	protected override IEnumerator CustomCompletionActionCO(Building b)
	{
		Creature targetCreature = building.targetCreatures[0];
		Worker worker = building.workerPips[0];
		// The work animation starts only after the drag coroutine ends.
		yield return building.DragCreatureHere(worker, targetCreature, WorkAction.Pyre);
		worker.SetAnimation(AnimChoice.Work);
	}

	public override List<Creature> WorkerAndTargetCreatures => new List<Creature>
	{
		building.workerPips[0], building.targetCreatures[0]
	};

	protected override void _StartPerform()
	{
		base._StartPerform();
		building.workerPips[0].SetAnimation(AnimChoice.Work);
	}

	protected override void _CompletePerform(Building b)
	{
		// Destroys the target, not the building.
		building.targetCreatures[0].FinalDestroy();
	}
}
