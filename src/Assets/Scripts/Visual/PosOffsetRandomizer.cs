/*
 * Moves its object once to a random offset from its starting position, optionally snapped to the
 * grid, and then removes itself.
 */
using UnityEngine;

public class PosOffsetRandomizer : MonoBehaviour {
    public int RndPixelOffsetX = 4;
    public int RndPixelOffsetY = 4;

    public bool onGrid;

    Ref<Vector3> originPos;

    public void Awake () {
        if (originPos.isNull) {
            originPos.Set(transform.position);
        }

        Vector3 pos = originPos.reference;
        // Each roll is scaled by 0.015625, so a roll of 3 moves 0.046875 units.
        pos.x += CRandom.I.Int(-RndPixelOffsetX, RndPixelOffsetX) * 0.015625f;
        pos.y += CRandom.I.Int(-RndPixelOffsetY, RndPixelOffsetY) * 0.015625f;

        if (onGrid) {
            pos = Game.I.grid.FixPosDepthOnGrid(pos);
            pos = ViewGrid.Align(pos);
        }

        transform.position = pos;
        // Destroying only this component, not the object, makes the offset a one-time change.
        Destroy(this); 
    }
}
