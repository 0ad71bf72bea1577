/*
 * Two scenario kinds: main scale and temperature.
 */
using UnityEngine;

public enum ScenarioType
{
    MainScale,
    Temperature
}
