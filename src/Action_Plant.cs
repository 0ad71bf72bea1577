/// <summary>
/// Handles planting, a build action that is supported only for planted definitions. It is listed
/// among side actions only for an existing building that is neither WIP nor built, is not in the
/// off-season state and is known through research. It is also hidden when the first and third
/// outputs of CheckSeasonalState are both true.
/// </summary>
public class Action_Plant : Action_Build
{
	/// <summary>
	/// While the building is WIP the planting can be neither rolled back nor paused.
	/// </summary>
	public override bool CanRollbackMidAction => !building.IsWip;

	public override bool CanPauseMidAction => !building.IsWip;

	public override bool ShownAmongSideActions
	{
		get
		{
			if (ObjectUtils.IsNull(building))
			{
				return false;
			}
			if (building.IsWip)
			{
				return false;
			}
			if (building.IsBuilt)
			{
				return false;
			}
			if (building.HasSpecialState(Game.I.specialStatesHandler.OffSeasonBSS))
			{
				return false;
			}
			if (!Game.I.researchHandler.HasKnowledgeOf(building.definition))
			{
				return false;
			}
			// Only df and dn decide here; inSeason is unused.
			building.CheckSeasonalState(out var df, out var inSeason, out var dn);
			if (df && dn)
			{
				return false;
			}
			return true;
		}
	}

	public override bool SupportsAction(bool pop = false)
	{
		if (!base.SupportsAction(pop))
		{
			return false;
		}
		if (!building.definition.IsPlanted)
		{
			return false;
		}
		return true;
	}
}
