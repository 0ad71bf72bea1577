/*
 * Types for describing a statistic condition: parameter kinds, the scope a value is counted over,
 * the statistic kind, and a serializable target that combines these with a parameter, a target
 * value and two flags. StatisticType values are explicit and grouped by C_, N_ and SPECIAL_
 * prefixes.
 */
using UnityEngine;


/// <summary>
/// None is 0, so it is the default of any field of this type.
/// </summary>
public enum StatParameterType
{
    None,
    EventDefinition,
    TerrainDefinition,
    BuildingDefinition,
    CreatureDefinition,
    ResourceType,
    ScaleDefinition,
    EventTag,
    CreatureSpecialState,
    BuildingSpecialState,
    DefinitionType,
    DeathReason,
    PipJob,
    ResearchTier
}



/// <summary>
/// Global is 0, so a default StatisticTarget has Global scope.
/// </summary>
public enum StatisticScope
{
    Global,
    Game,
    Turn,
    Current,
}



/// <summary>
/// Marked serializable so Unity can store its fields with the object that holds it.
/// </summary>
[System.Serializable]
public struct StatisticTarget
{
    public StatisticScope scope;

    /// <summary>
    /// A default StatisticTarget leaves this at 0, and no StatisticType member has that value,
    /// because the values start at 1.
    /// </summary>
    public StatisticType type;

    /// <summary>
    /// The parameter in text form; ueidParameter below holds one as a UEID.
    /// </summary>
    public string parameter;

    public UEID ueidParameter;

    public int targetValue;

    public bool isPercentage;

    public bool invertedCondition;

}

/// <summary>
/// Values are explicit and run from 1 to 48, so a new member needs an unused number rather than a
/// position.
/// </summary>
public enum StatisticType
{
    //Playthrough Independent Permanent Stats

    C_BUILDINGS_CURRENT = 1,
    C_CREATURES_CURRENT = 2,
    C_EVENT_MAGNITUDE = 3,
    C_PEDIA_ENCOUNTERED_EVENT_BY_TAG = 4,
    C_PEDIA_ENCOUNTERED = 5,
    C_PEDIA_READ = 6,
    C_PIPS_CURRENT = 7,
    C_RESEARCH_TREE_UNLOCKS = 8,
    C_RESOURCES_CURRENT = 9,

    C_SCALE = 10,
    C_DEFENSE = 11,

    C_PIP_SS_CURRENT = 12,
    C_BUILDING_SS_CURRENT = 13,

    C_TERRAINS_FREE = 14,
    C_TERRAINS_CURRENT = 15,

    C_YEAR_REACHED = 16,
    C_DAY_REACHED = 17,

    N_APP_STARTED = 18,
    N_MOUSE_CLICKS = 19,
    N_SCREENSHOTS = 20,
    N_GIFS = 21,
    N_BUILDINGS_BUILT = 22,
    N_BUILDINGS_RUINED = 23,
    N_CREATURES_BORN = 24,
    N_EVENTS_ARRIVED_BY_TAG = 25,
    N_EVENTS_PREDICTED = 26,
    N_EVENTS_PREVENTED = 27,
    N_EVENTS_ARRIVED = 28,
    N_GAMES_WON = 29,
    N_GAMES_LOST = 30,
    N_GAMES_SURRENDED = 31,
    N_GAMES_STARTED = 32,
    N_GAMES_LOADED = 33,
    N_PIP_BORN = 34,
    N_PIP_DEATHS = 35,
    N_RESEARCH_POINTS_OBTAINED=36,
    N_RESOURCES_PRODUCED=37,
    N_RESOURCES_SPENT=38,
    /// <summary>
    /// The only SPECIAL_ entry, numbered within the N_ sequence at 39.
    /// </summary>
    SPECIAL_N_DAYS_SINGLE_PIP=39,
    N_EXPLORATIONS = 40,
    N_SACRIFICES=41,
    N_PIP_SS_ADDED = 42,
    N_BUILDING_SS_ADDED = 43,
    N_APOCALYPSE_REACHED=44,
    N_DAYS_PASSED=45,

    N_TEST=46,

    N_MINUTES_PLAYED=47,
    /// <summary>
    /// The highest value, 48.
    /// </summary>
    N_BUILDINGS_RESEARCHED=48,

}
