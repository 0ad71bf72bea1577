// The side action that opens the agepedia on the target's definition: the building's, or the terrain's.
public class Info_SideActionButton : SideActionLogic
{
    public GameDefinitionType DefType;

    /// <summary>
    /// Any DefType other than building or terrain, or a missing target, gives null, which hides the
    /// button and makes Action fail.
    /// </summary>
    private GameElementDefinition TargetDefinition
    {
        get
        {
            switch (DefType)
            {
                case GameDefinitionType.BuildingDefinition:
                    return building != null ? building.definition : null;
                case GameDefinitionType.TerrainDefinition:
                    return terrain != null ? terrain.Definition : null;
                default:
                    return null;
            }
        }
    }

    public override bool ShowCheck()
    {
        return TargetDefinition != null;
    }

    public override bool IsRepeatable()
    {
        return false;
    }

    /// <summary>
    /// Reads the target again at click time and returns false without opening the agepedia when it
    /// is null.
    /// </summary>
    public override bool Action(ActionContext context)
    {
        var def = TargetDefinition;
        if (def == null) return false;
        Game.I.eventopedia.MakeAppearAndShowInfoFor(def);
        return true;
    }
}
