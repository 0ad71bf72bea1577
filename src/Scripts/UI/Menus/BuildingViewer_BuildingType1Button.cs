/*
 * Menu button for one primary building type. SetBuildingType loads the icon, tooltip key and new
 * marker, and greys the icon when no definition of the type is researched. A press pulses matching
 * buildings in shift mode. For a researched type it otherwise toggles the pressed state, then has
 * the viewer show the type or the placement handler hide and deselect.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BuildingViewer_BuildingType1Button : BuildingViewer_BaseButton
{
    public BuildingType buildingType1;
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
        var hasResearchedThis = Game.I.buildingsHandler.GetDefinitionsOfType1(buildingType1).Any(def => Game.I.researchHandler.HasKnowledgeOf(def));

        if (!hasResearchedThis)
        {
            return;
        }
        
        // ALLOW_TOGGLING is defined on the type 2 button class; while it is false, pressing an
        // already pressed button does nothing.
        if (IsKeptPressed() && !BuildingViewer_BuildingType2Button.ALLOW_TOGGLING)
        {
            // We cannot unpress here, we have to keep pressed until we press a different one
            return;
        }

        TogglePressed();
        SquashIt(buildingTypeImage);

        if (IsKeptPressed())
        {
            viewer.SelectBuildingType(buildingType1);
        }
        else
        {
            Game.I.BuildingPlacementHandler.HideAndDeselect();
        }
    }

    public void SetBuildingType(BuildingType _buildingType)
    {
        buildingType1 = _buildingType;
        ImageExtensions.AssignSprite(buildingTypeImage, SpritesHandler.GetBuildingTypeSprite(buildingType1));

        var markAsNew = Game.I.researchHandler.HasNewDiscoveryOfType1(buildingType1);
        iconNewUI.SetActive(markAsNew);
        GetComponent<OhTooltip>().key = "building_type1_" + buildingType1;
        var hasResearched = Game.I.buildingsHandler.GetDefinitionsOfType1(_buildingType).Count(x => Game.I.researchHandler.HasKnowledgeOf(x)) > 0;
        if (!hasResearched)
        {
            // An unresearched type is clickable only if the viewer allows it, and PerformLogic
            // then returns without doing anything.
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
        return b.BuildingType == buildingType1;
    }
}
