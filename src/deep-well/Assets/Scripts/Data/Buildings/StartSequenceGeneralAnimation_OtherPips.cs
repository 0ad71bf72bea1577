using System.Collections.Generic;

public partial class StartSequenceGeneralAnimation
{
    // The pips besides the targets that the "other" filters pick (the CSV's "other" and "both" selectors set them); none when no filter is set
    private List<Creature> GetOtherPips(List<GameWorldElement> targets)
    {
        var others = new List<Creature>();
        if (otherPipsFilters == null || otherPipsFilters.SpecificDefinition == null) return others;
        List<Pipo> filtered = otherPipsFilters.GetAllFiltered();
        for (int i = 0; i < filtered.Count; i++)
        {
            if (!targets.Contains(filtered[i])) others.Add(filtered[i]);
        }
        return others;
    }
}
