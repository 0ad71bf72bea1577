/// <summary>
/// Handles class promotion in a trainable class dwelling. An eligible pip trains there for the
/// class's training cost and takes the building's class on completion. Training cannot be stopped
/// or paused once it starts.
/// </summary>
public class Action_PromoteClass : ActionLogic
{
	public override GameElementDefinition GED => Class;

	private ClassDefinition Class => building.definition.Class;

	public override ActionCost Cost(bool withAdditionalCosts = true)
	{
		return Class.trainingCost;
	}

	public override bool CanPipPerformActionInBuilding(Pipo pipo)
	{
		// VIPs and professionals are excluded, and the class must accept promotion from the pip's
		// current class.
		return !pipo.IsVip && pipo.IsNotProfessional && Class.CanBePromotedFrom(pipo.ClassDefinition);
	}

	public override bool SupportsAction(bool pop = false)
	{
		if (!base.SupportsAction(pop))
		{
			return false;
		}
		if (!building.definition.IsPipDwelling())
		{
			return false;
		}
		if (!building.CanUseForActions)
		{
			return false;
		}
		if (!building.IsClassBuilding())
		{
			return false;
		}
		if (!building.definition.Class.Trainable)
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
		// Needs room for one more creature and no current workers, so only one pip trains at a
		// time.
		if (!(building as BuildingDwelling).HasSpaceForAdditionalCreatures())
		{
			return false;
		}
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
		// Promotes only the first worker, passing the dwelling as its home; nothing happens if
		// there are no workers.
		if (b.workerPips.Count > 0)
		{
			(b.workerPips[0] as Pipo).SetClass(Class, b as BuildingDwelling);
		}
	}

	public override bool CanRollbackMidAction => false;

	public override bool CanPauseMidAction => false;

	/// <summary>
	/// Localisation key shown when the player tries to stop the training.
	/// </summary>
	public override string NoRollbackReason => "cannot_stop_training";
}
