/*
 * Event logic targeting buildings; it reports each target's UID.
 */
using System.Collections.Generic;
using System.Linq;

public class BuildingEventLogic : EventLogic<Building>
{
    public override IEnumerable<int> GetTargetUIDS() => targets.Select(b => b.UID);
}
