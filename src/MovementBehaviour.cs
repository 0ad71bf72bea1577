/*
 * Drives one creature's scripted movement as a coroutine. PlayCO waits out pauses, pushes
 * interrupt flags, animation and speed onto the creature, optionally starts an auto-stop timer,
 * runs the subclass's IN_PlayCO and then removes the movement from the creature. The protected
 * helpers convert world targets into village space (world minus Game.I.WorldPos) and hand them to
 * In_TravelToVillagePointCO. That method flies straight or walks waypoint paths with straight-line
 * shortcuts, and every leg ends in the per-frame stepping loop
 * IN_FinalGoTowardsPointCO_VillagePos. Target, path, waypoint and abort state live in instance
 * fields shared by these coroutines, and the waypoint and terrain caches are static, so all
 * instances share them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.Serialization;

/// <summary>
/// Base movement component; subclasses override IN_PlayCO, PrepareTargets,
/// Internal_IsSelectableFor, LoadDefaults and Cleanup and build their routines from the protected
/// travel coroutines below.
/// </summary>
public class MovementBehaviour : MonoBehaviour
{
	/// <summary>
	/// When true, Initialise skips LoadDefaults, so the inspector values are kept as they are.
	/// </summary>
	[Header("Blueprint")]
	public bool ignoreDefaults;
	
	[Header("Parameters")]
	public float maxDuration;

    /// <summary>
    /// Converted to a pixel speed by MovementWantedPixelSpeed and applied in Prepare.
    /// </summary>
    public PipSpeedChoice speedChoice;
    
	/// <summary>
	/// Pushed to the creature in Prepare together with canInterruptTalk.
	/// </summary>
	public bool canInterruptMove;
	public bool canInterruptTalk;
	/// <summary>
	/// Initialise can only switch this on from the creature's flag; it never switches it off.
	/// </summary>
	public bool DEBUG_MOVEMENT;

	private const bool USE_DOWN_WAYPOINTS_ONLY = false;
	/// <summary>
	/// Lets IN_GoTowardsWaypointCO log its null-waypoint warning just once per instance.
	/// </summary>
	private bool _firstTimeNullWaypoint = true;

	[Header("Default-read params")] 
	public AnimChoice animChoice = AnimChoice.NONE;
	
	/// <summary>
	/// Grid waypoint the creature is treated as standing on; In_TravelToVillagePointCO clears it
	/// when it finishes, which makes the direction helpers look it up again.
	/// </summary>
	private Waypoint currentWaypoint;
	private WalkableGrid walkableGrid;

	/// <summary>
	/// Building whose front slot this instance holds, paired with occupyingSlotIndex; null means no
	/// slot is held.
	/// </summary>
	private Building isOccupyingSlotInBuilding;
	private int occupyingSlotIndex;

	/// <summary>
	/// Ends In_WaitCO early when set; nothing in this class clears it again.
	/// </summary>
	public bool waitInterrupt;

	/// <summary>
	/// One static WaitForSeconds instance reused by the random-building helpers, so no new one is
	/// allocated per call.
	/// </summary>
	private static WaitForSeconds wait1Second = new WaitForSeconds(1f);
	/// <summary>
	/// Static scratch list shared by every instance; ChooseNextWaypointPathfinding clears it, fills
	/// it and copies it into currentPath straight away.
	/// </summary>
	private static List<Waypoint> _waypointsCache = new List<Waypoint>();

	/// <summary>
	/// Pause gives 0, and so does any speedChoice value not listed in the switch.
	/// </summary>
	private int MovementWantedPixelSpeed
	{
	    get
	    {
		    switch (speedChoice)
		    {
			    case PipSpeedChoice.Pause:
				    return 0;
			    case PipSpeedChoice.Walk:
				    return GConfig.I.creatureWalkingSpeed;
			    case PipSpeedChoice.Run:
				    return GConfig.I.creatureRunningSpeed;
			    case PipSpeedChoice.RunFast:
				    return GConfig.I.creatureFastRunningSpeed;
		    }
			
		    return 0;
	    }
	}

	/// <summary>
	/// Final target in village space with z forced to Config.PIPO_DEPTH; the travel code and
	/// KeepUpdatingTargetPoint both write it, and UpdateSpeedForTarget and the final approach read
	/// it.
	/// </summary>
	private Vector3 actualVillagePos;
	
	public bool IsPlaying { get; set; }

	/// <summary>
	/// Keeps the grid, may enable debug output, loads defaults unless ignoreDefaults is set, then
	/// lets the subclass resolve its targets in non-check mode.
	/// </summary>
	public void Initialise(WalkableGrid _walkableGrid, MovementBehaviourContext _context)
	{
		walkableGrid = _walkableGrid;
		
		if (_context.creature.DEBUG_MOVEMENT)
		{
			DEBUG_MOVEMENT = _context.creature.DEBUG_MOVEMENT;
		}

		if (!ignoreDefaults)
		{
			LoadDefaults();
		}

		PrepareTargets(_context.creature,false);
	}

	/// <summary>
	/// Removes this movement from the creature; used both when IN_PlayCO finishes and when
	/// AutoStopCO times out.
	/// </summary>
	private void InternalStop(MovementBehaviourContext _context)
	{
		_context.creature.RemoveCurrentMovement();
	}

	/// <summary>
	/// Stops every coroutine on this component first (the auto-stop timer and any follow updater
	/// included), then frees a held building slot and lets the subclass clean up.
	/// </summary>
	public void Remove(MovementBehaviourContext _context)
	{
		IsPlaying = false;
		StopAllCoroutines();
		
		DeoccupyCurrentSlot();
		Cleanup(_context);
	}

	protected virtual void Cleanup(MovementBehaviourContext _context){}

	/// <summary>
	/// Waits for global pause to end and then for the creature's logic pause; the two waits run one
	/// after the other.
	/// </summary>
	internal IEnumerator PlayCO(MovementBehaviourContext _context)
	{
		while (Pause.On)
		{
			yield return null;
		}

		while (_context.creature.IsLogicPaused())
		{
			yield return null;
		}

		// Unity's overloaded equality makes a destroyed component compare equal to null, which is
		// what this guard catches.
		if (this == null)
		{
			Cat.Debug.LogError("Movement behaviour BROKEN");
			yield break;
		}

		Prepare(_context);
		// The timer runs beside IN_PlayCO, and whichever finishes first calls InternalStop.
		if (maxDuration != 0)
		{
			StartCoroutine(AutoStopCO(maxDuration, _context));
		}

		if (DEBUG_MOVEMENT)
		{
			PrintState(_context);
		}

		// IsPlaying is set only once preparation is done; Remove sets it back to false.
		IsPlaying = true;
		yield return IN_PlayCO(_context);
		InternalStop(_context);
	}

	public void PrintState(MovementBehaviourContext _context)
	{
		string txt = _context.creature.name + " performing " + GetType().Name;
		if (maxDuration > 0)
		{
			txt += string.Format(" for {0}", maxDuration);
		}

		Cat.Debug.Log(txt);
	}

	public virtual float MeasureWeightMultiplier(Creature creature)
	{
		return 1f;
	}
	
	/// <summary>
	/// Inverse squared distance clamped to 0..1: points 2 units apart give 1/4 = 0.25, and any
	/// distance of 1 or less, including identical points, gives 1.
	/// </summary>
	protected float DistanceWeight(Vector3 pos1, Vector3 pos2)
	{
		return Mathf.Clamp01(1f / (pos1 - pos2).sqrMagnitude);
	}

	public virtual bool CanPerform(MovementBehaviourContext _context)
	{
		return true;
	}
	
	/// <summary>
	/// Resolves targets in check-only mode before asking the subclass whether the creature
	/// qualifies.
	/// </summary>
	public bool IsSelectableFor(Creature c, List<Creature> cache = null)
	{
		PrepareTargets(c,true);
		return Internal_IsSelectableFor(c);
	}

    /// <summary>
    /// Upper bound for both loop guards in the path shortcut search; reaching it throws.
    /// </summary>
    public const int MAX_CREATURE_ANALYZED_N = 100;

    protected virtual bool Internal_IsSelectableFor(Creature c)
    {
        return true;
    }

    protected virtual bool PrepareTargets(Creature c, bool checkOnly)
  {
    return true;
  }


	/// <summary>
	/// Default body just yields one frame, so PlayCO ends and removes the movement right away.
	/// </summary>
	protected virtual IEnumerator IN_PlayCO(MovementBehaviourContext _context)
	{
		yield return null;
	}

	public virtual void LoadDefaults()
	{

	}

	protected void Prepare(MovementBehaviourContext _context)
	{
		_context.creature.SetCanBeTalkInterrupted(canInterruptTalk);
		_context.creature.SetCanBeMoveInterrupted(canInterruptMove);
		
		_context.creature.SetAnimation(animChoice);
		_context.creature.SetSpeed(MovementWantedPixelSpeed);
	}

	/// <summary>
	/// Adds Time.deltaTime only on frames outside pause, so paused time does not count toward the
	/// duration.
	/// </summary>
	private IEnumerator AutoStopCO(float duration, MovementBehaviourContext _context)
	{
		if (duration == 0)
		{
			yield break;
		}

		float t = 0;
		while (t < duration)
		{
			while (Pause.On)
			{
				yield return null;	
			}
				
			t += Time.deltaTime;
			yield return null;
		}

		InternalStop(_context);
	}

	/// <summary>
	/// Stores the slot index the building hands out so GetWaitFrontPosition and FreePosSlot use the
	/// same slot.
	/// </summary>
	private void OccupySlot(Building building)
	{
		int slot = building.OccupyPosSlot(Building.OccupySlotType.Front);
		occupyingSlotIndex = slot;
		isOccupyingSlotInBuilding = building;
	}

	/// <summary>
	/// Clears the building reference after freeing, so a second call does nothing.
	/// </summary>
	public void DeoccupyCurrentSlot()
	{
		if (isOccupyingSlotInBuilding != null)
		{
			isOccupyingSlotInBuilding.FreePosSlot(occupyingSlotIndex, Building.OccupySlotType.Front);
			isOccupyingSlotInBuilding = null;
		}
	}
	
	/// <summary>
	/// Walks to the entrance by way of the normal travel logic and enters only after arriving.
	/// </summary>
	protected IEnumerator IN_GoInsideCO(MovementBehaviourContext _context, Building b)
	{
		if (b == null)
		{
			Cat.Debug.LogError("Null building! Was it upgraded?");
			yield break;
		}
		
		yield return In_TravelToWorldPointCO(_context, b.GetEntrancePosition());
		_context.creature.EnterBuilding(b);
	}


	/// <summary>
	/// Go walking on random building in the village
	/// Useful for pips that can walk on any building
	/// </summary>
	/// <param name="_context"></param>
	/// <returns></returns>
	protected IEnumerator IN_GoWalkingOnRandomBuildingCO(MovementBehaviourContext _context)
	{
		// Pauses one second afterwards even when there are no walkable buildings, so a looping
		// caller does not spin every frame.
		var buildings = Game.I.buildingsHandler.WalkableBuildings();
		if (buildings.Count() > 0)
		{
			var targetBuilding = buildings.ChooseOne();
			yield return In_GoWalkOverCO(_context, targetBuilding);
		}

		yield return wait1Second;
	}

	protected IEnumerator In_GoWalkOverCO(MovementBehaviourContext _context, Building b)
	{
		yield return In_TravelToWorldPointCO(_context, b.transform.position);
	}

	/// <summary>
	/// Go in building on random building in the village
	/// Useful for pips that are homeless
	/// </summary>
	/// <param name="_context"></param>
	/// <returns></returns>
	protected IEnumerator IN_GoInsideRandomBuildingCO(MovementBehaviourContext _context)
	{
		// Waits one second inside and then calls ExitBuilding, which runs even when no building
		// was entered.
		var buildings = Game.I.buildingsHandler.EnterableBuildings();
		if (buildings.Count() > 0)
		{
			var targetBuilding = buildings.ChooseOne();
			yield return IN_GoInsideCO(_context, targetBuilding);
		}

		yield return wait1Second;
		_context.creature.ExitBuilding();
	}

	/// <summary>
	/// Takes a front slot before travelling so each waiting creature gets its own spot, and frees
	/// it on arrival; if the coroutine is stopped mid-way, Remove frees it instead.
	/// </summary>
	protected IEnumerator IN_TravelToFrontOfBuildingCO(MovementBehaviourContext _context, Building b, bool ignoreOccupation = false)
	{
		if (!ignoreOccupation)
		{
			OccupySlot(b);
		}
		
		// Skipping occupation means going to the shared middle-front point rather than to a slot
		// position.
		var pos = ignoreOccupation ? b.GetMiddleFrontPosition() : b.GetWaitFrontPosition(occupyingSlotIndex);
		yield return In_TravelToWorldPointCO(_context, pos);
		
		if (!ignoreOccupation)
		{
			DeoccupyCurrentSlot();
		}
	}
	
	protected IEnumerator IN_TravelToWipOfBuildingCO(MovementBehaviourContext _context, Building b, int slotIndex = 0)
	{
		yield return In_TravelToWorldPointCO(_context, b.GetWIPFrontPosition(slotIndex));
	}

	/// <summary>
	/// With aroundIt the target is the building's transform, re-read during travel; otherwise it is
	/// the fixed wait-front position of slot 0.
	/// </summary>
	protected IEnumerator IN_GoTowardsBuilding(MovementBehaviourContext _context,
		Building b,
		float tolerance = 0f,
		bool aroundIt = false)
	{
		if (b == null)
		{
			Cat.Debug.LogError("Building is NULL for some reason. Skipping going.");
			yield break;
		}
		
		if (aroundIt)
		{
			yield return In_TravelTowardsTransformCO(_context, b.transform, tolerance);
		}
		else
		{
			yield return In_TravelToWorldPointCO(_context, b.GetWaitFrontPosition(0), false, 
				tolerance, TargetPosFunc.Position);
		}
	}


	/// <summary>
	/// Sets Transform mode so GetVillageTargetPos reads the transform's current position each time
	/// it is called.
	/// </summary>
	protected IEnumerator In_TravelTowardsTransformCO(MovementBehaviourContext _context, Transform _targetTransform, float tolerance = 0f)
	{
		targetTransform = _targetTransform;

		CurrentTargetPosFunc = TargetPosFunc.Transform;
		yield return In_TravelToVillagePointCO(_context, false, tolerance);
	}

	/// <summary>
	/// The loop runs while t &gt;= 0, so even a zero wait lasts at least one frame; paused frames
	/// do not reduce t.
	/// </summary>
	protected IEnumerator In_WaitCO(float seconds = 1f)
	{
		float t = seconds;
		while (t >= 0 && !waitInterrupt)
		{
			while (Pause.On)
			{
				yield return null;	
			}

			t -= Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Never ends by itself; only StopAllCoroutines, as called by Remove, or destroying the
	/// component stops it.
	/// </summary>
	protected IEnumerator In_WaitForeverCO()
	{
		while (true)
		{
			while (Pause.On)
			{
				yield return null;	
			}

			yield return null;
		}
	}

	protected IEnumerator IN_TravelToTerrainEdgeCO(MovementBehaviourContext _context, Vector3 fromPos, ITerrainSelectable mapTerrain)
	{
		var pos = mapTerrain.GetClosestEdgeMidPoint(fromPos);
		yield return IN_FinalGoTowardsPointCO(_context, pos);
	}

	/// <summary>
	/// Straight-line move with no waypoint pathing, wrapped in the on-the-move flag and the
	/// end-of-movement check.
	/// </summary>
	protected IEnumerator In_DirectGoToPointCO(MovementBehaviourContext _context, Vector3 targetPoint)
	{
		_context.creature.SetOnTheMove(true);
		
		yield return IN_FinalGoTowardsPointCO(_context, targetPoint);
		
		_context.creature.CheckReachedEndOfMovement();
		_context.creature.SetOnTheMove(false);
	}

	protected IEnumerator In_TravelToPointThenFace(MovementBehaviourContext _context, Vector3 toWorldPos, bool faceLeft, bool ignoreWalkability)
	{
		yield return In_TravelToWorldPointCO(_context, toWorldPos, ignoreWalkability);
		_context.creature.LookLeftBool(faceLeft);
	}

	protected IEnumerator In_TravelFollowTransformCO(MovementBehaviourContext _context, Transform targetTr, 
		bool ignoreWalkability = false, float tolerance = 0)
	{
		// The updater keeps rewriting actualVillagePos every unpaused frame until the target
		// becomes null or Remove stops all coroutines, even after this travel is over.
		StartCoroutine(KeepUpdatingTargetPoint(_context, targetTr));
		targetTransform = targetTr;
		yield return In_TravelToWorldPointCO(_context, targetTr.position, ignoreWalkability, 
			tolerance, TargetPosFunc.Transform);
	}

	/// <summary>
	/// Mirrors the target transform into actualVillagePos, with depth fixed, so the speed easing
	/// follows a moving target.
	/// </summary>
	private IEnumerator KeepUpdatingTargetPoint(MovementBehaviourContext _context, Transform targetTr)
	{
		while (true)
		{
			while (Pause.On)
			{
				yield return null;	
			}

			if (targetTr == null)
			{
				Cat.Debug.LogWarning("TargetTr is null for movement of " + (_context.creature != null? _context.creature.name : "NONE") + ". Stopping update");
				yield break;
			}

			actualVillagePos = ToVillagePos(targetTr.position);
			actualVillagePos.z = Config.PIPO_DEPTH;
			yield return null;
		}
	}

	/// <summary>
	/// Stores the target in targetPos as a village position, so the travel code below reads it
	/// through GetVillageTargetPos.
	/// </summary>
	protected IEnumerator In_TravelToWorldPointCO(MovementBehaviourContext _context, Vector3 toWorldPos, 
		bool ignoreWalkability = false, float tolerance = 0f, 
		TargetPosFunc targetPosFunc = TargetPosFunc.Position)
	{
		//Set target position
		targetPos = ToVillagePos(toWorldPos);
		CurrentTargetPosFunc = targetPosFunc;
		yield return In_TravelToVillagePointCO(_context, ignoreWalkability, tolerance);
	}

	/// <summary>
	/// Position uses the stored targetPos; Transform re-reads targetTransform on each lookup.
	/// </summary>
	public enum TargetPosFunc
	{
		Position,
		Transform,
	}
	
	public TargetPosFunc CurrentTargetPosFunc;

	private Transform targetTransform;
	private Vector3 targetPos;

	/// <summary>
	/// A destroyed or unset transform gives the village equivalent of the world origin rather than
	/// an exception.
	/// </summary>
	private Vector3 GetVillageTargetPos()
	{
		switch (CurrentTargetPosFunc)
		{
			case TargetPosFunc.Position:
				return targetPos;
			case TargetPosFunc.Transform:
				if (targetTransform == null)
				{
					Cat.Debug.LogWarning("No targetTransform found. Skipping it.");
					return ToVillagePos(Vector3.zero);
				}
				return ToVillagePos(targetTransform.position);
			default:
				throw new ArgumentOutOfRangeException();
		}
	}
	

	/// <summary>
	/// Remaining route as village points; null means no path has been computed for this travel yet.
	/// </summary>
	private List<Vector3> currentPath;
	/// <summary>
	/// Set by the stepping loop when a creature blocks the endpoint and PipsMayAbortMovements is
	/// on; after the walk it turns into noPath, which causes a retry that ignores walkability.
	/// </summary>
	private bool abortMovement;
	
	/// <summary>
	/// Flying creatures go straight to the target. Walkers pick a start waypoint and a target
	/// waypoint, then either step neighbour by neighbour or follow a computed path with
	/// straight-line shortcuts. A final direct approach happens only when the target waypoint
	/// connects onward and the target terrain is not blocking.
	/// </summary>
	private IEnumerator In_TravelToVillagePointCO(MovementBehaviourContext _context, 
		bool ignoreWalkability = false, float tolerance = 0f, bool keepRefreshing = false)
	{
		//Set target position
		var endVillagePoint = GetVillageTargetPos();
		actualVillagePos = endVillagePoint;
		actualVillagePos.z = Config.PIPO_DEPTH;
		
		_context.creature.SetOnTheMove(true);

		if (DEBUG_MOVEMENT)
		{
			Cat.Debug.Log($"In_TravelToPointCO: Our FINAL target village point is {actualVillagePos}");
		}
		
		//Debug start position too
		if (DEBUG_MOVEMENT)
		{
			Cat.Debug.Log($"In_TravelToPointCO: Our STARTING village point is {GetVillagePos(_context)}");
		}

		var noPath = false;
		abortMovement = false;
		// Flying movement skips every waypoint and walkability check.
		if (_context.creature.definition.flying)
		{
			if (DEBUG_MOVEMENT)
			{
				Cat.Debug.Log($"FLYING MOVEMENT: going towards {actualVillagePos}");
			}
			
			UpdateSpeedForTarget(_context, actualVillagePos);
			yield return IN_FinalGoTowardsPointCO_VillagePos(_context, GetVillageTargetPos(), tolerance);
		}
		else
		{
		    actualVillagePos.z = Config.PIPO_DEPTH;
            // Target waypoint chosen on the target's side in x relative to the creature; the start
            // waypoint is the closest one to the creature.
            var closestWaypointToTarget = walkableGrid.GetClosestWaypointInXDirectionOfTarget(actualVillagePos, GetVillagePos(_context));
			
            currentWaypoint = walkableGrid.GetClosestWaypoint(GetVillagePos(_context));

			if (DEBUG_MOVEMENT)
			{
				Cat.Debug.Log($"{_context.creature.name} We set as current waypoint: {currentWaypoint}");
			}

			if (DEBUG_MOVEMENT)
			{
				Cat.Debug.Log($"{_context.creature.name} The closest waypoint to the target position is {closestWaypointToTarget}");
			}

			if (DEBUG_MOVEMENT)
			{
				Cat.Debug.Log($"{_context.creature.name} CURRENT: {currentWaypoint} TARGET: {closestWaypointToTarget}");
				DebugUtils.DrawPlus(currentWaypoint.pos,Color.yellow,2f,0.1f);
				DebugUtils.DrawPlus(closestWaypointToTarget.pos,Color.green,2f,0.1f);
			}
			
			// When the target lies on the terrain of the current waypoint, both waypoints are the
			// same, so no grid walking is needed.
			if (walkableGrid.WaypointIsOnTerrainAt(actualVillagePos, currentWaypoint))
			{
				closestWaypointToTarget = currentWaypoint;
			}
			
			Direction currentDirection = Direction.NONE;
			// Clearing the path forces ChooseNextWaypointPathfinding to compute a new one on the
			// first iteration.
			currentPath = null;

			do
			{
				// While ignoring walkability, reaching the target waypoint ends grid stepping and
				// leaves the rest to the final approach.
				if (ignoreWalkability && closestWaypointToTarget == currentWaypoint)
				{
					break;
				}

				// A creature that cannot walk yields a frame; in a do-while, continue jumps
				// straight to the loop condition.
				if (_context.creature.CannotWalk()) // if inside, wait
				{
					yield return null;
					continue;
				}

				if (keepRefreshing)
				{
					actualVillagePos = GetVillageTargetPos();
					actualVillagePos.z = Config.PIPO_DEPTH;
                    closestWaypointToTarget = walkableGrid.GetClosestWaypointInXDirectionOfTarget(actualVillagePos, GetVillagePos(_context));
				}
				
				currentWaypoint = walkableGrid.GetClosestWaypoint(GetVillagePos(_context));
				
				//Choose next waypoint
				Vector3 nextPos;
				
				// Non-short-circuit | on bools gives the same result as ||; both operands are
				// evaluated.
				if (_context.creature.CanPassOnUnwalkableTerrain | ignoreWalkability)
				{
					//If you can pass on unwalkable terrain or ignore walkability, go in x/y space
					var nextWaypoint = ChooseNextWaypoint_PassEverything(currentDirection, closestWaypointToTarget, currentWaypoint);
					nextPos = nextWaypoint.pos;
				}
				else
				{
					// Fills currentPath only when it is null, so the path is computed once per
					// travel and then consumed.
					ChooseNextWaypointPathfinding(closestWaypointToTarget, currentWaypoint);

					// An empty path counts as no path, which later triggers the retry without
					// terrain limits.
					if (currentPath.Count == 0)
					{
						noPath = true;
						break;
					}

                    //Add actual end point to check further down the targets
                    currentPath.Add(endVillagePoint);
								
					nextPos = currentPath[0];
                
					//Look for the farthest point of the path that can be reached in a straight line
					var pathCycle = currentPath.Count;
					var foundEndPath = false;
					var curVillagePos = GetVillagePos(_context);
					int safe = MAX_CREATURE_ANALYZED_N;
					while (!foundEndPath && pathCycle > 0)
					{
						pathCycle--;
						Vector3 smallerPoint = currentPath[pathCycle];

						const float castStep = 0.5f;
						var castDist = 0f;
						Vector3 castOffset = smallerPoint - curVillagePos;
						castOffset.z = 0f;
						Vector3 castDir = castOffset.normalized;
						float castMaxDistance = castOffset.magnitude;

						bool wallPassed = true;
						int ok = MAX_CREATURE_ANALYZED_N;
						// Samples walkability every 0.5 units and stops before the target itself;
						// for a distance of 1.2 it checks 0.5 and 1.0.
						while(castDist < castMaxDistance & wallPassed)
						{
							castDist += castStep;
							
							if (castDist >= castMaxDistance)
							{
								break;
							}
							
							if (!Game.I.mapController.TerrainIsWalkableAt(curVillagePos + castDir * castDist, true))
							{
								if (DEBUG_MOVEMENT)
								{
									Cat.Debug.DrawLine(FromVillagePos(curVillagePos), FromVillagePos(curVillagePos) + (castDir * castDist), Color.yellow, 1.00f);
								}

								wallPassed = false;
							}

							// With a 0.5 step, 100 samples means a cast longer than 50 units
							// throws.
							ok--;
							if (ok == 0)
							{
								throw new Exception("SAFE CYCLE REACHED!");
							}
						}
						
						if (wallPassed)
						{
							foundEndPath = true;
							if (DEBUG_MOVEMENT)
							{
								Cat.Debug.DrawLine(FromVillagePos(curVillagePos), FromVillagePos(smallerPoint), Color.green, 1f);
							}
						}

						if (foundEndPath)
						{
							nextPos = smallerPoint;
						}

						safe--;
						if (safe == 0)
						{
							throw new Exception("SAFE CYCLE REACHED!");
						}
					}
					currentPath.RemoveRange(0, pathCycle + 1);
				}
			
				if (DEBUG_MOVEMENT)
				{
					Cat.Debug.Log($"{_context.creature.name} Next pos: {nextPos}");
				}

				if (DEBUG_MOVEMENT)
				{
					Cat.Debug.DrawLine(_context.creature.transform.position, FromVillagePos(nextPos), Color.cyan, 1.0f);
				}
				
				// Speed is eased toward the final target, not toward the next path point.
				UpdateSpeedForTarget(_context, actualVillagePos);
				var theTolerance = 0f;
				// Only the leg that ends on the exact target uses the caller's tolerance;
				// intermediate points use zero, which means the 0.02 default radius.
				var lastPoint = nextPos == endVillagePoint;
				if (lastPoint)
				{
					theTolerance = tolerance;
				}
				yield return IN_FinalGoTowardsPointCO_VillagePos(_context, nextPos, theTolerance);

				if (DEBUG_MOVEMENT)
				{
					if (currentPath != null)
					{
						Cat.Debug.Log($"{_context.creature.name} Path remaining: {currentPath.Count}");
					}
				}

				if (lastPoint)
				{
					//Reached total path
					if (MathController.DistanceSquared2D(GetVillagePos(_context), nextPos) < tolerance * tolerance)
					{
						if (DEBUG_MOVEMENT)
						{
							Cat.Debug.Log($"{_context.creature.name} Reached final with tolerance!");
						}
					    
						currentPath.Clear();
						break;
					}
				}
			} while (currentPath != null && currentPath.Count > 0);

			if (abortMovement)
			{
				Cat.Debug.LogWarning("ABORTING MOVEMENT");
				noPath = true;
			}

			// Final approach: checks that the target waypoint connects to its neighbour on the
			// target's side and that the terrain under the target does not block, then steps
			// straight onto the exact target.
			if (!noPath)
			{
				//Final check
				actualVillagePos = GetVillageTargetPos();
				actualVillagePos.z = Config.PIPO_DEPTH;

				Direction finalDirection = actualVillagePos.x < currentWaypoint.pos.x ? Direction.W : Direction.E;
				var finalNeighbour = walkableGrid.GetNeighbour(closestWaypointToTarget, finalDirection);
				
				if (DEBUG_MOVEMENT)
				{
					Cat.Debug.Log($"DIR {finalDirection} Final check between {closestWaypointToTarget} and {finalNeighbour}");
				}
				
				bool waypointsTogether = ignoreWalkability || walkableGrid.CanWalkFromTo(finalDirection, closestWaypointToTarget, finalNeighbour);

				// Blocking zone is a box around the terrain centre with half-sizes 1.0625 × 0.3 =
				// 0.31875 in x and 0.78125 × 0.3 = 0.234375 in y; unwalkable terrain only stops
				// the approach when the target falls inside it.
				var pixelSizeMultiplier = 0.3f;
				//If last pixel is not walkable, do not go there
				var closestTerrainFromEnd = true;
				MapTerrain closestTerrain = Game.I.mapController.GetTerrain(new Vector2(actualVillagePos.x, actualVillagePos.y));
				// No terrain under the target also stops the final approach unless walkability is
				// ignored.
				if (ObjectUtils.IsNull(closestTerrain))
				{
					closestTerrainFromEnd = false;
				}
				if (ObjectUtils.NotNull(closestTerrain))
				{
					var pixelX = 1.0625f;
					var pixelY = 0.78125f;
					
					var closestTerrainPos = ToVillagePos(closestTerrain.transform.position);
					bool shouldCompute = Mathf.Abs(actualVillagePos.x - closestTerrainPos.x) < pixelX * pixelSizeMultiplier &&
											   Mathf.Abs(actualVillagePos.y - closestTerrainPos.y) < pixelY * pixelSizeMultiplier;
					if (DEBUG_MOVEMENT)
					{
						DebugUtils.DrawX(actualVillagePos,Color.cyan,1.0f,0.1f);

						Cat.Debug.DrawLine(closestTerrainPos + new Vector3(pixelX * pixelSizeMultiplier, pixelY * pixelSizeMultiplier, 0), closestTerrainPos - new Vector3(pixelX * pixelSizeMultiplier, pixelY * pixelSizeMultiplier, 0), Color.green, 1f);
						Cat.Debug.DrawLine(closestTerrainPos + new Vector3(pixelX * pixelSizeMultiplier, -pixelY * pixelSizeMultiplier, 0), closestTerrainPos - new Vector3(pixelX * pixelSizeMultiplier, -pixelY * pixelSizeMultiplier, 0), Color.green, 1f);
					}
					if (!closestTerrain.IsWalkable() & shouldCompute)
					{
						closestTerrainFromEnd = false;
					}
				}

				if (ignoreWalkability || (waypointsTogether && closestTerrainFromEnd))
				{
					if (DEBUG_MOVEMENT)
					{
						Cat.Debug.Log($"REALLY CLOSE: going towards {actualVillagePos}");
					}
					UpdateSpeedForTarget(_context, actualVillagePos);
					yield return IN_FinalGoTowardsPointCO_VillagePos(_context, actualVillagePos, tolerance);
				}
			}
		}

		if (DEBUG_MOVEMENT)
		{
			Cat.Debug.Log(noPath ? "NO PATH!" : "REACHED!");
			if (noPath)
			{
				Cat.Debug.LogWarning($"{name} could not find a path from {currentWaypoint} to {actualVillagePos}");
			}
		}

		if (noPath)
		{
			// Stuck or aborted walks are retried with walkability ignored, keeping the same
			// tolerance and refresh mode.
			yield return In_TravelToVillagePointCO(_context, true, tolerance, keepRefreshing); //Redo without terrain limits, we are stuck
		}

		// Clearing it makes later direction helpers look up the nearest waypoint again.
		currentWaypoint = null;
		
		_context.creature.SetOnTheMove(false);
		_context.creature.SetAnimation(AnimChoice.Idle);
		_context.creature.CheckReachedEndOfMovement();
    }

	/// <summary>
	/// Scales speed by squared distance: with a default of 20 px/s, 0.5 units away gives round(0.25
	/// × 20) = 5, and anything 1 unit or more away keeps the full 20.
	/// </summary>
	private void UpdateSpeedForTarget(MovementBehaviourContext _context, Vector3 targetVillagePos)
	{
		//Slow down when closer
        var sqrDist = (GetVillagePos(_context) - targetVillagePos).sqrMagnitude;
        var defaultSpeed = _context.creature.currentSpeedPx;
        var newSpeed = Mathf.RoundToInt(sqrDist * defaultSpeed);
        newSpeed = Mathf.Clamp(newSpeed, 1, defaultSpeed); // at least a pixel a second: a pip a few pixels away rounded to 0 and never arrived
		
        //Change speed
        _context.creature.SetSpeed(newSpeed, true);
	}

    /// <summary>
    /// Queries the global Game.I.walkableGrid, not the walkableGrid field, and copies waypoint
    /// positions into a new currentPath list.
    /// </summary>
    private void ChooseNextWaypointPathfinding(Waypoint target, Waypoint current)
    {
		if (currentPath == null)
		{
			_waypointsCache.Clear();
			Game.I.walkableGrid.FindPathTo(current, target, ref _waypointsCache);
			// Checked after the call because the grid receives the list by ref and may replace it.
			if (_waypointsCache == null)
			{
				//No path
				if (DEBUG_MOVEMENT)
				{
					Cat.Debug.Log($"NULL path from {target} to {current}");
				}
				
				return;
			}
			
			currentPath = new List<Vector3>();
			foreach (var w in _waypointsCache)
			{
				currentPath.Add(w.pos);
			}

			if (currentPath.Count == 0)
			{
				//No path
				if (DEBUG_MOVEMENT)
				{
					Cat.Debug.Log($"ZERO-LENGTH path from {target} to {current}");
				}
				
				return;
			}
		}

		if (currentPath == null)
		{
			if (DEBUG_MOVEMENT)
			{
				Cat.Debug.Log($"TOO SHORT PATH from {target} to {current}");
			}

			return;
		}

		if (DEBUG_MOVEMENT)
		{
			for (int i = 0; i < currentPath.Count - 1; i++)
			{
				var path = currentPath[i];
				var pathEnd = currentPath[i + 1];
				Cat.Debug.DrawLine(FromVillagePos(path),
					FromVillagePos(pathEnd),
					Color.red, 1f);
			}
		}
	}

	private Waypoint ChooseNextWaypoint_PassEverything(Direction currentDir, Waypoint target, Waypoint current)
	{
		var dir = ChooseNextDirectionSimple(currentDir, target, current);
		return Game.I.walkableGrid.GetNeighbour(current, dir);
	}
	
	
	/// <summary>
	/// Moves horizontally when already on the target row, or by a cosmetic coin flip when x still
	/// differs; otherwise vertically. When both differences are zero, diffY == 0 holds and diffX
	/// &gt; 0 fails, so W is returned.
	/// </summary>
	private Direction ChooseNextDirectionSimple(Direction currentDirection,
		Waypoint target, Waypoint current)
	{
		Direction dir = Direction.NONE;
		var diffX = target.pos.x - current.pos.x;
		var diffY = target.pos.y - current.pos.y;

		if (DEBUG_MOVEMENT)
		{
			Cat.Debug.Log($"DX: {diffX}   DY: {diffY}");
		}

		if (diffY == 0 || (CRandom.I.FloatCosmetic() > 0.5f && diffX != 0))
		{
			if (diffX > 0)
				dir = Direction.E;
			else dir = Direction.W;
		}
		else
		{
			if (diffY > 0)
				dir = Direction.N;
			else if (diffY < 0)
				dir = Direction.S;
		}

		return dir;
	}
	
	public virtual void ResetTurn() {}
	
	#region GENERIC FUNCTIONS
	
	/// <summary>
	/// Collects walkable or harsh inner terrains that roads cannot reach and walks to one of them.
	/// </summary>
	protected IEnumerator IN_GoToRandomUnreachableTile(MovementBehaviourContext _context)
	{
		var allTerrains = Game.I.mapController.GetAllInnerTerrains();
		
		// Static cache shared with IN_GoToRandomReachableTile and every instance; it is cleared
		// before each use.
		terrainsWanderCache.Clear();
		foreach (var t in allTerrains)
		{
			if (t.IsWalkable() || t.IsHarsh())
			{
				if (!t.CanBeReachedWithRoad())
				{
					terrainsWanderCache.Add(t);
				}
			}
		}

		if (terrainsWanderCache.Count == 0)
		{
			Cat.Debug.LogWarning("No RandomReachableTile could be found");
			yield break;
		}

		var chosenTerrain = terrainsWanderCache.ChooseOne();
		if (chosenTerrain == null)
		{
			Cat.Debug.LogWarning("No RandomReachableTile could be found");
			yield break;
		}
		
		//Go for a walk
		yield return In_TravelToWorldPointCO(_context, chosenTerrain.GridPosition);
	}
	
	private static List<MapTerrain> terrainsWanderCache = new List<MapTerrain>();

	/// <summary>
	/// Candidates are walkable, road-reachable terrains that are either empty or hold a walkable
	/// building.
	/// </summary>
	protected IEnumerator IN_GoToRandomReachableTile(MovementBehaviourContext _context)
	{
		var allTerrains = Game.I.mapController.GetAllInnerTerrains();
		
		terrainsWanderCache.Clear();
		foreach (var t in allTerrains)
		{
			if (t.IsWalkable())
			{
				if (t.CanBeReachedWithRoad())
				{
					if (!t.HasBuilding() || (t.HasBuilding() && t.Building.Walkable))
					{
						terrainsWanderCache.Add(t);
					}
				}
			}
		}

		if (terrainsWanderCache.Count == 0)
		{
			Cat.Debug.LogWarning("No RandomReachableTile could be found");
			yield break;
		}

		var chosenTerrain = terrainsWanderCache.ChooseOne();
		if (chosenTerrain == null)
		{
			Cat.Debug.LogWarning("No RandomReachableTile could be found");
			yield break;
		}
		
		//Go for a walk
		yield return In_TravelToWorldPointCO(_context, chosenTerrain.GridPosition);
	}
	
	protected IEnumerator IN_GoToRandomReachableTileCloseTo(MovementBehaviourContext _context, Vector3 aroundPos)
	{
		var terrain = Game.I.mapController.GetTerrain(new Vector2(aroundPos.x, aroundPos.y));
		if (terrain == null)
		{
			yield break;
		}

		// Applies the same filter as IN_GoToRandomReachableTile, but only to the neighbours of the
		// terrain under aroundPos.
		var terrainNeighbours = Game.I.mapController.GetNeighbours(terrain, SelectionGridTypeEnum.X);
		var validTerrains = terrainNeighbours.Where(t => (t as MapTerrain).CanBeReachedWithRoad() && t.IsWalkable()
		                                                 && (!(t as MapTerrain).HasBuilding() || (t as MapTerrain).HasBuilding() && (t as MapTerrain).Building.Walkable));

		if (!validTerrains.Any())
		{
			yield break;
		}
		
		var chosenTerrainBasic = validTerrains.ChooseOne();
		var chosenTerrain = chosenTerrainBasic as MapTerrain;
		
		//Go for a walk
		yield return In_TravelToWorldPointCO(_context, chosenTerrain.GridPosition);
	}

	/// <summary>
	/// Falls back in order: walkable directions, then the same query with its flag set, then every
	/// direction from the waypoint.
	/// </summary>
	protected IEnumerator IN_GoToRandomWalkableDirectionCO(MovementBehaviourContext _context)
	{
		if (currentWaypoint == null)
		{
			currentWaypoint = walkableGrid.GetClosestWaypoint(GetVillagePos(_context));
		}
		
		var walkableDirections = walkableGrid.GetWalkableDirections(currentWaypoint);
		if (walkableDirections.Length == 0)
		{
			walkableDirections = walkableGrid.GetWalkableDirections(currentWaypoint, true);
		}
		if (walkableDirections.Length == 0)
		{
			walkableDirections = walkableGrid.GetAllDirectionsFrom(currentWaypoint);
		}
			
		var targetDir = walkableDirections.ChooseOne();
    
		//Go towards
		yield return IN_FollowWaypointInDirectionCO(_context, targetDir);
	}

	protected IEnumerator IN_GoToRandomDirectionAroundHomeCO(MovementBehaviourContext _context)
	{
		if (this == null)
		{
			Cat.Debug.LogError("Movement is NULL! Was it destroyed? Skipping it.");
			yield break;
		}
		// Compares the home building against this component's transform to get one horizontal and
		// one vertical direction toward home.
		var dirH = _context.creature.homeBuilding.transform.position.x > transform.position.x ? Direction.E : Direction.W;
            var dirV = _context.creature.homeBuilding.transform.position.y > transform.position.y ? Direction.N : Direction.S;

            // A result of 0 picks the horizontal direction; any other value picks the vertical
            // one.
            int dir = CRandom.I.IntCosmetic(0, 1);

            Direction targetDir = Direction.NONE;
            if (dir == 0)
            {
                targetDir = dirH;
            }
            else
            {
                targetDir = dirV;
            }

            yield return IN_FollowWaypointInDirectionCO(_context, targetDir);
	}
	
	/// <summary>
	/// With no current waypoint it goes to the nearest one; when far from the current waypoint it
	/// returns to it first; otherwise it steps to the neighbour in dir, but only if the grid allows
	/// that step or the creature can pass unwalkable terrain.
	/// </summary>
	private IEnumerator IN_FollowWaypointInDirectionCO(MovementBehaviourContext _context, Direction dir)
	{
		Waypoint targetWp = null;
		bool canWalk = false;

		if (currentWaypoint == null)
		{
			targetWp = walkableGrid.GetClosestWaypoint(GetVillagePos(_context), false, true);
			canWalk = true;
		}
		else
		{
			if (IsFarFromCurrentWaypoint(_context))
			{
				targetWp = currentWaypoint;
				canWalk = true;
			}
			else
			{
				targetWp = walkableGrid.GetNeighbour(currentWaypoint, dir);
				canWalk = walkableGrid.CanWalkFromTo(dir, currentWaypoint, targetWp);
			}
		}
		
		if (targetWp != null)
		{
			if (canWalk || _context.creature.CanPassOnUnwalkableTerrain)
			{
				yield return IN_GoTowardsWaypointCO(_context, targetWp);
			}
		}
	}

	/// <summary>
	/// Far means more than 0.2 units away in 2D, compared as squared distances against 0.04.
	/// </summary>
	private bool IsFarFromCurrentWaypoint(MovementBehaviourContext _context)
	{
		if (currentWaypoint == null)
		{
			return true;
		}
		return MathController.DistanceSquared2D(GetVillagePos(_context), currentWaypoint.pos) >
		       CLOSE_WAYPOINT_DISTANCE * CLOSE_WAYPOINT_DISTANCE;
	}

	private static float CLOSE_WAYPOINT_DISTANCE = 0.2f;

	
	protected IEnumerator IN_GoTowardsWaypointCO(MovementBehaviourContext _context, Waypoint targetWaypoint)
    {
	    if (targetWaypoint == null)
	    {
		    if (_firstTimeNullWaypoint)
		    {
			    Cat.Debug.LogWarning("Waypoint is null!");
		    }
		    _firstTimeNullWaypoint = false;
		    yield break;
	    }

	    yield return IN_FinalGoTowardsPointCO_VillagePos(_context, targetWaypoint.pos);
	    // The current waypoint is updated only after arrival, so a stopped coroutine leaves the
	    // previous one.
	    currentWaypoint = targetWaypoint;

		if (DEBUG_MOVEMENT)
		{
			Cat.Debug.Log($"REACHED WAYP : {currentWaypoint.pos}");
		}
		
		yield break;
    }

	/// <summary>
	/// Leaves any building first, then converts the world target to village space.
	/// </summary>
	protected IEnumerator IN_FinalGoTowardsPointCO(MovementBehaviourContext _context, 
		Vector3 endWorldPos, float tolerance = 0f)
	{
		_context.creature.ExitBuilding();
		endWorldPos = ToVillagePos(endWorldPos);
		
		yield return IN_FinalGoTowardsPointCO_VillagePos(_context, endWorldPos, tolerance);
	}

	/// <summary>
	/// Per-instance scratch state for the stepping loop; each call overwrites it at the start.
	/// </summary>
	private Vector2 startPos;
	private Vector2 dir;
	private Vector2 startVillagePos;
	private Vector2 tmpVillagePos;
	private Vector2 checkVillagePos;
	private Vector2 dirWantedMovement;
	private Vector2 dirActualMovement;
	
	/// <summary>
	/// Steps the creature toward one village point every unpaused frame. It applies creature
	/// avoidance, optional direction snapping and a minimum step size, and snaps to the point once
	/// the step passes it.
	/// </summary>
	private IEnumerator IN_FinalGoTowardsPointCO_VillagePos(MovementBehaviourContext _context, 
		Vector2 endVillagePos, float tolerance = 0f)
	{	
		startPos = GetVillagePos(_context);

		// When start and end are the same, dir is zero and the facing stays as it was.
		dir = ((Vector2)endVillagePos - (Vector2)startPos).normalized;

		if (dir.x < 0)
		{
			_context.creature.LookLeft();
		}
		else if (dir.x > 0)
		{
			_context.creature.LookRight();
		}

		// Reset for each leg, so an abort only covers the leg that set it.
		abortMovement = false;

		startVillagePos = startPos;

		if (GConfig.I.PipsMoveOnViewGrid)
		{
			endVillagePos = ViewGrid.Align(endVillagePos, true);
		}
		
		if (DEBUG_MOVEMENT)
		{
			Cat.Debug.Log($"{_context.creature.name} INTERNAL go to point {endVillagePos} FROM {startVillagePos}");
			DebugUtils.DrawX(FromVillagePos(endVillagePos), Color.cyan, 2f, 0.05f);
		}

		var tmpD = startVillagePos;

		tmpVillagePos = tmpD;

		// No tolerance means a 0.02 radius, compared as 0.0004 squared.
		var thresholdRadius = tolerance > 0 ? tolerance : 0.02f;

		var threshouldRadiusSqr = thresholdRadius * thresholdRadius;
		
		if (DEBUG_MOVEMENT)
		{
			Cat.Debug.Log($"{_context.creature.name} Tolerance {tolerance} threshold {threshouldRadiusSqr}");
		}

        //If waiting 4 secs or more then just make it pass through others
		var tWaiting = 0f;

		checkVillagePos = tmpVillagePos;
		if (GConfig.I.PipsMoveOnViewGrid)
		{
			checkVillagePos = ViewGrid.Align(checkVillagePos, true);
		}
		
		// Tests the position from before the latest step (grid-aligned if enabled); an overshoot
		// is caught by the dot check further down.
		while (MathController.DistanceSquared2D(endVillagePos, checkVillagePos) > threshouldRadiusSqr)
		{
			while (Pause.On)
			{
				yield return null;
			}	
			
			if (_context.creature.CannotWalk()) // if inside, wait
			{
				yield return null;
				continue;
			}
			
			checkVillagePos = tmpVillagePos;
			if (GConfig.I.PipsMoveOnViewGrid)
			{
				checkVillagePos = ViewGrid.Align(checkVillagePos, true);
			}
			
			dirWantedMovement = (endVillagePos - checkVillagePos).normalized;
			dirActualMovement = dirWantedMovement;
			var shouldWait = false;
			if (GConfig.I.PipsAvoidEachOther)
			{
				// The first colliding creature that matters decides this frame's reaction, because
				// each branch breaks out of the loop.
				foreach (var other in _context.creature.currentCollidingCreatures)
				{
					Vector2 otherPos = other.transform.position;
					Vector2 creaturePos = _context.creature.transform.position;
					
					var dirToOther = (Vector2)otherPos - (Vector2)creaturePos;
					var dirToOtherSqrMag = dirToOther.sqrMagnitude;
					dirToOther.Normalize();

					// Config value times 0.015625; a threshold of 8 gives a radius of 0.125.
					float thresholdRadiusAvoid = (GConfig.I.avoidCreatureIntersectionThreshold * 0.015625f);
					float thresholdRadiusAvoidSqr = thresholdRadiusAvoid * thresholdRadiusAvoid;

					var closeEnoughToGo = ((otherPos - endVillagePos).sqrMagnitude < thresholdRadiusAvoidSqr);
					
					// If the other creature's last velocity points roughly our way, all remaining
					// avoidance checks are skipped for this frame.
					if (Vector2.Dot(dirWantedMovement, other.LatestVelocity) >=
					    GConfig.I.movingTogetherIntersectionDot)
					{
						//Moving together, stop avoiding
						break;
					}
					
					if (Vector2.Dot(dirWantedMovement, dirToOther) >= GConfig.I.avoidCreatureIntersectionDot)
					{
						if (dirToOtherSqrMag < thresholdRadiusAvoidSqr)
						{
							if (DEBUG_MOVEMENT)
							{
								Cat.Debug.Log($"Cannot move: {other.name} is in the way!");
								DebugUtils.DrawX(other.transform.position, Color.red, 0f, 0.05f);
								Cat.Debug.DrawLine(_context.creature.transform.position,
									_context.creature.transform.position + dirWantedMovement.ToV3(),
									Color.magenta, 0f);
								Cat.Debug.DrawLine(_context.creature.transform.position,
									_context.creature.transform.position + dirToOther.ToV3(), Color.yellow,
									0f);
								Cat.Debug.DrawLine(other.transform.position, endVillagePos, Color.black, 0f);
								Cat.Debug.Log($"Other is where we want to go? {closeEnoughToGo}");
							}

							// A blocker standing near our endpoint makes the creature wait, or
							// abort if allowed; any other blocker is passed by rotating the
							// direction.
							if (closeEnoughToGo)
							{
								//Would push the other pip, better to wait
								if (GConfig.I.PipsWaitForMovementSpace)
								{
									shouldWait = true;
								}

								if (GConfig.I.PipsMayAbortMovements)
								{
									abortMovement = true;
								}

								// Waiting time adds up only across blocked frames and is never
								// reset within this leg; after 4 seconds the creature pushes
								// through.
								tWaiting += Time.deltaTime;
								if (tWaiting < 4f)
								{
									//Wait
									break;
								}
								else
								{
									if (DEBUG_MOVEMENT)
									{
										Cat.Debug.Log("Waiting too much! Let's pass anyway.");
									}
									shouldWait = false;
									break;
								}
							}
							else
							{
								//Go next to that pip
								dirActualMovement =
									dirWantedMovement.Rotate(GConfig.I.intersectionAvoidanceAngle);
								break;
							}
						}
					}
				}
			}
			
			// Abort is checked before waiting, so with both options on the leg ends instead of
			// waiting.
			if (abortMovement)
			{
				//Stop and break out
				yield break;
			}

			if (shouldWait)
			{
				//We check next frame
				yield return null;
				continue;
			}
			
			{
				if (GConfig.I.PipsHoldingMultiplePixelsBeforeMoving)
				{
					// Small components are zeroed before renormalising; if both are zeroed,
					// Unity's Normalize leaves a zero vector and the creature stays put for that
					// frame.
					if (Mathf.Abs(dirActualMovement.x) <= GConfig.I.HoldingPixelMovementThreshold)
					{
						dirActualMovement.x = 0;
					}

					if (Mathf.Abs(dirActualMovement.y) <= GConfig.I.HoldingPixelMovementThreshold)
					{
						dirActualMovement.y = 0;
					}
					dirActualMovement.Normalize();
				}

				// Snaps the heading to the nearest sector. With 8 directions the sector is 360 / 8
				// = 45, so 30° rounds to 45°; the integer division gives 51 for 7 directions.
				if (GConfig.I.PipsDiscretizeDirections)
				{
					dirActualMovement.Normalize();
					var angle = Vector2.SignedAngle(Vector2.up, dirActualMovement);
					var nAngoli = 360 / GConfig.I.nDirectionsForDiscretization;
					angle = Mathf.RoundToInt(angle / nAngoli) * nAngoli;
					dirActualMovement = Vector2.up.Rotate(angle);
				}

				var speed = _context.creature.CurrentSpeed;
				var oldVelocity = speed * dirActualMovement;
				_context.creature.LatestVelocity = oldVelocity;
				var tmpDeltaPos = Time.deltaTime * oldVelocity;
				// Any component above the threshold moves at least 0.015625 per frame.
				if (GConfig.I.PipsMovingMinimum1Pixel)
				{
					if (Mathf.Abs(tmpDeltaPos.x) > GConfig.I.Minim1PixelMovementThreshold)
					{
						tmpDeltaPos.x = Mathf.Sign(tmpDeltaPos.x) * Mathf.Max(0.015625f, Mathf.Abs(tmpDeltaPos.x));
					}

					if (Mathf.Abs(tmpDeltaPos.y) > GConfig.I.Minim1PixelMovementThreshold)
					{
						tmpDeltaPos.y = Mathf.Sign(tmpDeltaPos.y) * Mathf.Max(0.015625f, Mathf.Abs(tmpDeltaPos.y));
					}
				}

				tmpVillagePos = tmpVillagePos + tmpDeltaPos;
				SetVillagePos(_context, tmpVillagePos, true);

				// A dot of zero or less means the last step reached or passed the endpoint, so the
				// position snaps exactly onto it.
				if (Vector2.Dot((endVillagePos - tmpVillagePos).normalized, (endVillagePos - startVillagePos).normalized) <= 0)
				{
					//Passed end point
					SetVillagePos(_context, endVillagePos);
                    Game.I.audioController.Stop("steps");
					break;
				}

				yield return null;

				while (Pause.On)
				{
					yield return null;
				}	
			}
		}
		// End of movement
		
		if (DEBUG_MOVEMENT)
		{
			Cat.Debug.Log($"{_context.creature.name} ARRIVED at point {endVillagePos}");
		}
	}

	/// <summary>
	/// SetVillagePos and GetVillagePos work in village space; SetVillagePos adds Game.I.WorldPos
	/// before handing the position to the creature.
	/// </summary>
	public void SetVillagePos(MovementBehaviourContext _context, Vector3 p, bool moving = false)
	{
		_context.creature.SetPos(p + Game.I.WorldPos, moving);
	}

	public Vector3 GetVillagePos(MovementBehaviourContext _context)
	{
		return _context.creature.GetVillagePos();
	}

	/// <summary>
	/// ToVillagePos and FromVillagePos are exact inverses, subtracting and adding the same
	/// Game.I.WorldPos offset.
	/// </summary>
	public static Vector3 ToVillagePos(Vector3 p)
	{
		return p - Game.I.WorldPos;
	}
	
	public static Vector3 FromVillagePos(Vector3 p)
	{
		return p + Game.I.WorldPos;
	}
	
	#endregion
}
