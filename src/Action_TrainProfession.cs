/// <summary>
/// Handles profession training in a built professional building: a non-VIP, non-professional pip of
/// the job's class trains there and gets the building's job on completion. Training cannot be
/// stopped or paused once it starts.
/// </summary>
public class Action_TrainProfession : ActionLogic
{
	/// <summary>
	/// Instance field; when set to false, task buildings refuse training.
	/// </summary>
	public bool ALLOW_TRAINING_IN_TASKS = true;

	public override GameElementDefinition GED => Job;

	public JobDefinition Job => building.definition.jobDefinition;

	public override ActionCost Cost(bool withAdditionalCosts = true)
	{
		ActionCost res = new ActionCost
		{
			Resources = Job.trainingCost.Resources,
			Turns = Job.trainingCost.Turns
		};
		// Subtracts the global train-time trait value, so a 5-turn training with a value of 2
		// takes 3 turns.
		res.Turns = res.Turns - GTH.ValueFromGlobalTrait<TrainTime_BuildingTrait>();
		return res;
	}

	public override bool CanPipPerformActionInBuilding(Pipo pipo)
	{
		return !pipo.IsVip && pipo.IsNotProfessional && pipo.MatchesClass(Job.ClassDefinition);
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
		if (!building.CanUseForActions)
		{
			return false;
		}
		if (!ALLOW_TRAINING_IN_TASKS && building.definition.IsTask())
		{
			return false;
		}
		if (!building.IsProfessionalBuilding())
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
		// Training needs an empty building, so only one pip trains at a time.
		if (building.HasWorkers())
		{
			return false;
		}
		return true;
	}

	public override bool _TryPerform(bool pop = false)
	{
		return true;
	}

	protected override void _CompletePerform(Building b)
	{
		// Only the first worker receives the job; nothing happens without workers.
		if (b.workerPips.Count > 0)
		{
			(b.workerPips[0] as Pipo).SetJob(Job, false, false);
		}
	}

	public override bool CanRollbackMidAction => false;

	public override bool CanPauseMidAction => false;

	public override string NoRollbackReason => "cannot_stop_training";
}
