/*
 * Event logic targeting pips; it reports each target's UID.
 */
using System.Collections.Generic;
using System.Linq;

public class PipoEventLogic : EventLogic<Pipo>
{
    public override IEnumerable<int> GetTargetUIDS() => targets.Select(p => p.UID);
}
