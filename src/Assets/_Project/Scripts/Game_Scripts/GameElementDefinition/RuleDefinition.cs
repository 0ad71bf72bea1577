/*
 * Definition asset that only reports the RuleDefinition type.
 */
using UnityEngine;

[CreateAssetMenu]
public class RuleDefinition : GameElementDefinition
{
    public override GameDefinitionType DefType => GameDefinitionType.RuleDefinition;
}
