using System.Collections.Generic;
using UnityEngine;

// Holds the expansion definitions (the game's content packs) for the definition lookups.
public class ExpansionController : MonoBehaviour
{
    private List<ExpansionDefinition> allExpansionDefinitions = new List<ExpansionDefinition>();

    public void Initialise()
    {
        allExpansionDefinitions = DataLoader.LoadAllExpansionDefinitions();
    }

    public List<ExpansionDefinition> GetAllExpansionDefinitions()
    {
        return allExpansionDefinitions;
    }
}
