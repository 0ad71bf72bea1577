using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

public class WanderElderMovement : WanderMovement
{

	// Moves around in the village, but are not moving away besides to go inside buildings if they're incomplete.
	protected override IEnumerator IN_PlayCO(MovementBehaviourContext _context)
	{
		_context.creature.ExitBuilding();
		while (true)
		{
			if(_context.creature.CannotWalk())
			{
				yield return null;
			}
			else if(Game.I.IsPassNightTime())
			{
				// Elder has no home and wander away from everyone.
				_context.creature.SetAnimation(AnimChoice.Walk);

				if(CRandom.I.FloatCosmetic() < 0.15f)
				{
					yield return In_WaitCO(1f);
				}
				else
				{
					yield return IN_GoToRandomWalkableDirectionCO(_context);
				}
			}
			else
			{
				// Go build stuff if they're non-never used.
				List<Building> wipBuildings = new List<Building>(Game.I.buildingsHandler.AllBuildings().Where(x => x.IsState(BuildingState.WIP)));
				if(wipBuildings.Count > 0)
				{
					_context.creature.SetAnimation(AnimChoice.Walk);
					Building building = wipBuildings.ChooseOne();
					yield return IN_TravelToWipOfBuildingCO(_context, building);
					// And work somehow. Right now, we just wait a bit and play the "NEVER" animation
					_context.creature.SetAnimation(AnimChoice.Yell);
					_context.creature.LookLeft();
					yield return In_WaitCO(1f);
				}
				else
				{
					_context.creature.SetAnimation(AnimChoice.Walk);
					// Elder has no home and wander away from everyone.
					if(CRandom.I.FloatCosmetic() < 0.15f)
					{
						yield return In_WaitCO(1f);
					}
					else
					{
						yield return IN_GoToRandomWalkableDirectionCO(_context);
					}
				}
			}

		}
	}

}
