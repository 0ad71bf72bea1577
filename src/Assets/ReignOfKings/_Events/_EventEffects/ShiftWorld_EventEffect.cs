/*
 * Morphs terrain at the edges of the view: it adds TerrainToAdd in a small area at one corner of
 * the view, shifts the world StrengthX cells along x, then removes TerrainToRemove near the
 * opposite corner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShiftWorld_EventEffect : VoidEventEffect {
    public int StrengthX;
    public TerrainDefinition TerrainToRemove;
    public TerrainDefinition TerrainToAdd;

    public override EffectType EffectType => EffectType.TerrainMorph;

    public override GameDefinitionType SelectionType => GameDefinitionType.TerrainDefinition;

    public override IEnumerator Perform(List<VoidGameElement> targets) {
        // The corner is the view centre minus half the grid size on each axis; x1 lies StrengthX +
        // 1 past x0 and y1 one past y0, so StrengthX 2 gives x0 to x0 + 3.
        var x0 = CameraZoomer.I.ViewCenter.x - Grid.GRID_SIZE_X / 2;
        var x1 = x0 + StrengthX + 1;
        var y0 = CameraZoomer.I.ViewCenter.y - Grid.GRID_SIZE_Y / 2;
        var y1 = y0 +1;
        
        Game.I.mapController.FillAreaWithAddition(x0, x1, y0, y1, TerrainToAdd);
        Game.I.mapController.ShiftWorld( StrengthX, 0);

        // ViewCenter is read again after ShiftWorld, this time adding half the grid size to reach
        // the opposite corner.
        x0 = CameraZoomer.I.ViewCenter.x + Grid.GRID_SIZE_X / 2;
        x1 = x0 + StrengthX + 1;
        y0 = CameraZoomer.I.ViewCenter.y + Grid.GRID_SIZE_Y / 2;
        y1 = y0 + 1;

        Game.I.mapController.RemoveAdditionInArea(x0, x1, y0, y1, TerrainToRemove);
      
        yield break;
    }
}
