/*
 * Base for effects configured from a parameter GameObject; eventLogic is hidden from the
 * Inspector.
 */
using UnityEngine;

public abstract class ParameterizedFX : SpecialFX
{
    [HideInInspector]
    public EventLogic eventLogic;
    public abstract void UpdateParameters(GameObject parametersGo);
}
