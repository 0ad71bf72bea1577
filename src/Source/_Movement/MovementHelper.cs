/*
 * Picks world positions for pips. GetPosOnCircle spreads slot indices over concentric laps around
 * the origin, and GetAllCirclePositions collects one lap around a centre. IsPickableWorldPos
 * checks a single point against non-walking creatures and the walkable grid, and IsPickableCircle
 * requires a whole ring of points to pass that check. The two random-search methods start at a
 * wanted position and random-walk from it until a pickable point or circle is found, falling back
 * to the wanted position if the search throws. Every random value comes from CRandom's cosmetic
 * stream.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class MovementHelper
{
	/// <summary>
	/// Get positions of circles one after the other.
	/// </summary>
	/// <param name="iAngle"></param>
	/// <param name="radius"></param>
	/// <param name="zeroAngle"></param>
	/// <param name="angleDelta"></param>
	/// <returns></returns>
	public static Vector3 GetPosOnCircle(int iAngle, float radius, float zeroAngle, float angleDelta)
	{
		// Returns an offset from the origin, so callers add their own centre. With angleDelta 30,
		// index 13 gives 390 degrees, which marks it as the second lap.
		float currentAngle = zeroAngle + iAngle*angleDelta;

		// The lap number comes from the angle computed with the original delta, so indices 0 to 11
		// at 30 degrees are lap 0 and index 12 starts lap 1.
		int indexInCircle = Mathf.FloorToInt((currentAngle - zeroAngle)/360);
		// Each later lap narrows the spacing by 20% of the original delta, so lap 1 uses 24
		// degrees. The angle is then recomputed with it: index 13 gives 312 degrees before the
		// random rotation.
		angleDelta *= 1 - indexInCircle*0.2f;

		currentAngle = zeroAngle + iAngle*angleDelta;
		// Each lap also moves outward by 0.15625 world units.
		float currentRadius = radius + 0.15625f * indexInCircle;

		if(indexInCircle > 0)
		{
			// For next laps, randomly rotate so that we don't superpose characters.
			currentAngle += CRandom.I.IntCosmetic(360);
		}

		// Introduce a slight variation of 1px
		currentRadius += CRandom.I.IntCosmetic(-2, 2)*ViewGrid.PIXEL;

		// Converts degrees to radians before taking cos and sin. z is always 0.
		currentAngle = currentAngle / 180.0f * Mathf.PI;
		return new Vector3(Mathf.Cos(currentAngle), Mathf.Sin(currentAngle) ,0) * currentRadius;
	}

	/// <summary>
	/// The count is floor(360 / angleDelta), so 30 degrees gives 12 points. All of them stay on lap
	/// 0, but each still gets the 1px radius jitter.
	/// </summary>
	public static List<Vector3> GetAllCirclePositions(Vector3 center, float radius, float zeroAngle, float angleDelta)
	{
		List<Vector3> retPositions = new List<Vector3>();
		float f = 360;
		for (int j = Mathf.FloorToInt(f/angleDelta), i = 0; i < j; i++)
			{
				retPositions.Add(center + GetPosOnCircle(i, radius, zeroAngle, angleDelta) );
			}

		return retPositions;
	}

	/// <summary>
	/// The configured radius is in pixels and is converted to world units here.
	/// </summary>
	public static float PipsAroundRadius
	{
		get
		{
			return ViewGrid.PIXEL*GConfig.I.PipsAroundRadius;
		}
	}

	/// Returns true if nothing stops pips to be there.
	public static bool IsPickableWorldPos(Vector3 worldPos, bool checkCreatures = true, bool checkTerrain = true)
	{
		// Only the terrain checks use the village-space position. The creature distance test uses
		// the raw world position.
		Vector3 calculatedPos = MovementBehaviour.ToVillagePos(worldPos);
		if(checkCreatures)
		{
			// Squared once so it can be compared with SqrMagnitude without a square root. Vector2
			// drops the z difference.
			float dist = ViewGrid.PixelToWorld(16);
			dist *= dist;

			// Only creatures that cannot walk block a point, and only when they are within 16
			// pixels.
			foreach (var c in Game.I.creaturesHandler.GetAllCreatures())
			{
				// Ignore creatures that can walk.
				if(c != null && !c.CanWalk
				   && Vector2.SqrMagnitude(worldPos - c.transform.position) < dist)
				{
					return false;
				}
			}

		}

		if(checkTerrain)
		{
			// A point must be both walkable and visible on the grid.
			if(!Game.I.walkableGrid.CanWalkAtPos(calculatedPos) || !Game.I.walkableGrid.CanSeePos(calculatedPos))
			{
				return false;
			}
		}

		return true;
	}

	public static bool IsPickableCircle(Vector3 center)
	{
		// Samples 12 points at 30 degree steps from angle 0, and all of them must be pickable.
		return GetAllCirclePositions(center, PipsAroundRadius, 0, 30)
			.TrueForAll(worldPos=> IsPickableWorldPos(worldPos));
	}

	/// <summary>
	/// Returns the wanted position unchanged if it already passes. Otherwise it runs a cumulative
	/// random walk from it.
	/// </summary>
	public static Vector3 GetPickablePositionAround(Vector3 wantedWorldPos)
	{
		Vector3 currentPos = wantedWorldPos;

		if(IsPickableWorldPos(wantedWorldPos))
		{
			return currentPos;
		}

		bool foundPos = false;
		float rndFactor = GConfig.I.pickablePositionRandomFactor;
		try
		{
			// Each step adds on top of the previous offset rather than restarting from the wanted
			// position. If SafeDoWhile throws, which it is given 100 iterations as its limit, the
			// catch returns the wanted position even though it is not pickable.
			Code.SafeDoWhile(()=>
		                {
		                    // Random decal around wanted
		                    float dx = (CRandom.I.FloatCosmetic() - 0.5f) * 2;
		                    // The x step spans [-1, 1) times the factor and the y step only half
		                    // that, so the search spreads wider horizontally.
		                    float dy = (CRandom.I.FloatCosmetic() - 0.5f) * 1;

		                    currentPos += new Vector3(dx, dy) * rndFactor;

		                    // A coordinate that leaves the half-grid extent is snapped to 0,
		                    // pulling the walk back to the grid centre line.
		                    if(Mathf.Abs(currentPos.x) > Grid.GRID_WIDTH / 2)
		                    {
		                        currentPos.x = 0;
		                    }

		                    if(Mathf.Abs(currentPos.y) > Grid.GRID_HEIGHT / 2)
		                    {
		                        currentPos.y = 0;
		                    }

		                    if(IsPickableWorldPos(currentPos))
		                    {
		                        foundPos = true;
		                    }
		                },
				// loop as long as we did not find a correct pos
				()=>!foundPos,
				// we rarely need more than 3 tests. Maximum 100.
				safetyLoopBreaker:100);
		}
		catch(Exception)
		{
			Cat.Debug.LogError("No pickable position could be found! Just use the wantedWorldPos anyway for now even if not pickable.");
			return wantedWorldPos;
		}

		return currentPos;
	}

	/// <summary>
	/// Same random walk as GetPickablePositionAround, but each candidate must have its entire
	/// surrounding circle pickable.
	/// </summary>
	public static Vector3 GetRandomPositionForCircle(Vector3 wantedPos)
	{
		Vector3 currentPos = wantedPos;

		if(IsPickableCircle(wantedPos))
		{
			return currentPos;
		}

		bool foundPos = false;
		float rndFactor = GConfig.I.pickablePositionRandomFactor;
		try
		{
			Code.SafeDoWhile(()=>
			                 {
			                 	// Random decal around wanted
			                 	float dx = (CRandom.I.FloatCosmetic() - 0.5f) * 2;
			                 	float dy = (CRandom.I.FloatCosmetic() - 0.5f) * 1;

			                 	currentPos += new Vector3(dx, dy) * rndFactor;

			                 	if(Mathf.Abs(currentPos.x) > Grid.GRID_WIDTH / 2)
			                 	{
			                 		currentPos.x = 0;
			                 	}

			                 	if(Mathf.Abs(currentPos.y) > Grid.GRID_HEIGHT / 2)
			                 	{
			                 		currentPos.y = 0;
			                 	}

			                 	if(IsPickableCircle(currentPos))
			                 	{
			                 		foundPos = true;
			                 	}
			                 },
				// loop as long as we did not find a correct pos
				()=>!foundPos,
				// we rarely need more than 3 tests. Maximum 100.
				safetyLoopBreaker:100);
		}
		catch(Exception e)
		{
			Debug.LogError(e.Message);
			Debug.LogError("Fallback to wantedPos");

			return wantedPos;
		}

		return currentPos;
	}

	public static Vector3 GetRandomOnGridPosition()
	{
		// Each axis is a random fraction in [-0.5, 0.5] of the grid size, giving a point inside
		// the grid centred on the origin. The negation on x only mirrors that symmetric range.
		return new Vector3(CRandom.I.FloatCosmetic(-0.5f,0.5f) * - Grid.GRID_WIDTH,
		                   CRandom.I.FloatCosmetic(-0.5f,0.5f) * Grid.GRID_HEIGHT);
	}
}
