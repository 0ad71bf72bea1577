/*
 * Starts from every creature in the game's creatures handler and picks among the possible targets
 * through EventSelectorHelper.SelectNumberGeneric.
 */
using System.Collections.Generic;

public class RandomCreatureEventSelector : CreatureEventSelector
{
    protected override List<Creature> GetInitialConditionTargets()
    {
        return Game.I.creaturesHandler.GetAllCreatures();
    }

    protected override List<Creature> SelectInternal(bool checkOnly)
    {
        return EventSelectorHelper.SelectNumberGeneric(GetPossibleTargets(), this);
    }
}
