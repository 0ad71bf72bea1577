/*
 * Loads every meta definition in Initialise and hands out copies of the list, so callers' changes
 * leave the stored list intact.
 */
using System.Collections.Generic;

public class MetaDefsHandler : MonoSingleton<MetaDefsHandler>
{
    List<MetaDefinition> allDefs;

    public void Initialise()
    {
        allDefs = DataLoader.LoadAllMetaDefinitions(false);
    }

    public int NMetaDefs => allDefs.Count;

    public List<MetaDefinition> GetAllMetaDefs()
    {
        return new List<MetaDefinition>(allDefs);
    }
}
