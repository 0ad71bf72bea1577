using UnityEngine;
using System.Collections;

public class WanderInsideHomeMovement : WanderMovement
{
	// Move around before sleeping.
	protected override IEnumerator IN_PlayCO(MovementBehaviourContext _context)
	{
		_context.creature.ExitBuilding();
		float wander_size_x = 0.371875f;
		float wander_size_y = 0.2734375f;

		// We end up homeless sometimes, so there's a check in case he is homeless.
		while (true)
		{
			if(_context.creature.CannotWalk())
			{
				yield return null;
			}
			else if(_context.creature.IsHomeless())
			{
				_context.creature.SetAnimation(AnimChoice.Walk);
				yield return IN_GoToRandomWalkableDirectionCO(_context);
			}
			else
			{
				if(CRandom.I.FloatCosmetic() > 0.4f)
				{
					_context.creature.SetAnimation(AnimChoice.Idle);
					_context.creature.TriggerVoiceSFX();
					yield return new WaitForSeconds(1.0f);
				}
				else
				{
					// Go via walk mode since we are inside the building.
					_context.creature.SetAnimation(AnimChoice.Walk);
					Vector3 target = _context.creature.homeBuilding.transform.position + new Vector3((CRandom.I.FloatCosmetic()*1-0.5f)*wander_size_x, (CRandom.I.FloatCosmetic()*1-0.5f)*wander_size_y, 0);
					yield return IN_FinalGoTowardsPointCO(_context, target);
				}
				yield return null;
			}
		}
	}

}
