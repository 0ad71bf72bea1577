/// <summary>
/// Lists the kinds of game definitions, with NONE pinned at 100 after the consecutive values, and
/// the expansions that content can belong to.
/// </summary>
public enum GameDefinitionType {
	EventDefinition,
	BuildingDefinition,
	TerrainDefinition,
	CreatureDefinition,
	ResourceType,

	ScaleDefinition,

	Trait,

	ElderDefinition,
	VIPDefinition,

	MorphDefinition,
	GodDefinition,
	PipDefinition,

	BSSDefinition,
	CSSDefinition,

	JobDefinition,

	MusicDefinition,

	RaceDefinition,
	ExpansionDefinition,
	ClassDefinition,

    ActionDefinition,
    OutStructureDefinition,
    LabelDefinition,
    RuleDefinition,
    MechanicDefinition,

    MetaDefinition,

    NONE = 100,
};

public enum GameExpansion {
	BASE,
	WARFARE,
	FAITH,
	MERCHANTS,
	ELDRICHT,
    /// <summary>
    /// Members take implicit values in order, so NONE is 5 here and the expansions below it
    /// continue from 6.
    /// </summary>
    NONE,
    NOBLES,
    Experimental,
    SECRET,
    Desert,
    Prison,
    China,
    Races,
	Manure,
    EventsUpdate,
    MYTHS,
};
