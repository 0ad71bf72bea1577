/*
 * Fills a panel from a building definition, and optionally a live building, then moves it to an
 * anchor. The definition and building stay readable until HideAndDeselect clears them.
 */
using UnityEngine;

// The information panel of a building definition, shown beside the button, building or research it was asked for:
// its name, costs, production and traits.
public class BuildingViewerInfo : GameUIElement
{
    public TextUI nameTextUI;
    public BuildingCostsUI BuildingCostsUI;
    public BuildingProductionUI BuildingProductionUI;
    public TraitsAreaUI TraitsAreaUI;

    public BuildingDefinition Definition { get; private set; }
    public Building Building { get; private set; }

    /// <summary>
    /// The children are initialised before the first Hide, so the panel starts hidden.
    /// </summary>
    public void Initialise()
    {
        BuildingCostsUI.Initialise();
        BuildingProductionUI.Initialise();
        TraitsAreaUI.Initialise();
        Hide();
    }

    public void SetDefinitionAndShow(BuildingDefinition def, bool showCosts, bool showProduction, RectTransform anchorTr,
        Vector3 offset = default, Building building = null)
    {
        Definition = def;
        Building = building;
        nameTextUI.Text = def.GetPrettyName();

        BuildingCostsUI.SetActive(showCosts);
        if (showCosts) BuildingCostsUI.SetDefinition(def);

        // Production shows only when asked for and when the definition has any. A live building
        // passes its current exchange, otherwise -1 is passed.
        bool hasProduction = showProduction && BuildingProductionUI.HasProduction(def);
        BuildingProductionUI.SetActive(hasProduction);
        if (hasProduction) BuildingProductionUI.SetDefinition(def, building != null ? building.currentExchangeId : -1);

        // Traits are assigned on every call, and CheckShow then decides whether their area
        // appears.
        TraitsAreaUI.AssignTraits(def.AllStaticAgepediaTraits());
        TraitsAreaUI.CheckShow();

        // With no anchor, the panel keeps its last position and the offset is ignored.
        if (anchorTr != null) transform.position = anchorTr.position + offset;
        Show();
    }

    public void HideAndDeselect()
    {
        Definition = null;
        Building = null;
        Hide();
    }

    public void PulseCostResource(Resource res)
    {
        BuildingCostsUI.PulseCostResource(res);
    }
}
