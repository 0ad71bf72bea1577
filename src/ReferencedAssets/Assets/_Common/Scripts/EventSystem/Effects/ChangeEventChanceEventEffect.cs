/*
 * Event effect holding an event trait and a chance. Its tooltip shows the trait's name and the
 * chance as a rounded percentage, so 0.25 gives "25%". Performing it yields at once and changes
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChangeEventChanceEventEffect : VoidEventEffect
{
    public EventTrait Trait;
    public float Chance;

    public override string[] TooltipParams
    {
        get { return new string[] { Trait.GetPrettyName(), $"{Mathf.RoundToInt(Chance * 100)}%" }; }
    }

    public override EffectType EffectType => EffectType.EventUnlock;
    public override GameDefinitionType SelectionType => GameDefinitionType.EventDefinition;

    public override System.Collections.IEnumerator Perform(List<VoidGameElement> targets)
    {
        yield break;
    }
}
