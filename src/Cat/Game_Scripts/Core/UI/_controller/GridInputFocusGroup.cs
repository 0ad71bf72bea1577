/*
 * Supplies controller neighbours on the map grid. Instead of comparing transform positions, it
 * reads the terrain tile the building placement handler has hovered and returns those of the eight
 * surrounding cells that the grid reports as in bounds.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GridInputFocusGroup : InputFocusGroup<MapTerrain>
{
	/// <summary>
	/// StartFocusing switches input to the game-controls action set for this group.
	/// </summary>
	public override StaticInput.ActionSetHandle ActionHandle => StaticInput.ActionSetHandle.GameControls;

	protected override void RetrieveNeighs(ref MapTerrain left, ref MapTerrain right, ref MapTerrain up, ref MapTerrain down, ref MapTerrain downRight, ref MapTerrain downLeft, ref MapTerrain upRight, ref MapTerrain upLeft, out bool leftSet, out bool rightSet, out bool upSet, out bool downSet, out bool downRightSet, out bool downLeftSet, out bool upRightSet, out bool upLeftSet)
	{
		leftSet = false;
		rightSet = false;
		upSet = false;
		downSet = false;
		downRightSet = false;
		downLeftSet = false;
		upRightSet = false;
		upLeftSet = false;
		// Neighbours come from the hovered tile, not from the group's current button. With nothing
		// hovered every flag stays false, and Update makes no move.
		MapTerrain placementTerrain = Game.I.BuildingPlacementHandler.hoveredTerrain;
		if (placementTerrain == null)
		{
			return;
		}
		Cell c = new Cell(placementTerrain.cell.i, placementTerrain.cell.j);
		// i grows to the right and j grows upward. A direction outside the grid keeps its flag
		// false, so at an edge, presses toward it are ignored.
		if (Game.I.grid.IsInBounds(c.i + 1, c.j))
		{
			right = Game.I.mapController.GetTerrain(c.i + 1, c.j);
			rightSet = true;
		}
		if (Game.I.grid.IsInBounds(c.i - 1, c.j))
		{
			left = Game.I.mapController.GetTerrain(c.i - 1, c.j);
			leftSet = true;
		}
		if (Game.I.grid.IsInBounds(c.i, c.j + 1))
		{
			up = Game.I.mapController.GetTerrain(c.i, c.j + 1);
			upSet = true;
		}
		if (Game.I.grid.IsInBounds(c.i, c.j - 1))
		{
			down = Game.I.mapController.GetTerrain(c.i, c.j - 1);
			downSet = true;
		}
		if (Game.I.grid.IsInBounds(c.i + 1, c.j - 1))
		{
			downRight = Game.I.mapController.GetTerrain(c.i + 1, c.j - 1);
			downRightSet = true;
		}
		if (Game.I.grid.IsInBounds(c.i - 1, c.j - 1))
		{
			downLeft = Game.I.mapController.GetTerrain(c.i - 1, c.j - 1);
			downLeftSet = true;
		}
		if (Game.I.grid.IsInBounds(c.i + 1, c.j + 1))
		{
			upRight = Game.I.mapController.GetTerrain(c.i + 1, c.j + 1);
			upRightSet = true;
		}
		if (Game.I.grid.IsInBounds(c.i - 1, c.j + 1))
		{
			upLeft = Game.I.mapController.GetTerrain(c.i - 1, c.j + 1);
			upLeftSet = true;
		}
	}
}
