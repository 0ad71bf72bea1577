// One choice of an event: its chance and the recap of its effects.
public class ChoiceEffectUI : GameUIElement
{
    public ValuedIconUI chanceUI;
    public EffectRecapUI effectsRecapUI;
}
