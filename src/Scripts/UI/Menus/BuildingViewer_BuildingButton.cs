/*
 * Menu button for one building definition. SetBuildingDefinition shows a grey or normal preview
 * depending on research, and marks new options. Hovering shows the definition in the shared
 * building info panel, and leaving hides it while a building is still being chosen. A press runs
 * checks in order: shift mode, research, uniqueness, pavement availability, a free worker and the
 * build cost. Only when all pass does it hand the definition to the viewer and keep the button
 * pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildingViewer_BuildingButton : BuildingViewer_BaseButton
{
    public BuildingDefinition buildingDefinition;
    BuildingCompositeSprite buildingCompositeSprite;
    public GameElementPreview preview;
    public Image iconNewUI;
    public GameObject iconResearchUI;
    public SimplerBuildingViewer viewer;

    public override void PerformLogic(bool isOn)
    {
        var hasResearchedThis = Game.I.researchHandler.HasKnowledgeOf(buildingDefinition);
        // The shift check comes before the research check, so even unresearched buildings can be
        // pulsed and cycled.
        if (AdvancedInteractionHandler.AdvancedActionOn)
        {
            SpecialModeAction();
            return;
        }
        // For an unresearched building, opens the research tree at its section when research is
        // available, or pops a message otherwise. Either way nothing is selected.
        if (!hasResearchedThis)
        {
            if (Game.I.researchHandler.IsAvailable())
            {
                Game.I.researchTree.ShowTree(buildingDefinition.ResearchSectionIndex);
            }
            else
            {
                EH.I.Pop("unknownbuilding");
            }
            return;
        }

        if (buildingDefinition.unique)
        {
            // A unique building that the buildings handler will not allow again is refused with a
            // message.
            if (!Game.I.buildingsHandler.CanChooseUniqueBuilding(buildingDefinition))
            {
                EH.I.Pop("uniquebuilding");
                return;
            }
        }

        // Pavement tasks need their pavement terrain. Either research can generate it, or some
        // inner terrain on the map already has the same definition ID; otherwise the message names
        // the pavement.
        if (!ObjectUtils.IsNull(buildingDefinition.buildableTrait.Task) &&
            buildingDefinition.buildableTrait.Task.isPavement)
        {
            if (!Game.I.researchHandler.CanGenerateTerrain(buildingDefinition.buildableTrait.Pavement))
            {
                bool foundPavement = false;
                foreach (var it in Game.I.mapController.GetAllInnerTerrains())
                {
                    if (it.Definition.ID == buildingDefinition.buildableTrait.Pavement.ID)
                    {
                        foundPavement = true;
                        break;
                    }
                }

                if (!foundPavement)
                {
                    EH.I.Pop("pavementunknown", new[] {buildingDefinition.buildableTrait.Pavement.GetPrettyName(false)});
                    return;
                }
            }
        }

        // The worker and cost checks apply only when planning is not separate from workers. The
        // cost check is also skipped under the no-building-costs cheat.
        if (!Building.PLAN_SEPARATE_FROM_WORKER && !MonoSingleton<PipsHandler>.I.HasWorkableFreeHandyman())
        {
            EH.I.Pop_NoWorker(WorkAction.Build);
            return;
        }

        if (!TConfig.I.CheatNoBuildingCosts)
        {
            // A failed cost check returns with no message from this method.
            if (!Building.PLAN_SEPARATE_FROM_WORKER && !Game.I.resourcesHandler.CheckCanPayCost(buildingDefinition.buildCost, true))
            {
                return;
            }
        }

        viewer.SelectBuilding(buildingDefinition);
        KeepPressed(true);
    }

    public override void Enter()
    {
        base.Enter();
        // No hover info is shown while the tutorial is showing.
        if(Game.I.tutorialController.IsCurrentlyShowing()) return;

        // Hover info appears only in hover mode, only for encountered definitions, and not while a
        // position is being chosen.
        if (!BuildingPlacementHandler.CLICK_INSTEAD_OF_HOVER)
        {
            if (!buildingDefinition.IsEncountered())
            {
                return;
            }

            if (Game.I.BuildingPlacementHandler.IsChoosingPosition())
            {
                return;
            }

            // Keep the information of this button while over the preview, etc
            Game.I.buildingInfo.SetDefinitionAndShow(buildingDefinition,
                true,
                true,
                RectTr,
                offset: new Vector3(50,0,0));
        }
    }


    public override void Exit()
    {
        base.Exit();
        if (!BuildingPlacementHandler.CLICK_INSTEAD_OF_HOVER)
        {
            var buildingInfo = Game.I.buildingInfo;

            // Hides only while the placement handler reports that a building is still being
            // chosen.
            if (Game.I.BuildingPlacementHandler.IsChoosingBuilding())
            {
                buildingInfo.HideAndDeselect();
            }
        }
    }

    public void SetBuildingDefinition(BuildingDefinition _buildingDefinition)
    {
        buildingDefinition = _buildingDefinition;
        // Also points the ActivateAgepedia component on the same object at this definition; that
        // component must be present.
        GetComponent<ActivateAgepedia>().def = buildingDefinition;

        var hasResearchedThis = Game.I.researchHandler.HasKnowledgeOf(buildingDefinition);

        bool setGrayMaterial = !hasResearchedThis;
        if (setGrayMaterial)
        {
            preview.SetPreview(_buildingDefinition, false);
            preview.bgImage.SetActive(false);
            preview.buildingCompositeSprite.SetGrayMaterial();
            preview.contentPivotTr.transform.localScale = Vector3.one;
            iconResearchUI.SetActiveFast(true);
        }
        else
        {
            preview.SetPreview(_buildingDefinition, false);
            preview.buildingCompositeSprite.SetBaseMaterial();
            preview.bgImage.SetActive(true);
            preview.contentPivotTr.transform.localScale = Vector3.one;
            // Only the researched branch sets the button interactable; the grey branch leaves it
            // as it was.
            GetComponent<Button>().interactable = true;
            iconResearchUI.SetActiveFast(false);
        }

        // The new marker needs both research and IsNovelOption.
        var markAsNew = hasResearchedThis && buildingDefinition.IsNovelOption();
        iconNewUI.SetActive(markAsNew);
    }

    protected override bool Matches(Building b)
    {
        // Placed buildings match by definition ID. The base class uses this for counting and
        // pulsing.
        return b.definition.ID == buildingDefinition.ID;
    }

    public override void Update()
    {
        base.Update();

        // Show the info text and background only if advanced is on
        if (IsMouseHovering())
        {
            // infoText holds the count written on Enter.
            infoTextBG.enabled = AdvancedInteractionHandler.AdvancedActionOn;
            infoText.textUI.enabled = AdvancedInteractionHandler.AdvancedActionOn;
        }
        else
        {
            infoTextBG.enabled = false;
            infoText.textUI.enabled = false;
        }
    }
}
