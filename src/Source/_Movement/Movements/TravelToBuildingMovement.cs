/*
 * Walks a creature to a building picked from those passing bFilters. The candidate list is cached
 * once per turn and cleared again by ResetTurn. PrepareTargets fills the cache and, unless only
 * checking, picks the target. Selectability and the distance weight both read that cache, and the
 * weight can pick a target on its own if none was chosen yet. On play, walking over the building
 * takes precedence over entering it, then approaching it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class TravelToBuildingMovement : MovementBehaviour
{
	[Header("Custom Params")]
	public bool enterIt;
	public int tolerancePx;
	public bool aroundIt;
	public BuildingSelectionFilters bFilters;
	protected Building targetBuilding;

	/// <summary>
	/// Filtered candidates for the current turn. This list stays empty until PrepareTargets runs in
	/// that turn.
	/// </summary>
	private List<Building> perTurnCache = new List<Building>();
	/// <summary>
	/// Passed to the filter on every recompute, and never cleared here.
	/// </summary>
	private List<Building> buildingsCache = new List<Building>();
	private bool computedPerTurnCache = false;

	public override void LoadDefaults()
	{
		canInterruptTalk = false;
		canInterruptMove = false;
		animChoice = AnimChoice.Walk;
		speedChoice = PipSpeedChoice.Walk;
	}

	public override void ResetTurn()
	{
		computedPerTurnCache = false;
		perTurnCache.Clear();
	}

	/// <summary>
	/// Always returns true. Whether any building exists is reported separately by
	/// Internal_IsSelectableFor.
	/// </summary>
	protected override bool PrepareTargets(Creature c, bool checkOnly)
	{
		if(!computedPerTurnCache)
		{
			computedPerTurnCache = true;
			perTurnCache = bFilters.GetFromAll(buildingsCache);
		}

		if(!checkOnly)
		{
			targetBuilding = perTurnCache.ChooseOne();
		}
		
		return true;

	}

	/// <summary>
	/// Reflects the last PrepareTargets of this turn; it is false after ResetTurn until the cache
	/// is rebuilt.
	/// </summary>
	protected override bool Internal_IsSelectableFor(Creature c)
	{
		return perTurnCache.Count > 0;
	}

	/// <summary>
	/// Returns 0 when no target or creature is available, which removes this movement from weighted
	/// choice. Otherwise the weight comes from the distance between the building and the creature.
	/// </summary>
	public override float MeasureWeightMultiplier(Creature creature)
	{
		if(targetBuilding == null && perTurnCache != null)
		{
			targetBuilding = perTurnCache.ChooseOne();
		}

		if(targetBuilding == null || creature == null)
		{
			if(Application.isEditor)
				Debug.LogWarning($"Error in MeasureWeightMultiplier - creature is {creature} building is {targetBuilding}");
			return 0;
		}

		return DistanceWeight(targetBuilding.transform.position,creature.transform.position);
	}

	protected override IEnumerator IN_PlayCO(MovementBehaviourContext _context)
	{
		_context.creature.ExitBuilding();
		// Walkable buildings are walked over even when they are also enterable. Entering is
		// followed by a one-second wait.
		if(enterIt && targetBuilding.Walkable)
		{
			yield return In_GoWalkOverCO(_context, targetBuilding);
		}
		else if(enterIt && targetBuilding.Enterable)
		{
			yield return IN_GoInsideCO(_context, targetBuilding);
			yield return In_WaitCO(1f);
		}
		else if(aroundIt)
		{
			// Both approach branches use the same pixel tolerance and differ only in the aroundIt
			// flag passed.
			yield return IN_GoTowardsBuilding(_context, targetBuilding, tolerance:ViewGrid.PixelToWorld(tolerancePx), aroundIt:aroundIt);
		}
		else
		{
			yield return IN_GoTowardsBuilding(_context, targetBuilding, tolerance:ViewGrid.PixelToWorld(tolerancePx), aroundIt:false);
		}
	}

}
