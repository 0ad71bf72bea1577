using UnityEngine.UI;

// The top of a scale's column in the events tree: where its next flow change falls, and in how many turns.
public class EventTreeTimelineTopUI : GameUIElement
{
    public Image futureFlowUI;
    public TextUI futureFlowValueUI;
}
