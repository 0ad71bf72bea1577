/*
 * Leaves any building, runs to worldPos within tolerance, optionally ignoring walkability, then
 * waits waitAtEndTime seconds if that is positive.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TravelToPointMovement : MovementBehaviour
{
	public Vector3 worldPos;
	public bool ignoreWalkability;
	public float waitAtEndTime; // << if not 0, then we stay at end of movement to wait
	public float tolerance;

	public override void LoadDefaults()
	{
		canInterruptTalk = false;
		canInterruptMove = false;
		animChoice = AnimChoice.Walk;
		speedChoice = PipSpeedChoice.Run;
	}

	protected override IEnumerator IN_PlayCO(MovementBehaviourContext _context)
	{
		_context.creature.ExitBuilding();
		yield return In_TravelToWorldPointCO(_context, worldPos, ignoreWalkability, tolerance);

		if(waitAtEndTime > 0)
		{
			yield return new WaitForSeconds(waitAtEndTime);
		}
	}

}
