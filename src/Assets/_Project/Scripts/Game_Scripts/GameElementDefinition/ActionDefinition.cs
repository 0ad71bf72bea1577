/*
 * Describes a work action. It holds the action kind, the worker count, the default cost, the
 * performing job and whether the action can target terrains or creatures. The worker count can
 * change with the current elder. Instant is derived from the cost.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class ActionDefinition : GameElementDefinition
{
    [Header("Gameplay")]
    
    public WorkAction Action;
    public int NeededWorkers = 1;
    public bool NeededWorkersOnlyToStart = false;
    public ActionCost DefaultCost;
    public bool Silent;
    public JobDefinition PerformingJob;
    public bool CanBePerformedOnTerrains;
    public bool CanBePerformedOnCreatures;

    public override GameDefinitionType DefType => GameDefinitionType.ActionDefinition;

    /// <summary>
    /// The icon is looked up by the asset name in lower case.
    /// </summary>
    public override Sprite SpecificIcon => SpritesHandler.Instance.GetGeneralIcon(name.ToLower());
    protected override string TextSuffix => "action_building_";

    /// <summary>
    /// For Task actions under ElderID.China, the worker count follows the building's stage count,
    /// clamped to 1–5. The count comes from actionBuildingDef when it is set and from the building
    /// itself otherwise. Seven stages give 5 and zero stages give 1.
    /// </summary>
    public int NeededWorkers_Actual(Building b)
    {
        if (Action == WorkAction.Task && MonoSingleton<ElderDefinitionHandler>.I.IsCurrent(ElderID.China))
        {
            if (b.actionBuildingDef != null)
            {
                return Mathf.Clamp(b.actionBuildingDef.MaxBuildingStages, 1, 5);
            }

            return Mathf.Clamp(b.MaxBuildingStage, 1, 5);
        }

        return NeededWorkers;
    }

    /// <summary>
    /// An action is instant when its default cost takes zero turns.
    /// </summary>
    public bool Instant => DefaultCost.Turns == 0;
}
