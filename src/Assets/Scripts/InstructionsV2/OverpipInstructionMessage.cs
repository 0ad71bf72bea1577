/*
 * When enabled, syncs the difficulty widget and fills ten rows. Each row shows an adult pip count
 * and the pips lost for it, starting from the village size or the overpip threshold, whichever is
 * larger. Exceptions are logged as warnings, so base.OnEnable still runs.
 */
using UnityEngine;

public class OverpipInstructionMessage : TurnInstructionMessage
{
    public UIDifficulty UIDifficulty;
    public UIThreatValues UIThreatValues;

    protected override void OnEnable()
    {
        try
        {
            UIDifficulty.SetDifficultyFromCurrent();

            int startIndex = Game.I.pipsHandler.VillageSize;

            // E.g. a village size of 8 with a threshold of 12 starts at 12, so the rows cover 12
            // to 21.
            if(startIndex < Game.I.yearController.YearControllerData.OverpipThreshold)
            {
                startIndex = Game.I.yearController.YearControllerData.OverpipThreshold;
            }

            for (int i = 0; i < 10; i++)
            {
                int pipsCurrently = startIndex + i;
                int losePips = Game.I.scalesHandler.ComputeOverpipValue(pipsCurrently);
                this.UIThreatValues.SetRow(i, SpritesHandler.Instance.GetGeneralIcon("pip_adult"), pipsCurrently, SpritesHandler.Instance.GetIcon(EventNature.Risk), losePips);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning(string.Format("Caught: {0}", e));
        }

        base.OnEnable();
    }

}
