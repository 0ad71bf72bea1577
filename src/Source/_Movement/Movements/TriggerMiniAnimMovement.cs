/*
 * Plays the AbstractMiniAnimation found on the same GameObject for the creature, waiting until it
 * finishes.
 */
using UnityEngine;
using System.Collections;

public class TriggerMiniAnimMovement : MovementBehaviour
{

	protected override IEnumerator IN_PlayCO(MovementBehaviourContext _context)
	{
		AbstractMiniAnimation miniAnim = GetComponent<AbstractMiniAnimation>();
		yield return miniAnim.TriggerCO(_context.creature);
	}

}
