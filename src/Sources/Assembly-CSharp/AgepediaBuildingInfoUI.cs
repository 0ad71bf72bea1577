/*
 * Fills the encyclopedia page for a building from its definition. Initialise prepares the two
 * action-cost widgets and the production widget. SetDefinition then fills the general, upgrade,
 * cost, removal and production sections, showing or hiding each one according to the definition.
 * At the end it activates the page and refreshes layout.
 */
using UnityEngine;

public class AgepediaBuildingInfoUI : AgepediaCustomInfoUI
{
    public InfoContainerUI generalUI;

    public InfoContainerUI miscUI;

    public InfoContainerUI upgradingUI;

    public BuildingTypesUI BuildingTypesUI;

    public InfoContainerUI BuildingCostsUI_Info;

    public ActionCostUI BuildingActionCostUI;

    public InfoContainerUI RemovingGainUI_Info;

    public ActionCostUI RemovingActionGainUI;

    public TraitGUI buildableOnTrait;

    public InfoContainerUI ProductionUI_Info;

    public AgepediaProductionUI ProductionUI;

    /// <summary>
    /// Calls Initialise on the build cost widget, the removal gain widget and the production
    /// widget. These are the same widgets that SetDefinition later fills.
    /// </summary>
    public void Initialise()
    {
        this.BuildingActionCostUI.Initialise();
        this.RemovingActionGainUI.Initialise();
        this.ProductionUI.Initialise();
    }

    public void SetDefinition(BuildingDefinition bDef)
    {
        this.generalUI.SetTitle("general", "info_building_general", true);
        // Both building types get an icon and a key built from the enum value, so each type needs
        // a "building_type1_X" or "building_type2_X" localisation entry.
        this.generalUI.AddItem(SpritesHandler.GetBuildingTypeSprite(bDef.buildingType1), new LocKey(string.Format("building_type1_{0}", bDef.buildingType1)), LocKey.Empty, 0);
        this.generalUI.AddItem(SpritesHandler.GetBuildingTypeSprite(bDef.buildingType2), new LocKey(string.Format("building_type2_{0}", bDef.buildingType2)), LocKey.Empty, 0);
        this.miscUI.SetActive(false);
        // The upgrade section is shown only for upgrades. When shown, it lists every definition
        // the building can be upgraded from.
        this.upgradingUI.SetActive(bDef.IsAnUpgrade());
        this.upgradingUI.SetTitle("upgrade_on", "info_building_upgrading", true);
        if (bDef.IsAnUpgrade())
        {
            BuildingDefinition[] upgradingFromDefs = bDef.GetUpgradingFromDefs().ToArray();
            for (int iDef = 0; iDef < upgradingFromDefs.Length; iDef++)
            {
                BuildingDefinition status = upgradingFromDefs[iDef];
                this.upgradingUI.AddItem(status, LocKey.Empty, 0, null, null);
            }
        }
        if (bDef.NeedsWorkers())
        {
            this.generalUI.AddItem(bDef.WorkerDefinition, new LocKey("info_building_job", bDef.WorkerDefinition.GetPrettyName(false)), 0, null, null);
        }
        if (bDef.IsAnimalDwelling())
        {
            this.generalUI.AddItem(bDef.spawnedCreatureDefinition, new LocKey("info_building_spawn", bDef.spawnedCreatureDefinition.GetPrettyName(false)), 0, null, null);
        }
        this.generalUI.AddItem(SpritesHandler.Instance.GetGeneralIcon("hitpoints"), new LocKey("info_building_hitpoints", bDef.Hitpoints.ToString()), LocKey.Empty, 0);
        if (bDef.exclusiveToElder)
        {
            this.generalUI.AddItem(SpritesHandler.Instance.GetGameDefinitionSprite(GameDefinitionType.ElderDefinition), new LocKey("constraint_elder", bDef.exclusiveToElder.GetPrettyName(false)), new LocKey("tp_constraint_elder", bDef.exclusiveToElder.GetPrettyName(false)), 0);
        }
        this.BuildingTypesUI.SetDefinition(bDef);
        // Buildings that can't be built hide the cost section entirely. Otherwise the title key is
        // "info_building_" plus the BuildAction name.
        if (bDef.CantBeBuilt)
        {
            this.BuildingCostsUI_Info.SetActive(false);
        }
        else
        {
            this.BuildingCostsUI_Info.SetActive(true);
            this.BuildingCostsUI_Info.SetTitle(bDef.BuildAction.ToString(), "info_building_" + bDef.BuildAction.ToString(), true);
            this.BuildingActionCostUI.SetActionCost(bDef.BuildCost);
        }
        // Visibility depends on removalGain having elements, but the values shown come from
        // DismantlingCost.
        this.RemovingGainUI_Info.SetActive(bDef.removalGain.HasElements());
        this.RemovingGainUI_Info.SetTitle(WorkAction.Dismantle.ToString(), "info_building_" + WorkAction.Dismantle.ToString(), true);
        this.RemovingActionGainUI.SetActionCost(bDef.DismantlingCost);

        this.buildableOnTrait.SetTrait(bDef.buildableTrait.DefaultParameterized);
        this.ProductionUI_Info.SetActive(this.ProductionUI.productionUI.HasProduction(bDef));
        ProductionType prodtype = bDef.productionType;
        // Scale production is displayed as ordinary products, so it uses the products icon and the
        // key "info_building_products".
        if (prodtype == ProductionType.Scales)
        {
            prodtype = ProductionType.Products;
        }
        this.ProductionUI_Info.SetTitle(SpritesHandler.Instance.GetIcon(prodtype), "info_building_" + prodtype.ToString().ToLower(), true);
        this.ProductionUI.SetDefinition(bDef);
        // The page is activated before RefreshFitters, so the layout is recomputed while the page
        // is active.
        this.gameObject.SetActiveFast(true);
        this.generalUI.RefreshFitters();
    }
}
