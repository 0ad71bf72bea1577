/*
 * Declares two plain enums with no logic of their own.
 */
using UnityEngine;




public enum TutorialTarget
{
    /// <summary>
    /// As the first member this is value 0, the default of an unset field. Later members are
    /// numbered by position, so inserting or reordering changes the numbers after them.
    /// </summary>
    CustomOrNone,

    Elder,
    Pip,
    Building,
    Sun,
    Pool,

    NamedObject,
    TargetObject,
    Scale,
    Prediction,

    Research,

    ProphecyEvent,
    Terrain,

    UI_BuildingCost,
    UI_BuildingProduction,
    UI_TraitsAreaUI

}


public enum TutorialTrigger
{
    /// <summary>
    /// None is value 0, the default of an unset trigger.
    /// </summary>
    None,
    Building_Activation,
    Turn_Passing,
    Terrain_Select,
    Play_Time,
    Building_Type_Chosen_Research,
    Building_Chosen_Science,
    Building_Placed,
    Building_Deactivation,
    ResearchTree_Open,
    ResearchTree_Choose,
    ResearchTree_Close,
    Building_SpecialEffectRemoval,
    Building_Subtype_Chosen_Research,
    Building_GrowthAction,
    Agepedia_Open,
    Agepedia_Close,
    ResearchTree_Roll,
    Event_Arrived,
    Event_Acknowledged,
    Building_OpenSideMenu,
    Pips_Free2,
    ResearchTree_SelectTab,
}
