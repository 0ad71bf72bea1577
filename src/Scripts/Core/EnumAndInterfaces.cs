/// <summary>
/// Small shared enums for death styles, build-cost juxtaposition, compass directions plus NONE,
/// detail anchor points and flow kinds.
/// </summary>
public enum DeathType {
	Death,
	Disappear,
};

public enum JuxtaposeMode {
	BuildCost,
};

public enum Direction {
	N, E, S, W, NONE,
};

public enum DetailPos {
	Head, Hand, OverHeadHand, Ground, Absolute,
};

public enum FlowType {
	Flow,
	Temp,
	Snowball,
	Seasonal,
};
