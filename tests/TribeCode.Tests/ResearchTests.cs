using System.Text.RegularExpressions;
using Xunit;

// Research as a user does it: a Pensatory with its worker makes the science, the research bar opens the tree, a click
// on a building of the next tier chooses it (one known already is refused), the tree's close button, then the turns
// add the science to the bar's points.
public class ResearchTests
{
    [Fact]
    public void TheTreesChoice_GrowsWithTheSciencePassTurnAfterTurn()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session);
        ContinueTests.Choose(session, "Scale", "Pensatory", "Scale_Research");
        string pensatory = ContinueTests.NearestCellShowing(session, "outResourcesPivotTr/resourcePopUp0/textUI: 1");
        ContinueTests.Click(session, pensatory);
        ContinueTests.PassTurn(session);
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
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), session.Log());
    }
}
