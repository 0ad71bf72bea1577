/*
 * Moves the selected creatures to a destination chosen by a fixed priority of inspector flags. In
 * order, these are: the first creature's current position, a custom world position, a random point
 * on a map edge, the first target, the shared target, an activable building of a definition, a
 * terrain of a definition, or a waypoint. The waypoint is custom, at the first creature, or
 * random. Point destinations go through InternalGoToPos, which can shift the point to a pickable
 * spot and sends each creature to a slot around it. AnimateAllCO clears pause logic, issues the
 * moves, then blocks new move requests while it optionally waits for arrival.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cat;
using Debug = Cat.Debug;


public class MoveToWaypointMiniAnimation : AbstractMiniAnimation
{


    [Header("Shared Parameters")]
    public bool SuperRunSpeed;
    public bool ignoreWalkability;
    public float perTargetDelay; // will affect the delay at each target, not only the first one
    public WaypointSlotPosition waypointSlotPosition;
    public bool eachToItsOwnWaypoint;
    public bool waitForArrival = true;

    [Header("Choice - Specific Targets")]
    public bool goDirectlyToFirstTarget;
    public BuildingDefinition goToBuildingDef;
    public TerrainDefinition goToTerrainDefinition;
    public bool goToSharedTarget;

    public Waypoint customWaypoint;
    [Header("Choice - Waypoint")]
    public bool waypointCloseToTarget = true;
    public float tolerance;// only for forced shared taget (default 0)
    public bool unobstructedVision = true;

    [Header("Custom position")]
    public bool useCustomPosition;
    public Vector3 customWorldPos = Vector3.zero;
    public bool keepSameY = true;

    [Header("Current position")]
    public bool useCurrentPosition;

    [Header("Edge Position")]
    public bool useEdgePosition;
    public SpawnPosition targetEdge;
    public SpawnLevel edgeLevel;
    public bool keepSameX;

    /// <summary>
    /// Slots claimed during one InternalGoToPos call. The set is cleared at the start of each call
    /// and passed to every creature's Do_TravelAroundPoint in that call.
    /// </summary>
    HashSet<int> sharedChosenSlots = new HashSet<int>();

    void OnValidate()
    {
        if (!gameObject.scene.IsValid()) return;
        if (GetComponentInParent<StartSequenceGeneralAnimation>() == null) return;

        // The naming checks the flags in the same order MoveToTargetCO does, so the object's name
        // shows which destination wins when several flags are set.
        name = "MoveTo_";
        if (useCurrentPosition)
        {
            name += "CurrentPos";
            return;
        }
        if (useCustomPosition)
        {
            name += "CustomPos";
            return;
        }
        if (useEdgePosition)
        {
            name += $"edge_{targetEdge}";
            return;
        }
        if (goDirectlyToFirstTarget)
        {
            name += "first_target";
            return;
        }

        if (goToSharedTarget)
        {
            name += "shared";
            return;
        }

        else if (goToBuildingDef)
        {
            name += goToBuildingDef.name;
            return;
        }
        else if (goToTerrainDefinition)
        {
            name += goToTerrainDefinition.name;
            return;
        }
        else if (customWaypoint != null)
        {
            name += $"WP_{customWaypoint.pos}";
            return;
        }
        else if (waypointCloseToTarget)
        {
            name += "WP_CloseToTarget";
            return;
        }

        name += "WP_Random";

    }





    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        foreach (var item in creatures)
        {
            item.ClearPauseLogic();
        }

        yield return MoveToTargetCO(creatures, targets, data);

        // The forced ultra-fast speed is applied only after MoveToTargetCO has issued every travel
        // order and waited out any perTargetDelay.
        if (SuperRunSpeed)
        {
            foreach (var item in creatures)
            {
                item.SetForcedSpeed(GConfig.I.UltraFastRunSpeed);
            }
        }


        // this is because we wanna wait till the animation ends, but even includes the last part of sprites turning and not only moving. So we put a pause
        foreach (var c in creatures) c._canAcceptNewMoveRequests = false;

        // The wait yields one frame first, so the moving check starts on the next frame. Without
        // waitForArrival, move requests are re-enabled immediately.
        if (waitForArrival)
        {
            yield return null;
            yield return CreaturesHandler.AnyCreatureIsStillMovingCO(creatures);
        }


        foreach (var c in creatures) c._canAcceptNewMoveRequests = true;
    }

    IEnumerator MoveToTargetCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {

        if (useCurrentPosition)
        {
            // This overwrites the serialized customWorldPos field with the first creature's
            // position, so the field keeps that value after the step.
            customWorldPos = creatures[0].transform.position;
            yield return InternalGoToPos(creatures, customWorldPos, !ignoreWalkability);
            yield break;
        }
        if (useCustomPosition)
        {
            yield return InternalGoToPos(creatures, customWorldPos, !ignoreWalkability);
            yield break;
        }

        if (useEdgePosition)
        {
            // The edge point is a random grid point on the chosen edge and level, optionally
            // taking the first creature's X and/or Y, then shifted by Game.I.WorldPos. keepSameY
            // defaults to true, so Y follows the creature unless it is cleared.
            var pos = Game.I.grid.GetRandomGridPoint(targetEdge, edgeLevel);
            if (keepSameX)
            {
                pos.x = creatures[0].transform.position.x;
            }
            if (keepSameY)
            {
                pos.y = creatures[0].transform.position.y;
            }
            pos += Game.I.WorldPos;

            DebugUtils.DrawX(pos, Color.magenta, 1, 10);
            yield return InternalGoToPos(creatures, pos, !ignoreWalkability);
            yield break;
        }
        if (goDirectlyToFirstTarget)
        {
            if (targets.Count == 0)
            {
                Debug.LogError("Trying to mvo with zero targets! Skip");
                yield break;
            }

            // The first target's exact position is used, with pickability adjustment turned off.
            yield return InternalGoToPos(creatures, targets[0].transform.position, false);
        }
        else
        {
            if (goToSharedTarget)
            {
                if (data.sharedTargetGO == null)
                {
                    Debug.LogError("No shared target go could be found!");
                    yield break;
                }
                // Terrain shared targets use a fixed tolerance of 1.5 in place of the configured
                // tolerance.
                float sharedTolerance = tolerance;
                if (data.sharedTargetGO.GetComponent<MapTerrain>())
                {
                    sharedTolerance = 1.5f;
                }
                for (int i = 0; i < creatures.Count; i++)
                {
                    // The delay runs before each creature's order, including the first. With 3
                    // creatures and 0.5 s, the last one starts after 1.5 s.
                    if (perTargetDelay > 0) yield return new WaitForSeconds(perTargetDelay);
                    creatures[i].Do_TravelTowardsTransform(data.sharedTargetGO.transform, PipSpeedChoice.NONE, sharedTolerance);
                }
            }
            else if (goToBuildingDef)
            {

                // If no activable building matches, no creature moves and nothing is logged. Each
                // creature's index is passed so it gets its own spot in front.
                var b = Game.I.buildingsHandler.GetActivableBuildingByDefinition(goToBuildingDef);
                if (b != null)
                {
                    for (int i = 0; i < creatures.Count; i++)
                    {
                        if (perTargetDelay > 0) yield return new WaitForSeconds(perTargetDelay);
                        creatures[i].Do_TravelInFrontOfBuilding(b, i);

                    }
                }

            }
            else if (goToTerrainDefinition)
            {
                var t = Game.I.mapController.GetTerrainByDefinition(goToTerrainDefinition);
                if (t == null)
                {
                    Debug.LogError("No terrain found of def " + goToTerrainDefinition.name + ". Do not go anywhere then.");
                    yield break;
                }
                for (int i = 0; i < creatures.Count; i++)
                {
                    if (perTargetDelay > 0) yield return new WaitForSeconds(perTargetDelay);
                    creatures[i].Do_TravelTowardsTransform(t.transform, PipSpeedChoice.NONE, 0f);

                }
            }
            else
            {
                // This is the waypoint fallback. An empty creature list with waypointCloseToTarget
                // logs an error and falls back to a random grid position. The resulting point goes
                // through InternalGoToPos with pickability checked.
                var wp = Vector3.zero;
                if (customWaypoint != null)
                {
                    wp = customWaypoint.pos;
                }
                else if (waypointCloseToTarget)
                {
                    if (creatures.Count == 0)
                    {
                        Debug.LogError("Cannot find target!! Creatures are zero!");
                        wp = MovementHelper.GetRandomOnGridPosition();
                    }
                    else
                    {
                        wp = creatures[0].transform.position;
                    }

                }
                else
                {
                    wp = MovementHelper.GetRandomOnGridPosition();
                }
                yield return InternalGoToPos(creatures, wp);
            }
        }
    }

    IEnumerator InternalGoToPos(List<Creature> creatures, Vector3 targetWorldPos, bool checkPickability = true)
    {
        DebugUtils.DrawX(targetWorldPos, Color.red, 1f, 0.2f);
        // With more than one creature, the point is replaced by a random position for a circle. A
        // single creature gets a pickable position around the point.
        if (checkPickability)
        {
            if (creatures.Count > 1)
            {
                targetWorldPos = MovementHelper.GetRandomPositionForCircle(targetWorldPos);
            }
            else
            {
                targetWorldPos = MovementHelper.GetPickablePositionAround(targetWorldPos);
            }
        }

        DebugUtils.DrawX(targetWorldPos, Color.green, 1f, 0.2f);


        Waypoint wp = null;

        sharedChosenSlots.Clear();
        for (int iCreature = 0; iCreature < creatures.Count; iCreature++)
        {

            // Each creature then looks up the waypoint closest to itself, which overrides
            // targetWorldPos. Otherwise wp stays null and all creatures share the computed point.
            if (eachToItsOwnWaypoint && waypointCloseToTarget)
            {
                wp = Game.I.walkableGrid.GetClosestWaypoint(creatures[iCreature].transform.position, unobstructedVision, false);
            }
            if (perTargetDelay > 0) yield return new WaitForSeconds(perTargetDelay);

            if (wp != null) targetWorldPos = wp.pos;

            if (waypointSlotPosition == WaypointSlotPosition.FaceTargets)
            {
                // Creatures listed among the latest general animation's actual targets take the
                // right rows, and all others take the left rows.
                bool targetingLeft = StartSequenceGeneralAnimation.StaticLatestData.actualTargets.Contains(creatures[iCreature]);
                var selectedSide = targetingLeft ? WaypointSlotPosition.RightRows : WaypointSlotPosition.LeftRows;
                creatures[iCreature].Do_TravelAroundPoint(targetWorldPos, iCreature, selectedSide, creatures.Count, ignoreWalkability, sharedChosenSlots, 0, false);
            }
            else
            {
                var slotPosition = waypointSlotPosition;
                if (creatures.Count == 2 && waypointSlotPosition == WaypointSlotPosition.FrontFacing)
                {
                    // to avoid having the duo superimposed in the same waypoint the 'FrontFacing' will have an alternative when dealing with 2 pips aggregation 
                    slotPosition = WaypointSlotPosition.FrontFacing_TwoPips;
                }
                creatures[iCreature].Do_TravelAroundPoint(targetWorldPos, iCreature, slotPosition, creatures.Count, ignoreWalkability, sharedChosenSlots, 0, false);
            }
        }
    }





}
