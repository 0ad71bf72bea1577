/// <summary>
/// Shared enums for the phases of a day, the kinds of damage, and the special tags that an elder
/// trait can carry.
/// </summary>
public enum DayTime {
	Turn,
	Morning,
	Afternoon,
	Night,
};

public enum DamageType {
 	Physical,
	Fire,
};

public enum CustomElderTraitTag
{
	None,

	MalusOnAnimalDeath,
	MalusOnWood,
	ChaoticEvents,
	IslandWorld,
	ShamanWorld,
	GrannyWorld,
	RandomWorld,
	UnknownVisions,
	MoreMiniEvents,
	BonusOnPlantGrowth,
    NoApocalypse,
	DesertWorld,
	ChinaWorld,
};
