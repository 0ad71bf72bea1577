/*
 * On every enable, nudges each direct child by a random number of 0.015625 steps, up to
 * pixelOffset, on each axis, then aligns it with ViewGrid. The offsets add to the child's current
 * position.
 */
using UnityEngine;

public class ChildPositionRandomizer : MonoBehaviour {
    public int pixelOffset = 4;
    
    public void OnEnable () {
        foreach (Transform child in transform) {
            Vector3 pos = child.localPosition;
            pos.x += CRandom.I.Int(-pixelOffset, pixelOffset) * 0.015625f;
            pos.y += CRandom.I.Int(-pixelOffset, pixelOffset) * 0.015625f;
            child.localPosition = ViewGrid.AlignWorld(pos);
        }
    }
}
