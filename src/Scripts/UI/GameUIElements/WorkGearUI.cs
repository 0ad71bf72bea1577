// The workers a building needs: one icon per worker, the ones beyond the minimum grayed out.
public class WorkGearUI : GameUIElement
{
    public WorkerUI[] workerUIs;

    /// <summary>
    /// Collects the icons from the children, inactive ones included, only when none were assigned.
    /// </summary>
    public void Initialise()
    {
        if (workerUIs == null || workerUIs.Length == 0)
        {
            workerUIs = GetComponentsInChildren<WorkerUI>(true);
        }
    }

    public void SetBuildingDef(BuildingDefinition bDef)
    {
        SetWorkersNeeded(bDef.neededWorkersMin, bDef.neededWorkersMax, bDef.WorkerDefinition);
    }

    /// <summary>
    /// Icons from index max on are hidden; below min they show normally, and the rest are grayed
    /// out. Example: min 1, max 3 and four icons give icon 0 normal, icons 1 and 2 grayed, icon 3
    /// hidden.
    /// </summary>
    public void SetWorkersNeeded<T>(int min, int max, T def) where T : GameElementDefinition
    {
        for (int i = 0; i < workerUIs.Length; i++)
        {
            if (i >= max)
            {
                workerUIs[i].Hide();
                continue;
            }
            workerUIs[i].Assign(def);
            workerUIs[i].Show();
            workerUIs[i].SetColorState(i < min ? ColorState.Default : ColorState.GrayedOut);
        }
    }
}
