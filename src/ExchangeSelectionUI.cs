// The list of a building's production exchanges, shown when the player asks to change what the building produces.
public class ExchangeSelectionUI : HidingMenuHandler
{
    public BuildingProductionUI[] exchangeUIs;
    private Building building;

    public Building Building => building;

    public override void Initialise()
    {
        base.Initialise();
        // Falls back to the child production UIs, inactive ones included, when none are assigned.
        if (exchangeUIs == null || exchangeUIs.Length == 0)
        {
            exchangeUIs = GetComponentsInChildren<BuildingProductionUI>(true);
        }
        foreach (var exchangeUI in exchangeUIs)
        {
            exchangeUI.Initialise();
        }
    }

    public void SetBuilding(Building building)
    {
        this.building = building;
        var bDef = building.definition;
        for (int i = 0; i < exchangeUIs.Length; i++)
        {
            // Only the first NAvailableResourceExchanges slots are shown; for example 2 exchanges
            // with 4 slots shows slots 0 and 1 and hides 2 and 3, while exchanges beyond the slot
            // count get no slot.
            bool used = i < bDef.NAvailableResourceExchanges;
            exchangeUIs[i].SetActive(used);
            if (used)
            {
                exchangeUIs[i].SetDefinition(bDef, i);
            }
        }
        SetPhaseShown();
    }
}
