/*
 * Score categories; COUNT is last, so its value, 9, equals the number of categories before it.
 */
using Steamworks;

using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public enum ScoreType
{
    Turn,
    ResearchUnlock,
    PreventedEvent,
    ResourcesProduced,
    CurrentPips,
    CurrentBuildings,
    VanquishedDomains,
    Win,
    ApocalypseCalled,
    COUNT
}
