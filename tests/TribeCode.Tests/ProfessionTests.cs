using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// A profession as a user trains it: a carpentry (the build menu's crafts) placed on the first day and built by the turn
// wants a carpenter, so a click on it finds no pip for it; its side menu's "Train" takes a pip for a turn, who comes out
// a carpenter (his details, on his right button, show it) and works there on a click; his own side menu's "Untrain",
// confirmed, takes the profession back and frees him.
public class ProfessionTests
{
    [Fact]
    public void ACarpentrysTraining_MakesACarpenter_WhoWorksThere_AndUntrainingTakesItBack()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session);
        ContinueTests.Choose(session, "Crafts", "Carpentry");
        string carpentry = ContinueTests.NearestCellShowing(session, "PoolResource_Wood/modThisTurnCost/textUI: -3", click: true);
        Assert.Contains("TurnUI/text1UI: 08", ContinueTests.PassTurn(session));

        Assert.Contains("gameLogGUI/instancePrefab(Clone)/textUI: No free pip for this", ContinueTests.Click(session, carpentry));
        Assert.Contains("ActionsUi/busyPipsUI/textUI: 1", ContinueTests.SideAction(session, carpentry, "trainprofession"));
        ContinueTests.PassTurn(session);
        string[] pips = Regex.Matches(session.Send("objects Creature"), @"WorldReposition/C_Pip_\w+").Select(m => m.Value).ToArray();
        // a pip's right button, until the details are its own (titled with its name): another pip walking past it can take
        // the pointer
        string Details(string pip) => ContinueTests.RightButtonUntil(session, pip, "UIDynamicDefsAssigned/TitleUI/textUI: " + pip.Split("C_Pip_")[1]);
        string carpenter = pips.Single(pip => Details(pip).Contains("AssignedDefsInfo/feedbackListUI/item(Clone)/textUI: Carpenter"));
        Assert.Contains("ActionsUi/busyPipsUI/textUI: 1", ContinueTests.Click(session, carpentry));

        Details(carpenter);
        Assert.Contains("ConfirmationMessage/questionTextUI: Untrain",
            session.Send("click RadialBuildingActionMenu/SideAction_untrainprofession_creature", "wait 3", "screen"));
        session.Send("click ConfirmationMessage/yesButton", "wait 2");
        string untrained = Details(carpenter);
        Assert.Contains("ActionsUi/busyPipsUI/textUI: 0", untrained);
        Assert.DoesNotContain("textUI: Carpenter", untrained);
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), session.Log());
    }
}
