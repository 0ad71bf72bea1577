using UnityEngine;

// The tag of a kind of events (weather, raids...): events carry it, buildings and pips attract or repel it
public class EventTrait : ParameterizableTraitDefinition
{
    [Header("Event Trait")]
    public EventTag eventTag;
    public bool IsWeatherTag;
    public Alignment Alignment;

    public override TraitType TraitType => TraitType.Event_Tag;

    public override GameDefinitionType AssignedToType { get => GameDefinitionType.EventDefinition; }

    public override Sprite SpecificIcon => explainSpriteB != null ? explainSpriteB : explainSprite;

    public override EventTrait ActualEventTrait(int[] pars) => this;
}
