/*
 * Definition asset that ties an OutStructure prefab to its definition type.
 */
using UnityEngine;

[CreateAssetMenu]
public class OutStructureDefinition : GameElementDefinition
{
    public OutStructure StructurePrefab;
    
    public override GameDefinitionType DefType => GameDefinitionType.OutStructureDefinition;
}
