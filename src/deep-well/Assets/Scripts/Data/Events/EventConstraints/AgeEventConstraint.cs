/*
 * Passes only while the current elder definition's ID matches elderDef's ID, leaving errorStr
 * empty.
 */
using UnityEngine;

public class ElderEventConstraint : EventConstraint
{
    public ElderDefinition elderDef;

    public override bool CheckValidity(bool continuousState, out string errorStr)
    {
        errorStr = "";
        return Game.I.elderDefinitionHandler.GetCurrentElderDefinition().ID == elderDef.ID;
    }
}
