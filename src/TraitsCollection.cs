using System;

// A list of traits kept together, such as an elder's
[Serializable]
public class TraitsCollection
{
    public TraitDefinition[] traits = new TraitDefinition[0];
}
