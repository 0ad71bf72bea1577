/*
 * Makes a creature wander indefinitely within a box around a tile. It uses the creature's home
 * terrain if it has one, and otherwise the terrain under it. Each loop either idles with a voice
 * sound, hovers in place if the creature flies, or walks to a random point in the box. The loop
 * never exits on its own, so it runs until stopped from outside.
 */
using UnityEngine;
using System.Collections;

public class WanderInsideTile : WanderMovement
{

	// Do not use this movement anywhere else to avoid bugs (.*world when using distance to determine wander root of course...)
	protected override IEnumerator IN_PlayCO(MovementBehaviourContext _context)
	{
		_context.creature.ExitBuilding();
		// The box scales with maxWanderInTile: a value of 2 gives x within 0.85 and y within 0.625
		// either side of the centre.
		float wanderSizeX = 0.85f * _context.creature.definition.maxWanderInTile;
		float wanderSizeY = 0.625f*_context.creature.definition.maxWanderInTile;

		Vector3 wanderAroundWorldPos = Vector3.zero;
		Vector3 finalWorldPos = _context.creature.transform.position;
		Vector3 villagePos = MovementBehaviour.ToVillagePos(finalWorldPos);

		ITerrainSelectable targetTerrainSelectable = Game.I.mapController.GetTerrainSelectable(villagePos);
		if(_context.creature.homeTerrain != null)
		{
			targetTerrainSelectable = _context.creature.homeTerrain;
		}

		bool isInner;
		// Outer terrain has no tile centre, so the creature wanders around where it started. Any
		// other terrain is treated as a MapTerrain and its centre is used.
		if(targetTerrainSelectable is MapOuterTerrain)
		{
			// World position, we wander only around point.
			wanderAroundWorldPos = _context.creature.transform.position;
			isInner = false;
		}
		else
		{
			// otherwise we wander inside a cosmic tile
			wanderAroundWorldPos = (targetTerrainSelectable as MapTerrain).transform.position;
			isInner = true;
		}


		while (true)
		{
			// While the creature cannot walk, each frame is skipped without rolling for idle.
			if(_context.creature.CannotWalk())
			{
				yield return null;
			}
			else
			{
				float idleChance = _context.creature.definition.idleChance;
				if(CRandom.I.FloatCosmetic() <= idleChance)
				{
					_context.creature.SetAnimation(AnimChoice.Idle);
					_context.creature.TriggerVoiceSFX();
					yield return new WaitForSeconds(_context.creature.definition.idleDuration) ;
				}
				else if(_context.creature.definition.flying)
				{
					// Stay in place since the creature is flying.
					_context.creature.SetAnimation(AnimChoice.Walk);
					yield return new WaitForSeconds(_context.creature.definition.idleDuration) ;
				}
				else
				{
					if(isInner)
					{
						_context.creature.SetAnimation(AnimChoice.Walk);
						// The centre is reread before every step, so it follows the tile if it
						// moves.
						wanderAroundWorldPos = (targetTerrainSelectable as MapTerrain).transform.position;
						Vector3 worldPos = wanderAroundWorldPos + new Vector3((CRandom.I.FloatCosmetic()*1-0.5f)*wanderSizeX, (CRandom.I.FloatCosmetic()*1-0.5f)*wanderSizeY, 0);
						yield return IN_FinalGoTowardsPointCO(_context, worldPos);
					}
					else
					{
						_context.creature.SetAnimation(AnimChoice.Walk);
						Vector3 worldPos = wanderAroundWorldPos + new Vector3((CRandom.I.FloatCosmetic()*1-0.5f)*wanderSizeX, (CRandom.I.FloatCosmetic()*1-0.5f)*wanderSizeY, 0);
						yield return IN_FinalGoTowardsPointCO(_context, worldPos);
					}

				}
				// Yields one frame after each action before the next roll.
				yield return null;
			}
		}
	}

}
