/*
 * Event logic targeting creatures; it reports each target's UID.
 */
using System.Collections.Generic;
using System.Linq;

public class CreatureEventLogic : EventLogic<Creature>
{
    public override IEnumerable<int> GetTargetUIDS() => targets.Select(c => c.UID);
}
