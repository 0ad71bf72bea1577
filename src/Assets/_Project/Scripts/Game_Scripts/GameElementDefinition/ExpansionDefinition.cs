/*
 * Expansion definition asset whose icon comes from its serialized sprite.
 */
using UnityEngine;

[CreateAssetMenu]
public class ExpansionDefinition : GameElementDefinition
{
    [Header("Expansion")]
    public Sprite icon;

    public override GameDefinitionType DefType => GameDefinitionType.ExpansionDefinition;

    public override Sprite SpecificIcon => icon;
}
