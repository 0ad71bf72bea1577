/*
 * Makes a creature follow another creature chosen by cFilters, excluding itself. PrepareTargets
 * always reports whether any candidate exists, and it stores one randomly chosen target when
 * checkOnly is false. Selection is allowed only after such a target list has been stored, and play
 * follows that first target's transform within tolerancePx.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class TravelToCreatureMovement : MovementBehaviour
{
	public CreatureSelectionFilters cFilters;

	[Header("Custom Params")]
	public int tolerancePx;
	private List<Creature> targetCreatures;

	public override void LoadDefaults()
	{
		canInterruptTalk = false;
		canInterruptMove = false;
		animChoice = AnimChoice.Walk;
		speedChoice = PipSpeedChoice.Walk;
	}

	protected override bool PrepareTargets(Creature c, bool checkOnly)
	{
		List<Creature> allVisites = cFilters.GetFromAll().LWhere(cc=> cc != c);

		if(!checkOnly)
		{
			// The target is drawn from a fresh filter query rather than the list counted above.
			targetCreatures = new List<Creature>
			{
				cFilters.GetFromAll().LWhere(cc=> cc != c).ChooseOne()
			};
		}

		return allVisites.Count > 0;
	}

	protected override bool Internal_IsSelectableFor(Creature c)
	{
		return targetCreatures != null;
	}


	protected override IEnumerator IN_PlayCO(MovementBehaviourContext _context)
	{
		// Exposes the target to the creature's animation logic before moving.
		_context.creature.targetAnimCreatures = targetCreatures;
		_context.creature.ExitBuilding();
		yield return In_TravelFollowTransformCO(_context, targetCreatures[0].transform, false, ViewGrid.PixelToWorld(tolerancePx));
	}

}
