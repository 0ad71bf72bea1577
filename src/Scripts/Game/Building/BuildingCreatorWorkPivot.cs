/*
 * Holds animation choices and a stay time for a work spot.
 */
using UnityEngine;

public class BuildingCreatorWorkPivot : MonoBehaviour
{
    public AnimChoice[] anims;
    public float stayTime;
}
