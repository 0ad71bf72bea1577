/*
 * Before base initialisation, sets position deltas of 300 down, zero, and maxHeight up.
 */
using UnityEngine;

public class BottomMenuHandler : HidingMenuHandler
{
    protected float maxHeight = 2f;
    
    public override void Initialise()
    {
        SetPositionDeltas(Vector3.up * -300, Vector3.zero, Vector3.up * maxHeight);
        
        base.Initialise();
    }
}
