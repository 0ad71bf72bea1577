// A kind of definition listed in the Agepedia and the unlocks: a definition type, and for traits their trait type
public struct GameDefSelection
{
    public static readonly GameDefSelection NONE = new GameDefSelection(GameDefinitionType.NONE);

    public GameDefinitionType DefType;
    public TraitType TraitType;
    public bool IsLocked;

    public GameDefSelection(GameDefinitionType defType, TraitType traitType = TraitType.NONE)
    {
        DefType = defType;
        TraitType = traitType;
        IsLocked = false;
    }
}
