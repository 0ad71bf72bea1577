/*
 * Turn-phase behaviour for village creatures. Each phase hook returns early when logic is paused
 * or movement is blocked, and otherwise starts a free or morning course. In the morning, a
 * creature that cannot act yet is only sped up and flagged IsReachingTarget.
 * CheckReachedEndOfMovement then gives it the morning course on arrival if play time is over, and
 * clears the flag.
 */
using System.Collections.Generic;

public class VillageCreature : Creature
{
	protected override void DoStartTurnActions()
	{
		if (_isLogicPaused)
		{
			return;
		}
		if (AreMovementsBlocked())
		{
			return;
		}
		PerformNewFreeCourse(true);
	}

	protected override void DoMorningActions()
	{
		if (_isLogicPaused)
		{
			return;
		}
		if (AreMovementsBlocked())
		{
			return;
		}
		// Workers that are workable and busy keep their current task through the morning.
		Worker worker = this as Worker;
		if (worker != null && worker.WorkableAndBusy)
		{
			return;
		}
		if (CanPerformNewActionsNow())
		{
			List<MovementBehaviour> list = new List<MovementBehaviour>();
			ChooseMorningCourse(list);
			PerformCourse(list);
			SetSpeed(GConfig.I.creatureFastRunningSpeed, false);
		}
		else
		{
			// Only the speed changes here; the morning course is chosen later, in
			// CheckReachedEndOfMovement.
			SetSpeed(TConfig.I.FastPassTurn_RunSpeed ? GConfig.I.UltraFastRunSpeed : GConfig.I.creatureFastRunningSpeed, false);
			IsReachingTarget = true;
		}
	}

	protected override void DoAfternoonActions()
	{
		if (_isLogicPaused)
		{
			return;
		}
		if (_blockedMovements)
		{
			return;
		}
		PerformFreeCourse(null, true, false);
	}

	protected override void DoNightActions()
	{
		if (_isLogicPaused)
		{
			return;
		}
		if (_blockedMovements)
		{
			return;
		}
		// Creatures whose definition sets skeepsSleep, and those staying outside tonight, start no
		// night course.
		if (definition.skeepsSleep)
		{
			return;
		}
		if (_willStayOutsideAtNight)
		{
			return;
		}
		PerformNewFreeCourse(true);
		if (TConfig.I.FastPassTurn_RunSpeed)
		{
			SetForcedSpeed(GConfig.I.UltraFastRunSpeed);
		}
		_willStayOutsideAtNight = false;
	}

	public override void CheckReachedEndOfMovement()
	{
		if (!IsReachingTarget)
		{
			return;
		}
		if (!Game.I.IsPlayTime())
		{
			List<MovementBehaviour> newCourse = new List<MovementBehaviour>();
			ChooseMorningCourse(newCourse);
			PerformCourse(newCourse);
		}
		IsReachingTarget = false;
	}

	/// <summary>
	/// Subclasses can return false to delay the morning course; this base class always allows it.
	/// </summary>
	protected virtual bool CanPerformNewActionsNow()
	{
		return true;
	}
}
