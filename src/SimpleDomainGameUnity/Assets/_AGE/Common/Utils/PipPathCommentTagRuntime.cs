/*
 * Speech balloon icon kinds ending in a MAX count, and a serializable pair of a number and pip
 * selection filters.
 */
using System;
using UnityEngine;


public enum SpeakBalloonType
{
    none,angry,surprise,question,babble,talk,sleep,speechless,sing,love,yes,no,
    happy,sad,arrow,horns,death,weather,god,shit,cat,wolf,batman,crown,
    cake,star,icon,scale,def,
    /// <summary>
    /// MAX is 29, which equals the number of balloon kinds before it.
    /// </summary>
    MAX
}

[Serializable]
public  struct StartPipSelection
{
    public int Number; //or modifier
    public PipSelectionFilters Filters;
}
