/// <summary>
/// Handles rebuilding, a build action shown as a side action only for ruined buildings while
/// CAN_REBUILD_DESTROYED_BUILDINGS is set, and not supported for planted definitions.
/// </summary>
public class Action_Rebuild : Action_Build
{
	public static bool CAN_REBUILD_DESTROYED_BUILDINGS = true;

	public override bool ShownAmongSideActions
	{
		get
		{
			if (ObjectUtils.IsNull(building))
			{
				return false;
			}
			if (CAN_REBUILD_DESTROYED_BUILDINGS && building.IsRuined)
			{
				return true;
			}
			return false;
		}
	}

	public override bool SupportsAction(bool pop = false)
	{
		if (!base.SupportsAction(pop))
		{
			return false;
		}
		// Planted definitions use planting instead, so rebuilding is refused for them.
		if (building.definition.IsPlanted)
		{
			return false;
		}
		return true;
	}
}
