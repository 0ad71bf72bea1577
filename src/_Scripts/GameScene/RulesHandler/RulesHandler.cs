/*
 * Loads all rule definitions once in Initialise; GetAllRuleDefs returns a new list, so changing it
 * leaves the stored one intact.
 */
using Cat;
using System.Collections.Generic;

public class RulesHandler : MonoSingleton<RulesHandler>
{
    List<RuleDefinition> allDefs;
    public void Initialise()
    {
        allDefs = DataLoader.LoadAllRulesDefinitions(false);
    }

    public int NRules => allDefs.Count;

    public List<RuleDefinition> GetAllRuleDefs()
    {
        return new List<RuleDefinition>(allDefs);
    }
}
