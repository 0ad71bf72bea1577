using System.Collections;

// Stands still, idle, until interrupted or its duration ends.
public class IdleMovement : MovementBehaviour
{
	public override void LoadDefaults()
	{
		canInterruptTalk = true;
		canInterruptMove = true;
		animChoice = AnimChoice.Idle;
		speedChoice = PipSpeedChoice.Pause;
	}

	protected override IEnumerator IN_PlayCO(MovementBehaviourContext _context)
	{
		yield return In_WaitForeverCO();
	}
}
