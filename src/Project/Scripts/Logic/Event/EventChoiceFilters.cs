using System;

/// <summary>
/// Which rules the EventController skips when it chooses the next events (defaults in GConfig, overridden by TConfig for tests)
/// </summary>
[Serializable]
public class EventChoiceFilters
{
    public bool ignoreConstraints;
    public bool ignoreThreatRanges;
    public bool ignoreApocalypse;
    public bool ignoreDirectChain;
    public bool ignoreChainLocked;
    public bool ignoreLocked;
    public bool ignoreChainExcluded;
    public bool ignoreAlreadyPredicted;
}
