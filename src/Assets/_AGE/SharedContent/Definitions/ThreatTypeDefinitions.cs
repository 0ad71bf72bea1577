using UnityEngine;

public enum ThreatType
{
    Permanent, //2 last headlines from previous events
    Temporary, //last 2 existing temporary event + previous permanent
    TemporaryMinus, //previous permanent headline
    Gem, //ex.Foundation
    Flow,//ex.Inheritors
    Boss,//ex.Next Overdose
    Season,//ex.Spring
    NONE
}
