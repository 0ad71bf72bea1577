using System;

// A definition's unique entity id (its type and id), the fast form of GameElementDefinition.UNIQUE_ENTITY_ID.
[Serializable]
public struct UEID
{
    public GameDefinitionType DefType;
    public int ID;

    public UEID(GameDefinitionType defType, int id)
    {
        DefType = defType;
        ID = id;
    }

    public override string ToString()
    {
        return GameElementDefinition.ToUEID_STATIC(DefType, ID);
    }
}
