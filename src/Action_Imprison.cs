/*
 * Handles imprisonment, in which a worker takes a random free pip from the village into this
 * building. _TryPerform picks the target and stores it as the only entry in targetCreatures.
 * _StartPerform plays the work animation. The completion coroutine drags the target inside, and
 * _CompletePerform then gives it a special state and an angry animation. Each later step reads
 * targetCreatures[0] and workerPips[0], so it depends on _TryPerform having succeeded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Action_Imprison : CustomActionLogic
{
	public WorkAction WorkAction => WorkAction.Imprison;

	public override bool CanPipPerformActionInBuilding(Pipo pipo)
	{
		return building.CanWorkHere(pipo);
	}

	public override bool _TryPerform(bool pop = false)
	{
		// Stops before choosing a target when the building cannot hold another placed creature.
		if (!building.HasSpaceForPlacedInside)
		{
			if (pop)
			{
				EH.I.Pop("nospace");
			}
			return false;
		}
		// A candidate is a free pip in the village that is not placed inside a building, is not
		// already occupied with imprisonment and does not have the job that performs this action.
		List<Creature> targetables = Game.I.creaturesHandler.GetAllCreatures().LWhere((Creature c) => c.definition.isPip && c.InVillage && !c.HasPlacedInsideBuilding && c.saveData.occupyAction != WorkAction && c._isFree && (c as Pipo).jobDefinition != Definition.PerformingJob);
		if (targetables.Count == 0)
		{
			if (pop)
			{
				EH.I.Pop("notarget");
			}
			return false;
		}
		// The target is picked at random; clearing the list first keeps it at index 0 for the
		// later steps.
		Creature c2 = targetables.ChooseOne();
		building.targetCreatures.Clear();
		building.targetCreatures.Add(c2);
		c2.SetOccupied(WorkAction);
        Cat.Debug.LogError($"{WorkAction} -  _TryPerform on {building.name} target creature is {c2.name}", building.gameObject);

        return true;
	}

	protected override IEnumerator CustomCompletionActionCO(Building b)
	{
		// Dragging has to finish before the creature is placed inside and its occupyAction is
		// reset to NONE.
		Creature targetCreature = b.targetCreatures[0];
		Worker worker = b.workerPips[0];
		yield return b.DragCreatureHere(worker, targetCreature, WorkAction);
		b.AddPlacedInside(targetCreature);
		targetCreature.saveData.occupyAction = WorkAction.NONE;
		worker.SetAnimation(AnimChoice.Work);
        Cat.Debug.LogError($"{WorkAction} - CustomCompletionActionCO target creature is {targetCreature.name} inside building {b.name}", b.gameObject);
    }

	public override List<Creature> WorkerAndTargetCreatures
	{
		get
		{
			// The worker always comes first, followed by any targets.
			List<Creature> list = new List<Creature> { building.workerPips[0] };
			list.AddRange(building.targetCreatures);
			return list;
		}
	}

	protected override void _StartPerform()
	{
		base._StartPerform();
		Worker worker = building.workerPips[0];
		worker.SetAnimation(AnimChoice.Work);
        Cat.Debug.LogError($"{WorkAction} - _StartPerform by {worker.name}", worker.gameObject);
    }

	protected override void _CompletePerform(Building b)
	{
		Creature deadCreature = building.targetCreatures[0];
		// Special state 51 is applied as given, and the animation call passes its flags as shown.
		deadCreature.AddSpecialState(51);
		deadCreature.SetAnimation(AnimChoice.Angry, true, 0, true);
		Cat.Debug.LogError($"{WorkAction} - _CompletePerform by {building.workerPips[0].name} dead creature is " + deadCreature.name);
	}

	public override void Rollback()
	{
		base.Rollback();
		// The guard covers a rollback before _TryPerform chose a target; only occupyAction is
		// reset.
		if (building.targetCreatures.Count > 0)
		{
			Creature deadCreature = building.targetCreatures[0];
			deadCreature.saveData.occupyAction = WorkAction.NONE;
            Cat.Debug.LogError($"{WorkAction} - - Rollback dead creature is " + deadCreature.name);
		}
	}
}
