using UnityEngine;

// A god of the village's faith (its Agepedia entry; gods are loaded from their own definitions folder).
[CreateAssetMenu]
public class GodDefinition : GameElementDefinition
{
    public override GameDefinitionType DefType => GameDefinitionType.GodDefinition;
}
