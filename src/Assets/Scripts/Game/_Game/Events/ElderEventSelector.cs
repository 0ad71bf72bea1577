/*
 * Targets the single elder: the candidate list is always Game.I.elder alone, and selection returns
 * it whether or not checkOnly is set.
 */
using System.Collections.Generic;

public class ElderEventSelector : AliveEventSelector<Elder>
{
    public override GameDefinitionType DefinitionType => GameDefinitionType.ElderDefinition;

    public override List<Elder> GetPossibleTargets()
    {
        return new List<Elder> { Game.I.elder };
    }

    protected override List<Elder> SelectInternal(bool checkOnly)
    {
        return GetPossibleTargets();
    }
}
