/*
 * Moves all creatures in front of one building chosen by moveChoice, and can wait until they stop
 * moving. Searches that need a reference point use the first creature's position, and Home and
 * WorkBuilding use that creature's own buildings. The chosen building can be stored in
 * data.sharedTargetGO for later mini animations, and DwellingWithSpace also replaces
 * data.selectedBuildings with a list holding only it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MoveToBuildingMiniAnimation : AbstractMiniAnimation
{
    public enum MoveChoice { FirstTarget, DwellingWithSpace, WithTrait, Home, WithDefinition, WithFilters, SelectedBuilding, WorkBuilding };
    public MoveChoice moveChoice;
    public BuildingDefinition bDef;
    public BuildingTrait trait;
    public BuildingSelectionFilters buildingFilters;
    public bool waitForEnd = true;
    public bool checkUpgradesToo = true;

    /// <summary>
    /// When set, the chosen building becomes the shared target read by later steps, such as the
    /// shared cases of MoveActionMiniAnimation.
    /// </summary>
    public bool keepAsSharedTarget;

    public int SelectedBuildingIndex;

    #region Editor gimmick

    private void OnValidate()
    {
        if (!gameObject.scene.IsValid())
        {
            return;
        }

        if (GetComponentInParent<StartSequenceGeneralAnimation>() == null)
        {
            return;
        }

        // Editor-only naming: an object under a StartSequenceGeneralAnimation is named after the
        // choice, for example MoveTo_WithTrait_ followed by the trait's name.
        name = "MoveTo_" + moveChoice.ToString();

        switch (moveChoice)
        {
            case MoveChoice.DwellingWithSpace:
            case MoveChoice.FirstTarget:
            case MoveChoice.Home:
                break;
            case MoveChoice.WithTrait:
                name += "_" + trait.name;
                break;
            case MoveChoice.WithDefinition:
                name += "_" + bDef.name;
                break;
            case MoveChoice.WithFilters:
                name += "_" + buildingFilters.GetPrettyName();
                break;
        }
    }

    #endregion

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        foreach (Creature c in creatures)
        {
            c.ClearPauseLogic();
        }

        Building targetBuilding = null;
        switch (moveChoice)
        {
            case MoveChoice.DwellingWithSpace:
                targetBuilding = Game.I.buildingsHandler.GetRandomPipDwelling(true);
                data.selectedBuildings = new List<Building> { targetBuilding };
                break;
            case MoveChoice.FirstTarget:
                targetBuilding = targets[0] as Building;
                break;
            case MoveChoice.WithTrait:
                // WithTrait and WithDefinition overwrite the buildingFilters field with a fresh
                // filter, so filters set in the inspector are replaced once either case runs.
                buildingFilters = new BuildingSelectionFilters();
                buildingFilters.onlyWithTraits = new BuildingTrait[] { trait };

                targetBuilding = Game.I.buildingsHandler.GetClosestBuilding(creatures[0].transform.position, buildingFilters.GetFromAll());
                break;
            case MoveChoice.WithDefinition:
                buildingFilters = new BuildingSelectionFilters();

                buildingFilters.onlyOfDefinitions = new BuildingDefinition[] { bDef };
                buildingFilters.onlyOfState = BuildingState.Planned; // any state: a new filter asks for None, which no building is
                buildingFilters.checkUpgradesToo = checkUpgradesToo;

                targetBuilding = Game.I.buildingsHandler.GetClosestBuilding(creatures[0].transform.position, buildingFilters.GetFromAll());
                break;
            case MoveChoice.Home:
                // Home falls back to a random dwelling when the first creature has no home,
                // passing false where DwellingWithSpace passes true.
                targetBuilding = creatures[0].homeBuilding;

                if (targetBuilding == null)
                {
                    targetBuilding = Game.I.buildingsHandler.GetRandomPipDwelling(false);
                }
                break;
            case MoveChoice.WithFilters:
                
                targetBuilding = Game.I.buildingsHandler.GetClosestBuilding(creatures[0].transform.position, buildingFilters.GetFromAll());
                break;
            case MoveChoice.SelectedBuilding:

                targetBuilding = data.selectedBuildings[SelectedBuildingIndex];
                break;
            case MoveChoice.WorkBuilding:
                // WorkBuilding reads WorkingBuilding from the first creature through a cast to
                // Pipo.
                targetBuilding = (creatures[0] as Pipo).WorkingBuilding;
                break;
        }

        if (keepAsSharedTarget)
        {
            data.sharedTargetGO = targetBuilding.gameObject;
        }

        for (int i = 0; i < creatures.Count; i++)
        {
            // deltaT centres the group on the building. With 4 creatures, 4 / 2 = 2 gives offsets
            // -2, -1, 0 and 1; with 3, integer division gives 1 and offsets -1, 0 and 1.
            int deltaT = i - creatures.Count / 2;
            creatures[i].Do_TravelInFrontOfBuilding(targetBuilding, deltaT);
            // Creatures set off 0.2 seconds apart, so this loop alone takes 0.2 seconds per
            // creature before any wait for arrival.
            yield return new WaitForSeconds(0.2f);
        }

        if (waitForEnd)
        {
            yield return CreaturesHandler.AnyCreatureIsStillMovingCO(creatures);
        }
    }
}
