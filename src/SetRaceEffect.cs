/*
 * Sets each target pip's race to raceDefinition, resurrecting any dead pip before the change.
 */
using System.Collections;
using System.Collections.Generic;
 
 
public class SetRaceEffect : PipoEventEffect
{
    public RaceDefinition raceDefinition;

    public override EffectType EffectType => EffectType.PipMorph;

    public override IEnumerator Perform(List<Pipo> targets)
    {
        foreach (Pipo pipo in targets)
        {
            if (pipo.IsDead())
                pipo.Resurrect();
            
            pipo.SetRace(this.raceDefinition);
        }

        // Yields one null step, after all targets have been changed.
        yield return null;

    }

    public override string[] TooltipParams => new string[1]{ this.raceDefinition.GetPrettyName(false) };
}
