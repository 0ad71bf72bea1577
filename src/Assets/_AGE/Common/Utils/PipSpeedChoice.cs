/*
 * Movement speed choices with explicit values 0 to 3, and NONE at 4 after them.
 */
using UnityEngine;

public enum PipSpeedChoice
{
    Pause=0,
    Walk=1,
    Run=2,
    RunFast=3,
    NONE = 4
}
