/*
 * Definition asset that only reports the MetaDefinition type.
 */
using UnityEngine;

[CreateAssetMenu]
public class MetaDefinition : GameElementDefinition
{
    public override GameDefinitionType DefType => GameDefinitionType.MetaDefinition;
}
