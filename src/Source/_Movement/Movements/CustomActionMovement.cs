using System.Collections;

// Does what its caller asks (customAction) in a course, then stays in place for its duration, if any.
public class CustomActionMovement : MovementBehaviour
{
	public System.Action customAction;

	public override void LoadDefaults()
	{
		canInterruptTalk = false;
		canInterruptMove = false;
		animChoice = AnimChoice.NONE;
		speedChoice = PipSpeedChoice.Pause;
	}

	protected override IEnumerator IN_PlayCO(MovementBehaviourContext _context)
	{
		customAction?.Invoke();
		if (maxDuration > 0)
		{
			yield return In_WaitForeverCO();
		}
	}
}
