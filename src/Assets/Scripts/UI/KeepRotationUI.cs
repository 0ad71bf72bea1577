/*
 * Each LateUpdate resets world rotation to zero, cancelling any rotation inherited from parents.
 */
using UnityEngine;

public class KeepRotationUI : AbstractVisualKeeper
{
    void LateUpdate()
    {
        transform.eulerAngles = Vector3.zero;
    }
}
