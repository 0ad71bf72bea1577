/*
 * Leaves any building and runs towards targetTransform until within tolerance. The target is
 * assigned by code, not by defaults.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TravelTowardsTransformMovement : MovementBehaviour
{
	// Set by code
	public Transform targetTransform;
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
		yield return In_TravelTowardsTransformCO(_context, targetTransform, tolerance);
	}

}
