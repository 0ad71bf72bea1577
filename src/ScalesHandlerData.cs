/*
 * Keeps the save state of every balance in a ScalesHandler, together with which scales were
 * affected by events and the chosen scenario index. Saving runs SetValues to read the handler,
 * then Save to write to SS; loading runs Load to read SS, then GetValues to push the values into
 * the handler. The arrays are sized once from nBalances and are indexed in the same order as
 * handler.AllBalances.
 */
using System.Collections.Generic;

/// <summary>
/// Save and load data related to the scales handler (scenario balances).
/// Game controller dependent.
/// </summary>
public class ScalesHandlerData : AbstractSaveData
{
    // --------------------------------
    // DATA
    // --------------------------------

    private ScaleBalanceData[] scaleBalancesData;
    private bool[] scalesWasAffectedByEvents;
    private int nBalances;
    private int scenarioIndex;

    // --------------------------------
    // METHODS
    // --------------------------------

    public ScalesHandlerData(int nBalances) : base()
    {
        this.nBalances = nBalances;

        scaleBalancesData = new ScaleBalanceData[nBalances];
        scalesWasAffectedByEvents = new bool[nBalances];
        // Each entry gets its array index as its id, which makes its storage key distinct, e.g.
        // index 0 stores under "balanceSD0".
        for (int i = 0; i < nBalances; i++) { scaleBalancesData[i] = new ScaleBalanceData(i); }
    }

    public void SetValues(ScalesHandler handler)
    {
        List<ScaleBalance> balances = handler.AllBalances;
        // The loop bound is balances.Count, not nBalances, so AllBalances must not have more
        // entries than nBalances or the array indexing throws IndexOutOfRangeException.
        for (int i = 0; i < balances.Count; i++)
        {
            scaleBalancesData[i].SetValues(balances[i]);
            scalesWasAffectedByEvents[i] = handler.ScaleWasAffectedByEvent(balances[i].scale);
        }

        scenarioIndex = handler.chosenScenarioIndex;
    }

    public void GetValues(ScalesHandler handler)
    {
        List<ScaleBalance> balances = handler.AllBalances;
        for (int i = 0; i < balances.Count; i++)
        {
            ScaleBalance sb = balances[i];
            scaleBalancesData[i].GetValues(sb);
            handler.SetScaleEffectedByEvent(sb.scale, scalesWasAffectedByEvents[i]); // To fix save/load problem with scalesWasAffectedByEvents
        }

        handler.ForceScenarioIndex(scenarioIndex);
    }

    public void Save()
    {
        foreach (ScaleBalanceData sbData in scaleBalancesData) { sbData.Save(); }
        // The flag keys follow the same index order, e.g. index 1 is stored as "scale_1_seen".
        for (int i = 0; i < nBalances; i++) { SS.SetBool("scale_" + i + "_seen", scalesWasAffectedByEvents[i]); }
        SS.SetInt("scale_scenarioIndex", scenarioIndex);
    }

    public void Load()
    {
        foreach (ScaleBalanceData sbData in scaleBalancesData) { sbData.Load(); }
        // Without a prior Load, GetValues pushes the constructor defaults: every flag false and
        // scenario index 0.
        for (int i = 0; i < nBalances; i++) { scalesWasAffectedByEvents[i] = SS.GetBool("scale_" + i + "_seen"); }
        scenarioIndex = SS.GetInt("scale_scenarioIndex");
    }

    public override string ToString()
    {
        string s = "";
        s += $"\nScenario index: {scenarioIndex}";

        for (int i = 0; i < nBalances; i++)
        {
            s += $"\n{scaleBalancesData[i]} seen: {scalesWasAffectedByEvents[i]}";
        }

        return s;
    }
}
