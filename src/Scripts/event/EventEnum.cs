/// <summary>
/// Vocabulary for the event system: the nature, outcome, severity and chaining of events, when they
/// arrive and when their effects apply, the effect kinds, durations and thematic tags, plus a small
/// generic pair struct. Most of these enums count from zero in declared order, so inserting a
/// member shifts every later number. The members that carry explicit values, along with the None
/// and NONE sentinels at 1000, keep their numbers whatever is added.
/// </summary>
public enum EventNature
{
    ScaleFlow = 0,

    Weather = 1,
    Season = 2,

    Risk = 3,
    ToBe = 4,
    Apocalyptic = 5,

    Lucky = 6,
    Minor = 7,

    ApocalypticLucky = 8,

    Choice = 9,
    Boon = 10,

    Boss = 11,

    Deadly = 12,

    /// <summary>
    /// None sits at 1000, far past the numbered natures 0 to 12, so new natures added after 12
    /// cannot collide with it.
    /// </summary>
    None = 1000,
}

public enum EventOutcome
{
    Positive,
    Negative,
    Neutral
}

/// <summary>
/// Severity levels are implicit: strong 0, simple 1, good 2, apocalyptic 3, minor 4.
/// </summary>
public enum EventSeverity
{
    strong,
    simple,
    good,
    apocalyptic,
    minor
};

public enum EventChainType
{
    Scale,
    Direct,
    Relative,
    Logical,
    Organization,
    Constraint,
    None,
};

public enum EventTimingType
{
    Appearance,
    Continuous
}

public enum EventArrivalChoice
{
    Day,
    Night,
    Minimum,
    Maximum,
    Any,
    Work,
}

/// <summary>
/// When effects apply: at the start only, over the next turns, or on all turns.
/// </summary>
public enum EventEffectTiming
{
    START,
    NEXT_TURNS,
    ALL_TURNS,
};

/// <summary>
/// Effect kinds grouped by what they act on: resources, creatures, pips, terrain, buildings, scales
/// and events. All of them count from 0 except NONE.
/// </summary>
public enum EffectType
{
    ResourceAdd,
    ResourceRemove,
    ResourceTransform,

    CreatureAdd,
    CreatureDeath,
    CreatureSS,

    PipAdd,
    PipDeath,
    PipExile,
    PipSS,
    PipSSPlus,
    PipSSMinus,
    PipSSCure,
    PipMorph, // pip transformation
    VipAdd,
    TagRemoval,

    TerrainUnbuildable,
    TerrainMorph,
    TerrainRefill,
    TerrainBonusBuilding,
    TerrainTrait, // add structure
    TerrainRemove,

    BuildingDamage,
    BuildingDamageCure,
    BuildingDeath,
    BuildingSS,
    BuildingSSCure,

    BonusTurn,

    ResearchKnowledge,

    BuildingUnlock,

    ScaleRise,
    ScaleLower,

    EventUnlock,
    EventBlock,

    Choice,
    Nothing,
    TraitAdd,
    Mystery,

    ScaleRiseTemp,
    ScaleLowerTemp,
    ScaleChange,

    TagAdd,

    TerrainUnlock,
    ResearchUnlock,
    PipRename,
    EventTrigger,

    /// <summary>
    /// NONE is pinned at 1000, so adding effects just above it keeps every earlier value unchanged.
    /// </summary>
    NONE = 1000,
};

public enum EventDuration {
    Instant,
    Temporary,
    Weather,
    Permanent,
    Choice,
    Season,
    Flow,
    WeatherShort,
    InstantGood,
};

/// <summary>
/// Thematic tags for events, numbered implicitly from 0, so a new tag added anywhere but just
/// before Count shifts all later values.
/// </summary>
public enum EventTag {
    Weather,
    Catastrophe,
    Omen,
    Moon,
    Child,
    Fire,
    Water,
    Age,
    Continuous,
    Wind,
    Acid,
    Forever,
    Accident,
    Lucky,
    Plagues7,
    Sins7,
    ActingPips,
    Animal,
    Apocalypse,
    Attack,
    Blood,
    Cameo,
    Choice,
    Cult,
    Desert,
    Demonic,
    Disease,
    Divine,
    Drugs,
    Enemy,
    Explosion,
    Fog,
    Forest,
    Freeze,
    Ghost,
    Hole,
    King,
    Madness,
    Nature,
    Others,
    OutsideCreature,
    Plants,
    Permanent,
    Poison,
    Quake,
    Rain,
    RequiresBuilding,
    Ingenuity,
    Revolt,
    Rock,
    Scarcity,
    Scary,
    Season,
    SpecialCreature,
    SpecialPip,
    Storm,
    Thievery,
    Thunder,
    Volcano,
    WildAnimal,
    Sadness,
    Sun,
    Clouds,
    Terrainblock,
    Meteor,
    Slide,
    Ice,
    Insects,
    Air,
    Wild,
    Unlucky,
    Happiness,
    Triggered,
    Elder,
    Hate,
    Love,
    Fear,
    Sky,
    Heat,
    Sand,
    Vandalism,
    Wear,
    Faith,
    Crumbling,
    Corruption,
    Earth,
    Magic,
    Tornado,
    Lost,
    Seawave,
    Drunk,
    Fearfulness,
    Enemycreature,
    Giants,
    Superstition,
    Criminality,
    Firsteffect,
    Mountain,
    Anger,
    Rebel,
    Wilderness,
    Murder,
    Poverty,
    Helpfulbuilding,
    Vip,
    SeaChange,
    Hunger,
    Race,
    End,
    Killings,
    EarthChange,
    Tremors,
    Sea,
    Snow,
    Sinkhole,
    Rats,
    Feasts,
    Traders,
    NewPips,
    Cat,
    Death,
    SpecialSeasons,
    Lungs,
    Famine,
    Drought,
    SS_Poisoned,
    SS_Stuck,
    SS_Haunted,
    SS_Occupied,
    SS_Madness,
    SS_Plagued,
    Mystery_Book,
    Mystery_Debt,
    Mystery_Butcher,
    Mystery_Child,
    Mystery_Fish,
    Mystery_Lovers,
    Dust,
    Allergy,
    Stomach,
    Stars,
    Darkness,
    Dog,
    Horseman,
    Ominous,
    Boon,
    Mystery,
    Pets,
    Health,
    Tech,
    WorldShift,
    /// <summary>
    /// Count equals the number of tags declared above it, because those values run from 0 without
    /// gaps; None at 1000 stays outside that range.
    /// </summary>
    Count,
    None = 1000,
};

/// <summary>
/// A mutable pair of two fields; as a struct it is copied on assignment, so changing a copy leaves
/// the original untouched.
/// </summary>
public struct Pair<X,Y>
{
    public X Item1;
    public Y Item2;
}
