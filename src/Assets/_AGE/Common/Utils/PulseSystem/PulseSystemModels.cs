/*
 * Color and kind enums for pulses.
 */
using UnityEngine;


public enum PulseColor
{
    WHITE, BLACK, GREEN, RED,
    GRAY, GRAYDARK,
    YELLOW,
    BLUE,
    GRAYED_OUT, //WHITE,
    BASE, // GREEN,
    PLANNED, // YELLOW,
    DESATURATED,
    /// <summary>
    /// NONE is last, so its value, 12, equals the number of colors before it.
    /// </summary>
    NONE
}


public enum PulseType
{
    Neutral,
    Correct,
    Error
}
