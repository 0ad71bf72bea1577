/*
 * Sets the three position deltas (0, 200, 0), zero and (0, -2, 0) before the base initialisation
 * runs.
 */
using UnityEngine;

public class TopMenuHandler : HidingMenuHandler
{
    protected float maxHeight = 2f;
    public override void Initialise()
    {
        SetPositionDeltas(Vector3.down * -200f, Vector3.zero, Vector3.down * maxHeight);
        base.Initialise();
    }
}
