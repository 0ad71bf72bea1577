using System.Collections;
using System.Collections.Generic;

// A worker drags a corpse of the village (a pip that died, not one gone without a trace) into the building, where it
// is buried.
public class Action_CorpseBury : CustomActionLogic
{
	public override bool _TryPerform(bool pop = false)
	{
		List<Creature> corpses = Game.I.creaturesHandler.GetAllCreatures().LWhere((Creature c) => c.definition.IsWorker() && c.InVillage && c.IsDead(DeathType.Death) && !c.HasPlacedInsideBuilding);
		if (EH.If(corpses.Count == 0, "notarget", pop))
		{
			return false;
		}
		building.targetCreatures.Clear();
		building.targetCreatures.Add(corpses.ChooseOne());
		return true;
	}

	public override List<Creature> WorkerAndTargetCreatures => new List<Creature> { building.workerPips[0], building.targetCreatures[0] };

	protected override void _StartPerform()
	{
		base._StartPerform();
		building.workerPips[0].SetAnimation(AnimChoice.Work);
	}

	protected override IEnumerator CustomCompletionActionCO(Building b)
	{
		Worker worker = b.workerPips[0];
		yield return b.DragCreatureHere(worker, b.targetCreatures[0], WorkAction.CorpseBury);
		worker.SetAnimation(AnimChoice.Work);
	}

	protected override void _CompletePerform(Building b)
	{
		b.targetCreatures[0].FinalDestroy();
	}
}
