using System.Collections.Generic;
using UnityEngine;

// The definitions of one type, gathered in one asset under Resources/DefHolders for DataLoader
public class DefinitionsHolder : ScriptableObject
{
    public List<GameElementDefinition> List = new List<GameElementDefinition>();
}
