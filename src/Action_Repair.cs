/*
 * Handles repair of damaged buildings, or of ruined ones while CAN_REPAIR_DESTROYED_BUILDINGS is
 * set. It takes one turn, costs the definition's repairing resources unless a free-repairs global
 * trait applies, and removes the building's current damage on completion. Rollback returns the
 * building to its previous built or WIP state.
 */
using System.Collections.Generic;

public class Action_Repair : ActionLogic
{
	/// <summary>
	/// Left at its default false, ruined buildings can be neither supported nor repaired.
	/// </summary>
	public static bool CAN_REPAIR_DESTROYED_BUILDINGS;

	public override ActionCost Cost(bool withAdditionalCosts = true)
	{
		List<Resource> resources = building.definition.RepairingResources;
		if (GameElementDefinition.HasGlobalTrait<FreeRepairs_BuildingTrait>())
		{
			// The free-repairs trait swaps in an empty list rather than clearing the definition's
			// own list.
			resources = new List<Resource>();
		}
		return new ActionCost
		{
			Resources = resources,
			Turns = 1
		};
	}

	public override bool Important => false;

	public override bool SupportsAction(bool pop = false)
	{
		if (!base.SupportsAction(pop))
		{
			return false;
		}
		if (!building.IsBuilt)
		{
			// An unbuilt building passes only when ruined and the flag is set.
			if (!CAN_REPAIR_DESTROYED_BUILDINGS || !building.IsRuined)
			{
				return false;
			}
		}
		if (!CouldPerform(pop))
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
		if (Config.IN_TUTORIAL_SCENE)
		{
			return false;
		}
		// An undamaged building passes only when ruined and the flag is set.
		if (!building.IsDamaged)
		{
			if (!CAN_REPAIR_DESTROYED_BUILDINGS || !building.IsRuined)
			{
				return false;
			}
		}
		return true;
	}

	public override bool _TryPerform(bool pop = false)
	{
		return true;
	}

	protected override void _StartPerform()
	{
	}

	public override void Rollback()
	{
		base.Rollback();
		building.SetStateToPreviousBuiltOrWIP();
	}

	protected override void _CompletePerform(Building b)
	{
		// Cures the whole CurrentDamage of b, applying it to the building field.
		building.CureDamage(b.CurrentDamage);
	}
}
