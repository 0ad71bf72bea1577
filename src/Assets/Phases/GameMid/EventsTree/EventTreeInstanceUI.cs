using UnityEngine.UI;

// One prophecy of the events tree: the icon of the predicted event in its circle, placed by the tree on a branch
// (branchIndex, -1 until placed), with the bars of a weather's duration and of the turns until it is known.
// Hovering it shows the prediction's details once its event is known (a scale's alone has none).
public class EventTreeInstanceUI : InteractableUIElement
{
    public Image iconUI;
    public Image circleBG;
    public Image toBeBG;
    public Image weatherBar;

    [System.NonSerialized] public EventPrediction prediction;
    [System.NonSerialized] public EventsTreeMenu tree;
    [System.NonSerialized] public int branchIndex = -1;

    public void SetPrediction(EventPrediction prediction)
    {
        this.prediction = prediction;
        branchIndex = -1;
        name = "EventTreeInstanceUI_" + prediction.GetAvailableName();
        iconUI.sprite = prediction.IsPassed() ? prediction.ArrivedIcon() : prediction.IncomingVisionIcon;
        weatherBar.SetActive(false);
        toBeBG.SetActive(false);
    }

    public override void Enter()
    {
        base.Enter();
        if (prediction == null || !prediction.PredictedAlsoTheEvent() || tree == null || tree.eventDetailsUI == null) return;
        tree.eventDetailsUI.SetEventPrediction(prediction, prediction.IsPassed());
        tree.eventDetailsUI.Show();
    }

    public override void Exit()
    {
        base.Exit();
        if (tree != null && tree.eventDetailsUI != null) tree.eventDetailsUI.Hide();
    }
}
