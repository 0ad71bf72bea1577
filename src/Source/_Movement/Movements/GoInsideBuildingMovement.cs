using System.Collections;

// Walks to the entrance of a building and enters it.
public class GoInsideBuildingMovement : MovementBehaviour
{
	public Building targetBuilding;

	public override void LoadDefaults()
	{
		canInterruptTalk = false;
		canInterruptMove = false;
		animChoice = AnimChoice.Walk;
		speedChoice = PipSpeedChoice.Walk;
	}

	protected override IEnumerator IN_PlayCO(MovementBehaviourContext _context)
	{
		yield return IN_GoInsideCO(_context, targetBuilding);
	}
}
