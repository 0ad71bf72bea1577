/*
 * Wave kinds; None is 0xFF, outside the 1 to 3 range of the real kinds.
 */
using UnityEngine;

public enum WaveType
{
    None = 0xFF,
    World = 0x01,
    Sea = 0x02,
    Edges = 0x03
}
