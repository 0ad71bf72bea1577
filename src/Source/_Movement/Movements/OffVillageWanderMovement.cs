/*
 * Leaves any building, then walks towards a random tile the creature cannot reach, at walking
 * speed, and can be interrupted by talk.
 */
using UnityEngine;
using System.Collections;

public class OffVillageWanderMovement : MovementBehaviour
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
		// Go as far as he can.
		yield return IN_GoToRandomUnreachableTile(_context);
	}
}
