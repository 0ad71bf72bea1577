using System.Collections;

// Walks back home and enters it (a homeless creature has nowhere to go).
public class TravelBackHomeMovement : MovementBehaviour
{
	public override void LoadDefaults()
	{
		canInterruptTalk = true;
		canInterruptMove = false;
		animChoice = AnimChoice.Walk;
		speedChoice = PipSpeedChoice.Walk;
	}

	protected override IEnumerator IN_PlayCO(MovementBehaviourContext _context)
	{
		if (_context.creature.homeBuilding == null)
		{
			yield break;
		}
		yield return IN_GoInsideCO(_context, _context.creature.homeBuilding);
	}
}
