using System.Collections;
using UnityEngine;

// Goes straight to a world point, without following the walkable waypoints.
public class DirectGoToPointMovement : MovementBehaviour
{
	public Vector3 pos;

	public override void LoadDefaults()
	{
		canInterruptTalk = false;
		canInterruptMove = false;
		animChoice = AnimChoice.Walk;
		speedChoice = PipSpeedChoice.Walk;
	}

	protected override IEnumerator IN_PlayCO(MovementBehaviourContext _context)
	{
		yield return In_DirectGoToPointCO(_context, pos);
	}
}
