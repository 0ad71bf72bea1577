/*
 * Holds one scale balance's save data and moves it between a ScaleBalance and the SS store.
 * SetValues then Save writes the balance's saveData; Load then GetValues hands the stored data
 * back to the balance.
 */
using Newtonsoft.Json;

/// <summary>
/// Savegame saving and loading of a singular scale balance.
/// </summary>
public class ScaleBalanceData : AbstractSaveData
{
    private int id;

    public ScaleBalanceSaveData saveData = new ScaleBalanceSaveData();

    public ScaleBalanceData(int id) : base()
    {
        this.id = id;
    }

    public void SetValues(ScaleBalance balance)
    {
        saveData = balance.saveData;
    }

    public void GetValues(ScaleBalance balance)
    {
        balance.saveData = saveData;
    }

    public void Save()
    {
        // The key is the prefix plus this balance's id, e.g. id 2 gives "balanceSD2", so each
        // balance needs a distinct id.
        SS.SetSerialized("balanceSD" + id, saveData);
    }

    public void Load()
    {
        saveData =  SS.GetSerializedOrNew<ScaleBalanceSaveData>("balanceSD" + id);
    }

    public override string ToString()
    {
        string s = "";
        s += $"SCALE {id} {saveData.ToString()}";
        return s;
    }
}
