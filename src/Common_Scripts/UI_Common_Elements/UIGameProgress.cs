using UnityEngine;

// The progress of a saved game, shown in the save slots and the title screen: its day, its pips and its buildings;
// or the mark of an empty slot.
public class UIGameProgress : GameUIElement
{
    public TurnUI turnUI;
    public ValuedIconUI pipsUI;
    public ValuedIconUI buildingsUI;
    public GameObject progressGO;
    public GameObject emptyGO;

    public void SetProgress(HighScore progress)
    {
        if (progress == null)
        {
            SetEmptyProgress();
            return;
        }
        progressGO.SetActive(true);
        emptyGO.SetActive(false);
        turnUI.SetDay(progress.day);
        pipsUI.SetNumber(progress.totPipsCurrent);
        buildingsUI.SetNumber(progress.totBuildingsCurrent);
    }

    public void SetEmptyProgress()
    {
        progressGO.SetActive(false);
        emptyGO.SetActive(true);
    }
}
