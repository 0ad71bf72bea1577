/*
 * Chooses a slot position near worldPoint for one of several creatures arriving together, using
 * the layout named by waypointSlotPosition. It then travels there and faces back towards the
 * point. Slot indices are scanned upward from slotIndex, skipping any already in
 * sharedChosenSlots, until a pickable position is found. The chosen slot is recorded in that set
 * so later movements sharing it pick different spots. After 250 failed tries it restarts ignoring
 * pickability, and after 500 it falls back to worldPoint itself.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

public class TravelAroundPointMovement : MovementBehaviour
{
	public Vector3 worldPoint;
	public bool ignoreWalkability;
	/// <summary>
	/// Starting slot for the scan. The slot actually used can be higher.
	/// </summary>
	public int slotIndex;
	public WaypointSlotPosition waypointSlotPosition;
	/// <summary>
	/// Sets the circle spacing and the Line layout width.
	/// </summary>
	public int nTogether = 1;
	/// <summary>
	/// The set of chosen slot so far. Must be shared with other TravelToPointMovement taking place at the time.
	/// </summary>
	public HashSet<int> sharedChosenSlots;

	/// <summary>
	/// When positive, replaces the default quarter-unit slot spacing with this many pixels.
	/// </summary>
	public int overridenSpan;

	/// <summary>
	/// When true, the first candidate is accepted without a pickability test. It is also set to
	/// true by the scan after repeated failures.
	/// </summary>
	public bool ignorePosPicking = false;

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
		Vector3 finalWorldPos;
		float span = MovementHelper.PipsAroundRadius;
		float anglePerSlot = 30;

		if(nTogether > 1)
		{
			// Spreads the group evenly over one lap, capped at 8 per lap: 3 together gives 120
			// degrees and 10 gives 45.
			anglePerSlot = 360 / Mathf.Min(nTogether, 8);
		}

		float zeroAngle = 0;

		float scaleSlotPos = 1f / 4f;

		if(overridenSpan > 0)
		{
			scaleSlotPos = ViewGrid.PIXEL*overridenSpan;
		}

		finalWorldPos = Vector3.zero;

		DebugUtils.DrawX(worldPoint, Color.cyan, 1.0f);

		bool hasPickablePosition = false;

        // Shared slots are skipped without using up the safety budget, so only tested candidates
        // count towards it.
        int currentSlot = slotIndex;
		int safety = 500;

		while(!hasPickablePosition)
		{
			if(sharedChosenSlots != null && sharedChosenSlots.Contains(currentSlot)) // Skip already picked slot
			{
				currentSlot++;
				continue;
			}

			// Row-major grid with 3 rows: slot 7 gives row 1 and column 2.
			int nRow = 3;
			int iRow = currentSlot % nRow;
			int iCol = currentSlot / nRow;
			bool additionalTest = false;
			// Once half the budget is spent, the scan restarts at slotIndex and accepts the next
			// unskipped slot regardless of pickability.
			if(safety < 250 && !ignorePosPicking)
			{
				Cat.Debug.LogWarning("Could not find pickable position. Restart with unpickable instead");
				currentSlot = slotIndex;
				ignorePosPicking = true;
				continue;
			}
			switch (waypointSlotPosition)
			{
				case WaypointSlotPosition.Center:
					finalWorldPos = worldPoint;
					break;
				case WaypointSlotPosition.LeftRows:
					// we have to find an empty physical slotOffset.
					finalWorldPos = worldPoint +
					                Vector3.left * (span + scaleSlotPos*iCol) +
					                Vector3.down * (scaleSlotPos*iRow);
					break;
				case WaypointSlotPosition.RightRows:
					finalWorldPos = worldPoint +
					                Vector3.right * (span +  scaleSlotPos*iCol) +
					                Vector3.down * (scaleSlotPos*iRow);
					break;

				// The first pip of the pair takes the right side, and that slot counts only if the
				// mirrored left spot is free too. A later pip mirrors the first recorded slot onto
				// the left and continues from the slot after it.
				case WaypointSlotPosition.FrontFacing_TwoPips:
					if(sharedChosenSlots.Count == 0)
					{
                        iRow = (currentSlot / 2) % nRow;
                        iCol = (currentSlot / 2) / nRow;

                        Vector3 leftPos = worldPoint +
							-1.0f * Vector3.right * (span +  scaleSlotPos*iCol) +
										Vector3.down * (scaleSlotPos*iRow);
						finalWorldPos = worldPoint +
										1.0f * Vector3.right * (span +  scaleSlotPos*iCol) +
										Vector3.down * (scaleSlotPos*iRow);
						if(!MovementHelper.IsPickableWorldPos(leftPos))
						{
							additionalTest = true;
						}
					}
					else
					{
						var index = sharedChosenSlots.First();
						currentSlot = index+1;

                        iRow = (index / 2) % nRow;
                        iCol = (index / 2) / nRow;


                        finalWorldPos = worldPoint +
										-1.0f * Vector3.right * (span +  scaleSlotPos*iCol) +
										Vector3.down * (scaleSlotPos*iRow);
					}

					break;
				case WaypointSlotPosition.FrontFacing:
					// Slots come in pairs: even slots go to the right and odd slots to the left.
					// Slot 5 is pair 2, which gives row 2, column 0, on the left.
					iRow = (currentSlot / 2) % nRow;
					iCol = (currentSlot / 2) / nRow;

					int sideFactor = currentSlot % 2 == 0 ? 1 : -1;

					finalWorldPos = worldPoint +
					                sideFactor * Vector3.right * (span +  scaleSlotPos*iCol) +
					                Vector3.down * (scaleSlotPos*iRow);
					break;

					case WaypointSlotPosition.Circle:
					finalWorldPos = worldPoint +
					                MovementHelper.GetPosOnCircle(currentSlot, span, zeroAngle, anglePerSlot);
					break;

					// Slot 0 stands on the point itself, and the remaining slots fill the circle
					// starting from circle index 0.
					case WaypointSlotPosition.CircleAroundFirst:
						if(currentSlot == 0)
						{
							finalWorldPos = worldPoint;
						}
						else
						{
						finalWorldPos = worldPoint +
					   MovementHelper.GetPosOnCircle(currentSlot - 1, span, zeroAngle, anglePerSlot);
						}
					break;

				case WaypointSlotPosition.Line:
					int nInLine = nTogether;
					// Centres the line on the point: 3 together gives slots 0, 1 and 2 offsets of
					// -1, 0 and +1 times the spacing.
					finalWorldPos = worldPoint + Vector3.right * ((-(nInLine-1)/2.0f + currentSlot) * scaleSlotPos) ;
					break;
			}


			// additionalTest carries the failed left-side check from FrontFacing_TwoPips.
			if(ignoreWalkability || ignorePosPicking || (MovementHelper.IsPickableWorldPos(finalWorldPos) && !additionalTest))
			{
				hasPickablePosition = true;
				break;
			}

            currentSlot++;
			safety--;
			if(safety <= 0)
			{
				break;
			}
		}


		if(!hasPickablePosition)
		{
			Cat.Debug.LogError("Could not find a slot position. Just pick the worldPoint instead, even if not available");
			finalWorldPos = worldPoint;
			if(sharedChosenSlots != null)
			{
				// The fallback records slot 0 so other movements sharing the set will skip it.
				sharedChosenSlots.Add(0);
			}
		}
		else
		{
			if(sharedChosenSlots != null)
			{
				sharedChosenSlots.Add(currentSlot);
			}
		}


		DebugUtils.DrawPlus(finalWorldPos, Color.black, 1.0f, 0.1f);

		// A creature placed right of the point faces right.
		bool facingRight = finalWorldPos.x > worldPoint.x;
		yield return In_TravelToPointThenFace(_context, finalWorldPos, facingRight, ignoreWalkability);
	}


}
