using System.Text.RegularExpressions;
using Xunit;

// Research as a user does it: a Pensatory with its worker makes the science, the research bar opens the tree, a click
// on a building of the next tier chooses it (one known already is refused), the tree's close button, then the turns
// add the science to the bar's points until the building is researched and can be built.
public class ResearchTests
{
    [Fact]
    public void TheTreesChoice_GrowsWithTheSciencePassTurnAfterTurn_UntilItIsResearchedAndBuilt()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session);
        string pensatory = ContinueTests.Place(session, () => ContinueTests.Choose(session, "Scale", "Pensatory", "Scale_Research"),
            "outResourcesPivotTr/resourcePopUp0/textUI: 1", "B_Pensatory");
        // two berry bushes, whose workers keep the four pips fed over the research's turns
        var bushes = new System.Collections.Generic.List<string> { pensatory };
        bushes.AddRange(ContinueTests.BerryBushes(session, pensatory));
        ContinueTests.PassTurn(session);
        ContinueTests.Click(session, bushes[1]);
        ContinueTests.Click(session, bushes[2]);
        // its worker: the bar shows the science it makes, and the turn's warning asks for a research
        Assert.Contains("Game/NextTurnWarningUI/warningTextUI: Nothing is being researched", ContinueTests.Click(session, pensatory));

        const string tier = "Game/researchTree/ResearchTreeSection_Instance_0/instancesAnchorTr/TierPivot ", bar = "Game/researchBarGUI/rtpIndicator/";
        string tree = session.Send("click Game/researchBarGUI/openButton", "wait 2", "screen");
        Assert.Contains(tier + "1/RTI_1001 [Orchard]/pointsIndicatorPivotTr/pointsIndicatorPrefab(Clone)/pointsMaxTextUI: 10", tree);
        // the Pensatory, known already, is no research to choose; the Orchard is
        Assert.Contains(bar + "pointsCurrentTextUI: -", session.Send("click " + tier + "0/RTI_2 [Pensatory]", "wait 2", "screen"));
        string chosen = session.Send("click " + tier + "1/RTI_1001 [Orchard]", "wait 2", "click Game/researchTree/closeButton", "wait 2", "screen");
        Assert.Contains(bar + "pointsCurrentTextUI: 0", chosen);
        Assert.Contains(bar + "pointsMaxTextUI: 10", chosen);
        Assert.DoesNotContain(tier, chosen.Split("> screen")[1]);

        // a point a turn; the tree opens again on the chosen research
        Assert.Contains(bar + "pointsCurrentTextUI: 1", ContinueTests.PassTurn(session));
        Assert.Contains(bar + "pointsCurrentTextUI: 2", ContinueTests.PassTurn(session));
        Assert.Contains(tier + "1/RTI_1001 [Orchard]", session.Send("click Game/researchBarGUI/openButton", "wait 2", "screen").Split("> screen")[1]);

        // its ten points reached (the autumn's vision and day 04's crisis on the way), the bar has no research, and the
        // Orchard is built where it shows what it gives
        string shown = session.Send("click Game/researchTree/closeButton", "wait 2", "screen");
        for (int i = 0; i < 16 && Regex.IsMatch(shown, bar + @"pointsCurrentTextUI: \d"); i++)
        {
            string points = Regex.Match(shown, bar + @"pointsCurrentTextUI: \d+").Value;
            shown = ContinueTests.PassTurn(session);
            for (int j = 0; j < 40 && Regex.IsMatch(shown, "eventNameTextUI|tutorialMessage/textUI|phaseText: Night"); j++)
            {
                ContinueTests.ClosePopup(session, shown);
                shown = session.Send("wait 5", "screen");
            }
            // the fever may kill the Pensatory's worker: no science came, and a free pip goes there, as a user sends it
            if (Regex.Match(shown, bar + @"pointsCurrentTextUI: \d+").Value == points && Regex.IsMatch(shown, "availablePipsUI/textUI: [1-9]"))
                shown = ContinueTests.Click(session, pensatory);
        }
        Assert.True(shown.Contains(bar + "pointsCurrentTextUI: -"), shown);
        ContinueTests.Choose(session, "Food", "Orchard", "Food_Fruits");
        ContinueTests.Click(session, ContinueTests.NearestCellShowing(session, "outResourcesPivotTr/resourcePopUp0/textUI: 3", false, bushes.ToArray()));
        Assert.Contains("B_Orchard", session.Send("mouse 99 99", "wait 1", "objects Building"));
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), session.Log());
    }
}
