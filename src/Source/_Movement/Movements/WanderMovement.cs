/*
 * Loops forever, leaving any building first. When canPause is set and a random draw exceeds 0.25,
 * the creature idles for one second. Otherwise it walks once in a random walkable direction.
 * Frames where it cannot walk are skipped.
 */
using UnityEngine;
using System.Collections;

public class WanderMovement : MovementBehaviour
{
	public bool canPause = true;

	public override void LoadDefaults()
	{
		canInterruptTalk = true;
		canInterruptMove = true;
		animChoice = AnimChoice.Walk;
		speedChoice = PipSpeedChoice.Walk;
	}

	protected override IEnumerator IN_PlayCO(MovementBehaviourContext _context)
	{
		_context.creature.ExitBuilding();
		while (true)
		{
			if(_context.creature.CannotWalk())
			{
				yield return null;
			}
			else if(canPause && CRandom.I.FloatCosmetic() > 0.25f)
			{
				_context.creature.SetAnimation(AnimChoice.Idle);
				yield return In_WaitCO(1.0f);
				continue;
			}
			else
			{
				_context.creature.SetAnimation(AnimChoice.Walk);
				yield return IN_GoToRandomWalkableDirectionCO(_context);
			}
		}
	}

}
