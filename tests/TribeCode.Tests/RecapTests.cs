using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The recaps in play, each opened from the recap buttons' menu and closed: the unlocks' recap counts the events
// encountered (one more once the frost, Cold's boss, has come), and the pips' recap lists the living pips, then the one it killed.
public class RecapTests
{
    [Fact]
    public void TheRecapButtonsOpenTheUnlocksRecap_CountingTheFrost_AndThePipsRecap_WithTheDeadPipLast()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session);
        string Open(string button, string close)
        {
            string shown = session.Send("click Game/recapButtonsMenu/" + button, "wait 2", "screen");
            session.Send("click " + close, "wait 2");
            Assert.DoesNotContain("RecapMenu/", session.Send("screen"));
            return shown;
        }
        int EventsEncountered() => int.Parse(Regex.Match(Open("unlocksRecapButton", "UnlocksRecapMenu/closeButton"),
            @"EventDefinition/textUI: Events\r?\n.*/cell\(Clone\)/textUI: (\d+)").Groups[1].Value);
        int before = EventsEncountered();
        string died = Regex.Match(BuildingActionTests.TestEvent(session, "TestEventExecutionCO", "Cold_Frost"), @"textUI: (\w+) died: Killed").Groups[1].Value;
        Assert.Equal(before + 1, EventsEncountered());
        var pips = Regex.Matches(Open("creaturesRecapButton", "CreaturesRecapMenu/CloseMessageMenuButton"), @"nameTextUI/textUi: (\w+)")
            .Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(4, pips.Count);
        Assert.Equal(died, pips[^1]);
    }
}
