/*
 * Sky object kinds numbered 0 to 11 in order, with NONE set apart at 1000.
 */
using UnityEngine;

public enum SkyObjectType
{
    Moon_Full,
    Moon_Half,
    Sun_Simple,
    Rainbow,
    Eclipse,
    Moon_Red,
    Stars,
    Just_Sky,
    Falling_Star,
    Two_moons,
    Sun_Heat,
    Sun_Frozen,

    NONE = 1000,
}
