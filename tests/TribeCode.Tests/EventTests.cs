using System.Text.RegularExpressions;
using Xunit;

// An event in play through TConfig's test commands, as the editor's context menu calls them: Test Add Constraints
// reads the test event (the fever) from its logic prefab and sets its scale at its condition; Test Event Prediction
// shows it coming under its scale next turn; Test Event Execution brings it at once, and its logic's execution (its
// mini-animation group) kills a pip.
public class EventTests
{
    [Fact]
    public void TheTestEventsConstraintsAreAdded_ItsPredictionShowsUnderItsScale_AndItsExecutionKillsAPip()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session);
        session.Send("call TConfig.TestAddConstraints", "wait 1");
        Assert.Contains("UIScaleBalance_Health/predictionsPivot/UIPrediction_Health_Fever/valueTextUI: 1",
            session.Send("call TConfig.TestEventPrediction", "wait 3", "screen"));
        Assert.Contains("Game/ActionsUi/totalPipsUI/textUI: 4", session.Send("screen"));
        string struck = session.Send("call TConfig.TestEventExecution", "wait 10", "screen");
        for (int i = 0; i < 10 && !struck.Contains("Game/ActionsUi/totalPipsUI/textUI: 3"); i++) struck = session.Send("wait 3", "screen");
        struck = ContinueTests.GameLog(session);
        Assert.Matches(@"gameLogGUI/instancePrefab\(Clone\)/textUI: \w+ died: Killed", struck);
        Assert.Contains("textUI: The Fever has come", struck);
        Assert.Contains("Game/ActionsUi/totalPipsUI/textUI: 3", struck);
        Assert.Contains("Added constraints of event Health_Fever", session.Log());
    }
}
