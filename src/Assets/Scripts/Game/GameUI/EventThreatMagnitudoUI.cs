using UnityEngine.UI;

// The magnitude of an arrived event: the level it shows, as a number and as lit ticks.
public class EventThreatMagnitudoUI : GameUIElement
{
    public TextUI levelUI;
    public Image[] ticks;

    public void SetPrediction(EventPrediction ePred)
    {
        bool showLevel = ePred.PredictedAlsoTheEvent() ? ePred.Event.ShowLevel : true;
        this.SetActive(showLevel);
        int level = ePred.ShownLevel;
        levelUI.Text = level.ToString();
        for (int i = 0; i < ticks.Length; i++)
        {
            ticks[i].SetActive(i < level);
        }
    }
}
