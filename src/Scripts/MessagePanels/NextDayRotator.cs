/*
 * Sets this object's local Z rotation to the negated angle, in degrees.
 */
using UnityEngine;

public class NextDayRotator : MonoBehaviour
{
    void Update()
    {
    }

    public void SetAngle(float angle)
    {
        transform.localEulerAngles = new Vector3(0,0, -angle);
    }
}
