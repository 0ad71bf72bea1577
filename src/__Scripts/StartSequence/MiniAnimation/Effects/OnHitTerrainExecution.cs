/*
 * Each physics step maps this object's position to a grid cell. The first time it enters a given
 * terrain, it asks the event controller to run the owning event's effects on that terrain.
 */
using Cat;
using System.Collections.Generic;
using UnityEngine;


public class OnHitTerrainExecution : MonoBehaviour
{
    [HideInInspector] public EventLogic eventLogic;



    /// <summary>
    /// Terrains already handled. Each terrain triggers its effects at most once per component,
    /// because this list is never cleared.
    /// </summary>
    List<MapTerrain> traversedTerrains = new List<MapTerrain>();
    private void FixedUpdate()
    {
        var cell = Game.I.grid.PosToCell(MovementBehaviour.ToVillagePos(transform.position));
        if (cell == null)
        {
            return;
        }

        var terrain = Game.I.mapController.GetTerrain(cell);
        if (!traversedTerrains.Contains(terrain))
        {
            traversedTerrains.Add(terrain);
            Game.I.eventController.ExecuteEffectsOnTerrain(eventLogic, terrain);
        }
    }
}
