/*
 * One timed step of a cutscene building's animation and smoke cycle.
 */
using UnityEngine;

public class CutsceneBuildingParams : MonoBehaviour
{
    public float duration = 1f;
    public bool activated = true;
    public bool animated = true;
}
