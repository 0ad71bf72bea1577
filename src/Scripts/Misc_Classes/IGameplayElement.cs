/// <summary>
/// A game element with a definition and traits of its own (a building, a creature, a terrain).
/// </summary>
public interface IGameplayElement
{
    GameElementDefinition Definition { get; }
    DynamicTraits DynamicTraits { get; }
    void AddDynamicTrait(ParameterizedTrait ptr, int duration = 0);
    void AddTag(TraitDefinition tagTrait, int level, GameElementDefinition gedTarget, GameElementDefinition gedCondition, LabelDefinition labelDef = null);
    void RefreshTraitsUI();
}
