/*
 * Four seasons numbered 0 to 3, then APOCALYPSE at 4, and NONE set apart at -1.
 */
using UnityEngine;

public enum Season
{
    SPRING,
    SUMMER,
    AUTUMN,
    WINTER,
    APOCALYPSE,
    NONE = -1
}
