using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Building as a user does: a building chosen in the build menu (refused beyond the camp's roads; the back cancels its
// placing), placed on a cell whose planning shows what it gives (a second kind beside it, refused on the first's cell),
// built by a pip over the turns its stages take, then set to work by a click; the bush dismantled from its side menu;
// the collector upgraded.
public class BuildTests
{
    [Fact]
    public void AWoodCollector_CancelledByBack_ReservedWhenPlaced_ABerryBushBesideIt_BuiltInTwoTurns_AndProducesWoodOnceClicked_TheBushDismantled_TheCollectorUpgraded()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session); // day 07, the camp built, 6 wood
        string[] collector = { "click Game/buildingViewer/buildingType1ButtonsPivot/BuildingType1_Button_Raw", "wait 1",
            "click Game/buildingViewer/buildingButtonsPivot/Building_Column_WoodCollector/BuildingsPivot/Building_Button_WoodCollector", "wait 1" };
        session.Send(collector);
        // the camp, the one road post, reaches four steps: no cell farther takes the collector (a stale reach, the one
        // computed while the camp was planned, let cells anywhere on the elder's ground take it)
        Match camp = Regex.Match(session.Send("mouse 99 99", "wait 1", "objects Building"), @"B_Bivacco_\d+ \((-?[\d.]+), (-?[\d.]+),");
        double campX = ContinueTests.Number(camp.Groups[1].Value), campY = ContinueTests.Number(camp.Groups[2].Value);
        foreach (string far in ContinueTests.CellsFrom(session, campX, campY).Where(c => ContinueTests.Distance(c, campX, campY) > 4.7).Take(12))
            Assert.DoesNotContain("\nTrue\n", session.Send("mouse " + far, "wait 1",
                "call BuildingPlacementHandler.CanBuildOnCurrentTerrain", "wait 1"));
        // a cell where the planned collector gives its 2 wood; the back cancels the placing (no pause menu), then it is
        // chosen again
        string cell = ContinueTests.NearestCellShowing(session, "outResourcesPivotTr/resourcePopUp0/textUI: 2");
        string cancelled = session.Send("key Escape", "wait 1", "screen", "objects Building");
        Assert.DoesNotContain("B_WoodCollector", cancelled);
        Assert.DoesNotContain("pauseMenu", cancelled);
        session.Send(collector);
        // its cost is reserved (shown as this turn's cost) and paid when the turn passes
        string placed = session.Send("mouse " + cell + " click", "wait 3", "screen");
        Assert.Contains("PoolResource_Wood/modThisTurnCost/textUI: -2", placed);
        Assert.Contains("PoolResource_Wood/textUI: 6", placed);
        // a second kind beside it: the berry bush, refused on the collector's own cell (nothing more reserved), placed
        // where its planning shows its 2 berries (its 1 wood reserved too)
        ContinueTests.Choose(session, "Food", "BerriesBush");
        string refused = session.Send("mouse " + cell, "wait 1", "mouse " + cell + " click", "wait 2", "screen", "objects Building");
        Assert.Contains("PoolResource_Wood/modThisTurnCost/textUI: -2", refused);
        Assert.DoesNotContain("B_BerriesBush", refused);
        string bush = ContinueTests.NearestCellShowing(session, "outResourcesPivotTr/resourcePopUp0/textUI: 2");
        Assert.Contains("PoolResource_Wood/modThisTurnCost/textUI: -3", session.Send("mouse " + bush + " click", "wait 3", "screen"));

        // its two building stages, a turn each, read with the whole game log open (its toggle), as each turn's "GIF saved"
        // follows the day's messages
        string Turn() => ContinueTests.PassTurn(session) + ContinueTests.GameLog(session);
        string first = Turn();
        Assert.Contains("PoolResource_Wood/textUI: 3", first);
        Assert.Contains("textUI: Berry Bush is built", first);
        string built = Turn();
        Assert.True(built.Contains("TurnUI/text1UI: 09"), built);
        Assert.Contains("textUI: Wood Collector is built", built);
        Assert.Contains("PoolResource_Wood/textUI: 3", built);
        // a click sets it to work: a pip goes there; the bush's side menu (its right button) dismantles it, and the turn
        // brings the collector's 2 wood and half the bush's wood back, with the bush gone
        session.Send("mouse 0 0", "wait 1", "mouse " + cell, "wait 1", "mouse " + cell + " click", "wait 2");
        ContinueTests.SideAction(session, bush, "dismantle");
        Assert.Contains("PoolResource_Wood/textUI: 6", Turn());
        Assert.DoesNotContain("B_BerriesBush", session.Send("objects Building"));
        // the woodcutter, the collector's upgrade (in its column), placed on it: what it costs more (4 wood less the 2
        // paid) is reserved, and after the turn its stage more takes the woodcutter stands in the collector's place
        string upgrade = session.Send(collector[0], "wait 1",
            "click Game/buildingViewer/buildingButtonsPivot/Building_Column_WoodCollector/BuildingsPivot/Building_Button_Woodcutter", "wait 1",
            "mouse 0 0", "wait 1", "mouse " + cell, "wait 1", "mouse " + cell + " click", "wait 2", "screen");
        Assert.Contains("PoolResource_Wood/modThisTurnCost/textUI: -2", upgrade);
        Assert.Contains("textUI: Woodcutter is built", Turn());
        string upgraded = session.Send("objects Building");
        Assert.Contains("B_Woodcutter", upgraded);
        Assert.DoesNotContain("B_WoodCollector", upgraded);
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), session.Log());
    }
}
