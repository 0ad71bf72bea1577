/*
 * Menu button for one secondary building type, built like the primary type buttons.
 * SetBuildingType sets the icon, tooltip key, new marker and grey state. A press pulses matching
 * buildings in shift mode, or toggles the pressed state for a researched type.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BuildingViewer_BuildingType2Button : BuildingViewer_BaseButton
{
    /// <summary>
    /// Shared with the primary type buttons; when false, pressing an already pressed type button
    /// does nothing.
    /// </summary>
    public static bool ALLOW_TOGGLING = false;

    public BuildingType2 buildingType2;
    public Image buildingTypeImage;
    public Image iconNewUI;
    public SimplerBuildingViewer viewer;

    public override void PerformLogic(bool isOn)
    {
        if (AdvancedInteractionHandler.AdvancedActionOn)
        {
            SpecialModeAction();
            return;
        }
        
        var hasResearchedThis = Game.I.buildingsHandler.GetDefinitionsOfType2(buildingType2).Any(def => Game.I.researchHandler.HasKnowledgeOf(def));

        if (!hasResearchedThis)
        {
            return;
        }

        if (IsKeptPressed() && !ALLOW_TOGGLING)
        {
            // We cannot unpress here, we have to keep pressed until we press a different one
            return;
        }

        TogglePressed();
        if (IsKeptPressed())
        {
            viewer.SelectBuildingType2(buildingType2);
        }
        else
        {
            // Reached only with toggling on, when a second press has released the button.
            viewer.HideBuildings();
        }
    }

    public void SetBuildingType(BuildingType2 _buildingType)
    {
        buildingType2 = _buildingType;
        buildingTypeImage.sprite = SpritesHandler.GetBuildingTypeSprite(_buildingType);
        // ForceNativeSize resizes the image to the sprite's own pixel size.
        buildingTypeImage.ForceNativeSize();
        
        var markAsNew = Game.I.researchHandler.HasNewDiscoveryOfType2(_buildingType);
        iconNewUI.SetActive(markAsNew);
        
        GetComponent<OhTooltip>().key = "building_type2_" + _buildingType;
        var hasResearched = Game.I.buildingsHandler.GetDefinitionsOfType2(buildingType2).Count(x => Game.I.researchHandler.HasKnowledgeOf(x)) > 0;
        if (!hasResearched)
        {
            GetComponent<Button>().interactable = Game.I.buildingViewer.AllowClickOnUnavailableTypes;
            buildingTypeImage.material = Game.I.materialHelper.GetPulseMaterial(PulseColor.GRAY);
        }
        else
        {
            GetComponent<Button>().interactable = true;
            buildingTypeImage.material = Game.I.materialHelper.uiMaterial;
        }
    }

    protected override bool Matches(Building b)
    {
        // Compares the building definition's secondary type; the base class uses this for counting
        // and pulsing.
        return b.definition.buildingType2 == buildingType2;
    }
}
