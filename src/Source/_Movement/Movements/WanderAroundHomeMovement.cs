using UnityEngine;
using System.Collections;

public class WanderAroundHomeMovement : MovementBehaviour
{
	public override void LoadDefaults()
	{
		canInterruptTalk = true;
		canInterruptMove = false;
		animChoice = AnimChoice.Walk;
		speedChoice = PipSpeedChoice.Walk;
	}

	// Move around before sleeping. Will reajust depending on home distance
	protected override IEnumerator IN_PlayCO(MovementBehaviourContext _context)
	{
		// We end up homeless sometimes, so there's a check in case he is homeless.
		while (true)
		{
			if(_context.creature.CannotWalk())
			{
				yield return null;
			}
			else
			{
				_context.creature.ExitBuilding();
				if(_context.creature.homeBuilding == null)
				{
					yield return null;
				}
				else if(CRandom.I.FloatCosmetic() > 0.4f)
				{
					_context.creature.SetAnimation(AnimChoice.Idle);
					yield return new WaitForSeconds(1.0f);
				}
				else
				{
					Vector3 target = _context.creature.tr.position;
					if(_context.creature.HasHome())
					{
						target = _context.creature.homeBuilding.tr.position;
					}
					_context.creature.SetAnimation(AnimChoice.Walk);
					yield return IN_GoToRandomReachableTileCloseTo(_context, MovementBehaviour.ToVillagePos(target));
				}
			}
		}

	}

}
