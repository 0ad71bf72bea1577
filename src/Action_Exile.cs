/*
 * Picks a random pip of the village that is alive, free, not an elder, not a VIP and not placed
 * inside a building, and marks it occupied. The building's first worker drags it to the building,
 * and on completion it vanishes from the game. Rolling back passes the chosen target to
 * FreeCreature.
 */
using System.Collections;
using System.Collections.Generic;

// A worker leads a pip of the village to the building, from where he leaves the village for good.
public class Action_Exile : CustomActionLogic
{
	public override bool _TryPerform(bool pop = false)
	{
		List<Creature> targets = Game.I.creaturesHandler.GetAllCreatures().LWhere((Creature c) => c.definition.isPip && c.IsAlive && c.InVillage && c._isFree && !c.IsElder && !(c as Pipo).IsVip && !c.HasPlacedInsideBuilding);
		if (EH.If(targets.Count == 0, "notarget", pop))
		{
			return false;
		}
		Creature target = targets.ChooseOne();
		building.targetCreatures.Clear();
		building.targetCreatures.Add(target);
		target.SetOccupied(WorkAction.Exile);
		return true;
	}

	/// <summary>
	/// Both creatures are read at index 0, so this needs a worker and a chosen target.
	/// </summary>
	public override List<Creature> WorkerAndTargetCreatures => new List<Creature> { building.workerPips[0], building.targetCreatures[0] };

	protected override void _StartPerform()
	{
		base._StartPerform();
		building.workerPips[0].SetAnimation(AnimChoice.Work);
	}

	protected override IEnumerator CustomCompletionActionCO(Building b)
	{
		Worker worker = b.workerPips[0];
		yield return b.DragCreatureHere(worker, b.targetCreatures[0], WorkAction.Exile);
		worker.SetAnimation(AnimChoice.Work);
	}

	public override void Rollback()
	{
		base.Rollback();
		if (building.targetCreatures.Count > 0)
		{
			Game.I.creaturesHandler.FreeCreature(building.targetCreatures[0]);
		}
	}

	protected override void _CompletePerform(Building b)
	{
		// Removed as a disappearance rather than a death: no corpse, no spirit, and a
		// pip_disappear notification.
		b.targetCreatures[0].Kill(false, NotificationType.pip_disappear, withCorpse: false, withSpirit: false, deathType: DeathType.Disappear);
	}
}
