/*
 * Stores its event definition in the shared static SteerChoiceEventEffect.ChosenEvent when it
 * runs, then waits one frame.
 */
using System.Collections;
using System.Collections.Generic;

public class ChooseEvent_EventEffect : VoidEventEffect
{
    public EventDefinition ChosenEventDef;

    public override EffectType EffectType => EffectType.Choice;

    public override GameDefinitionType SelectionType
    {
        get { return GameDefinitionType.EventDefinition; }
    }

    public override IEnumerator Perform(List<VoidGameElement> targets)
    {
        SteerChoiceEventEffect.ChosenEvent = this.ChosenEventDef;
        yield return null;
    }
    
}
