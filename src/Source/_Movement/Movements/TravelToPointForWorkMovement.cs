/*
 * Sends a Worker to a work spot next to a building. Any pending work target is completed first,
 * then the worker travels to pos, goes idle and faces the building. The worker then builds its
 * next work course and, if one results, replaces the current move with it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class TravelToPointForWorkMovement : MovementBehaviour
{
	// Custom Movement parameters.
	public Building building;
	public Vector3 pos;
	public bool ignoreWalkability;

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

		// For worker move, we terminate the previous work first.
		Worker worker = _context.creature as Worker;
		// The creature must be a Worker; the cast yields null otherwise.
		worker.ForceReachingTarget();

		_context.creature.TestSpeakShortRandom();

		// Travel is skipped only when the worker is already on the building's terrain and its work
		// action is Use.
		bool onSameTerrainAlready = _context.creature.CurrentTerrainBelow == building.terrain;

		if(worker.workAction != WorkAction.Use)
		{
			onSameTerrainAlready = false;
		}

		if(!onSameTerrainAlready)
		{
			yield return In_TravelToWorldPointCO(_context, pos, ignoreWalkability);
			_context.creature.SetAnimation(AnimChoice.Idle);
			_context.creature.LookTowards(building.transform.position);
		}
		else
		{
			// A short pause stands in for the skipped travel.
			yield return new WaitForSeconds(0.5f);
		}

		// Append to CURRENT COURSE.
		List<MovementBehaviour> courseMoves = new List<MovementBehaviour>();
		// A non-null return means work moves were appended, so the current move is interrupted and
		// the new course starts.
		if(worker.AppendWorkMove(courseMoves) != null)
		{
			_context.creature.InterruptCurrentMove();
			worker.PerformCourse(courseMoves);
		}
	}

}
