/*
 * Leaves any building and takes one walk in a random walkable direction; talk can interrupt it but
 * moves cannot.
 */
using UnityEngine;
using System.Collections;

public class RandomWanderMovement : MovementBehaviour
{
	public override void LoadDefaults()
	{
		canInterruptTalk = true;
		canInterruptMove = false;
		speedChoice = PipSpeedChoice.Walk;
		animChoice = AnimChoice.Walk;
	}

	protected override IEnumerator IN_PlayCO(MovementBehaviourContext _context)
	{
		_context.creature.ExitBuilding();
		yield return IN_GoToRandomWalkableDirectionCO(_context);
	}
}
