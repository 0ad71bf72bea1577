using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// A building's actions as a user starts them from its side menu: a gate, a gallows, a graveyard (the build menu's
// culture) and a hut placed on the first day and built by the turn; the hut's "Move in" books a free pip of the camp,
// the gate's exile a worker (and a pip it leads out): after the turn the hut has its dweller and the village one pip
// less; the graveyard's burial, with no corpse yet, is refused; the gallows' execution kills a pip, and the burial then
// takes his corpse away.
public class BuildingActionTests
{
    [Fact]
    public void AHutsMoveIn_GivesItADweller_AGatesExile_TakesAPipOut_AndTheExecutedPipIsBuried()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session);
        // the culture's buildings on the nearest free cells (a click there reserves their wood), the hut where its
        // planning shows its two dwellers
        string Place(string type2, string building, string reserved)
        {
            ContinueTests.Choose(session, "Culture", building, type2);
            return ContinueTests.NearestCellShowing(session, "PoolResource_Wood/modThisTurnCost/textUI: " + reserved, click: true);
        }
        string gate = Place("Culture_Justice", "Gate", "-2");
        string gallows = Place("Culture_Justice", "Gallows", "-3");
        string graveyard = Place("Culture_Services", "Graveyard", "-4");
        ContinueTests.Choose(session, "Dwelling", "Hut");
        string hut = ContinueTests.NearestCellShowing(session, "outResourcesPivotTr/resourcePopUp0/textUI: 2");
        session.Send("mouse " + hut + " click", "wait 3");
        Assert.Contains("TurnUI/text1UI: 08", ContinueTests.PassTurn(session));

        string Pips(string shown) => Regex.Matches(shown.Substring(shown.LastIndexOf("> objects Creature")), @"C_Pip_\w+").Count.ToString();
        string Turn()
        {
            string shown = ContinueTests.PassTurn(session), hover = "";
            // the hut's hover, again while a pip walking over its cell takes the mouse (a CI run saw nothing there)
            for (int i = 0; i < 5 && !hover.Contains("outResourcesPivotTr/resourcePopUp0/textUI"); i++)
                hover = session.Send("mouse 0 0", "wait 1", "mouse " + hut, "wait 2", "screen");
            return shown + hover + ContinueTests.GameLog(session) + session.Send("objects Creature");
        }
        Assert.Contains("ActionsUi/busyPipsUI/textUI: 1", ContinueTests.SideAction(session, hut, "changehome"));
        Assert.Contains("ActionsUi/busyPipsUI/textUI: 3", ContinueTests.SideAction(session, gate, "exile"));
        string exiled = Turn();
        Assert.Contains("outResourcesPivotTr/resourcePopUp0/textUI: 1/2", exiled);
        Assert.Matches(@"gameLogGUI/instancePrefab\(Clone\)/textUI: \w+ died: Exiled", exiled);
        Assert.Equal("3", Pips(exiled));
        // the exiled pip left no corpse: the burial is refused, and says why for the 3 s an unlogged message lasts
        Assert.Contains("textUI: No one to do this to", ContinueTests.SideAction(session, graveyard, "corpsebury", seconds: 1));

        Assert.Contains("ActionsUi/busyPipsUI/textUI: 2", ContinueTests.SideAction(session, gallows, "execution"));
        string executed = Turn();
        Assert.Contains("ActionsUi/totalPipsUI/textUI: 2", executed);
        Assert.Matches(@"gameLogGUI/instancePrefab\(Clone\)/textUI: \w+ died: Killed", executed);
        Assert.Equal("3", Pips(executed)); // his corpse
        Assert.Contains("ActionsUi/busyPipsUI/textUI: 1", ContinueTests.SideAction(session, graveyard, "corpsebury"));
        Assert.Equal("2", Pips(Turn()));
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), session.Log());
    }

    // The fire (a Heat risk, the first boss when Heat's turn comes, brought here by the designers' test command) leaves
    // the village's one dwelling, the camp, in ruins; the ruins' side menu clears them with a worker in a turn.
    [Fact]
    public void TheCampBurntByTheFire_IsClearedFromItsRuinsSideMenu()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session);
        Assert.Contains("textUI: Camp lies in ruins", TestEvent(session, "TestEventExecutionCO", "Heat_Fire"));

        Match camp = Regex.Match(session.Send("objects Building"), @"B_Bivacco_\d+ \((-?[\d.]+), (-?[\d.]+),");
        // its homeless pips stand around the ruins, and the one nearest the pointer takes the right button: pressed at the
        // ruins' own point (the camp stands off its cell's centre) one was nearer in CI runs; at the cell's centre the cell itself is nearest
        string cell = ContinueTests.CellsFrom(session, ContinueTests.Number(camp.Groups[1].Value), ContinueTests.Number(camp.Groups[2].Value)).First();
        string cleared = ContinueTests.SideAction(session, cell, "clearruins");
        Assert.Contains("ActionsUi/busyPipsUI/textUI: 1", cleared);
        ContinueTests.PassTurn(session);
        Assert.DoesNotContain("B_Bivacco", session.Send("mouse 99 99", "wait 1", "objects Building"));
    }

    // A sick pip (the sickness, a Health risk, brought by the designers' test command with its animation, whose view
    // follows the pip: the healer's cell moves as the healer does) is cured at the healer (the build menu's Health scale):
    // its side menu's cure takes a worker and the patient, and after the turn the pip is no longer sick.
    [Fact]
    public void ASickPip_IsCuredAtTheHealer()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session);
        ContinueTests.Choose(session, "Scale", "Healer", "Scale_Health");
        string[] cell = ContinueTests.NearestCellShowing(session, "PoolResource_Wood/modThisTurnCost/textUI: -1", click: true).Split(' ');
        ContinueTests.PassTurn(session);
        double[] Healer() => Regex.Match(session.Send("mouse 99 99", "wait 1", "objects Building"), @"B_Healer_\d+ \((-?[\d.]+), (-?[\d.]+),")
            .Groups.Values.Skip(1).Select(g => ContinueTests.Number(g.Value)).ToArray();
        double[] before = Healer();
        string sick = Regex.Match(TestEvent(session, "TestEventExecutionWithAnimCO", "Health_Sickness"), @"instancePrefab\(Clone\)/textUI: (\w+): Sick").Groups[1].Value;
        Assert.NotEqual("", sick);
        double[] after = Healer();
        string healer = FormattableString.Invariant($"{ContinueTests.Number(cell[0]) + after[0] - before[0]:0.00} {ContinueTests.Number(cell[1]) + after[1] - before[1]:0.00}");
        Assert.Contains("ActionsUi/busyPipsUI/textUI: 2", ContinueTests.SideAction(session, healer, "curecss"));
        ContinueTests.PassTurn(session);
        Assert.Contains("textUI: " + sick + ": no longer Sick", ContinueTests.GameLog(session));
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), session.Log());
    }

    // A notable: the herbalist's event (a lucky Health event, brought by the designers' test command with its animation)
    // makes a pip the village's herbalist, whose gem lowers Health's scale, whose Agepedia entry tells it, counted among
    // the notables.
    [Fact]
    public void TheHerbalistsEvent_MakesAPipANotable_WhoseGemLowersHealthsScale()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session);
        const string gems = "call ScalesHandler.GetGemValue Creatures GameElementDefinitions/ScaleDefinition/Health True";
        Assert.Contains(gems + "\n0\n", session.Send(gems));
        string herbalist = Regex.Match(TestEvent(session, "TestEventExecutionWithAnimCO", "Health_Herbalist"), @"textUI: (\w+) is now the village's Herbalist").Groups[1].Value;
        Assert.NotEqual("", herbalist);
        Assert.Contains(gems + "\n1\n", session.Send(gems));
        ContinueTests.RightButtonUntil(session, "WorldReposition/C_Pip_" + herbalist, "feedbackListUI/item(Clone)/textUI: Herbalist");
        string entry = session.Send("mouse UIDynamicDefsAssigned/AssignedDefsInfo/feedbackListUI/item(Clone)", "wait 1", "key Mouse1", "wait 2", "screen");
        Assert.Contains("Eventopedia/sectionTitleTextUI: Notables", entry);
        Assert.Contains("Eventopedia/description/textName: Herbalist", entry);
        Assert.Contains("scaleBonusUI/feedbackListUI/item/textUI: 1 Care on its scale", entry);
        // the actions UI counts him among the notables once it counts again (after an action, or the turn)
        session.Send("click Eventopedia/CloseButton", "wait 1");
        Assert.Contains("vipsDict/ActionsUI_Pips_VIP_Herbalist/textUI: 1", ContinueTests.PassTurn(session));
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), session.Log());
    }

    /// <summary>Brings an event with one of the designers' test commands (TConfig's), closes what it shows; returns the
    /// game log then.</summary>
    internal static string TestEvent(ContinueTests.Session session, string command, string eventName)
    {
        session.Send("call TConfig." + command + " GameElementDefinitions/EventDefinition/" + eventName, "wait 8");
        ContinueTests.CloseAll(session, session.Send("screen"), 10, 3);
        return ContinueTests.GameLog(session);
    }
}
