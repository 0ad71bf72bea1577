using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

// A birth as a user brings it: three berry bushes and a hut placed on the first day; the hut's growth (its side menu)
// refused while no berries are to spare; the bushes given a worker each (a click), so that berries are to spare on day
// 10, when one bush's worker is taken back (a click) for the two pips the growth needs; with no pip left free the bush's
// click is refused; the turn brings the child.
public class BirthTests
{
    [Fact]
    public void AHutsGrowth_RefusedWithNoBerriesToSpare_TakesTwoFreePips_AndTheTurnBringsAChild()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session);
        // each placed on another cell while its click places nothing (a pip walking onto the cell takes it)
        var bushes = new List<string>();
        for (int i = 0; i < 3; i++)
            bushes.Add(ContinueTests.Place(session, () => ContinueTests.Choose(session, "Food", "BerriesBush"), "outResourcesPivotTr/resourcePopUp0/textUI: 2", "B_BerriesBush", bushes.ToArray()));
        string hut = ContinueTests.Place(session, () => ContinueTests.Choose(session, "Dwelling", "Hut"), "outResourcesPivotTr/resourcePopUp0/textUI: 2", "B_Hut", bushes.ToArray());

        string Growth() => ContinueTests.SideAction(session, hut, "growth");

        ContinueTests.PassTurn(session);
        Assert.Contains("textUI: Not enough Food", Growth());
        // a bush's click again only when, a while later, it took no worker: a pip walking onto the cell takes the click
        // (a CI run's three clicks left fewer than three busy)
        for (int b = 0; b < 3; b++)
            for (int i = 0; i < 3 && !(ContinueTests.Click(session, bushes[b]) + session.Send("wait 2", "screen")).Contains("busyPipsUI/textUI: " + (b + 1)); i++) { }
        Assert.Contains("ActionsUi/busyPipsUI/textUI: 3", session.Send("screen"));
        ContinueTests.PassTurn(session);
        Assert.Contains("TurnUI/text1UI: 10", ContinueTests.PassTurn(session));
        Assert.Contains("ActionsUi/busyPipsUI/textUI: 2", ContinueTests.Click(session, bushes[0]));
        Assert.Contains("ActionsUi/busyPipsUI/textUI: 4", Growth());
        // no pip is left free: the bush's click is refused, and says why
        string refused = ContinueTests.Click(session, bushes[0]);
        Assert.Contains("ActionsUi/busyPipsUI/textUI: 4", refused);
        Assert.Contains("textUI: No free pip for this", refused);
        string born = ContinueTests.PassTurn(session) + ContinueTests.GameLog(session) + session.Send("objects Creature");
        Assert.Matches(@"gameLogGUI/instancePrefab\(Clone\)/textUI: \w+ is born", born);
        Assert.Contains("ActionsUi/childrenPips/textUI: 1", born);
        Assert.Matches(@"C_PipChild_\w+ ", born);
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), session.Log());
    }
}
