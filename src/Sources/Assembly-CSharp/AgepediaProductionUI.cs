// The production of a building in the agepedia: its production UI, shown as information from its first exchange.
public class AgepediaProductionUI : GameUIElement
{
    public BuildingProductionUI productionUI;

    public void Initialise()
    {
        productionUI.ShowAsInfo = true;
        productionUI.Initialise();
    }

    public void SetDefinition(BuildingDefinition bDef)
    {
        productionUI.SetDefinition(bDef, 0);
    }
}
