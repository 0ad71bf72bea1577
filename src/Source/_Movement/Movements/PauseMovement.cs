using UnityEngine;
using System.Collections;

public class PauseMovement : MovementBehaviour
{
	public override void LoadDefaults()
	{
		canInterruptTalk = true;
		canInterruptMove = true;
		animChoice = AnimChoice.NONE; // Do not change anim or it will look like a void.
		speedChoice = PipSpeedChoice.Pause;
	}

	protected override IEnumerator IN_PlayCO(MovementBehaviourContext _context)
	{
		yield return In_WaitForeverCO();
	}

}
