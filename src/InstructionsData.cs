// The hints' states (shown, warned, unlocked) in the order of the instructions sequence, saved in the player profile
public class InstructionsData : AbstractSaveData
{
    const string KEY = "instr";

    private InstructionsHandler.InstructionData[] values;

    protected override ISaveSystem SS => Game.I.saveSystemProfile;

    /// <summary>
    /// Starts with n default entries, so a Save before any SetValues or Load writes n default
    /// states.
    /// </summary>
    public InstructionsData(int nInstructions)
    {
        values = new InstructionsHandler.InstructionData[nInstructions];
        for (int i = 0; i < nInstructions; i++)
            values[i] = new InstructionsHandler.InstructionData();
    }

    /// <summary>
    /// Entries are matched to hints by their position in InstructionsSequence, not by UUID, so
    /// reordering the sequence hands saved states to other hints.
    /// </summary>
    public void SetValues(InstructionsHandler handler)
    {
        var sequence = handler.InstructionsSequence;
        values = new InstructionsHandler.InstructionData[sequence.Count];
        for (int i = 0; i < sequence.Count; i++)
        {
            int id = sequence[i].UUID;
            values[i] = new InstructionsHandler.InstructionData
            {
                shown = handler.GetInstructionShown(id),
                warned = handler.GetInstructionWarned(id),
                unlocked = handler.IsUnlocked(id)
            };
        }
    }

    public void GetValues(InstructionsHandler handler)
    {
        var sequence = handler.InstructionsSequence;
        // Copies only the overlap: with 10 saved entries and 12 hints, the last 2 hints keep their
        // current states; extra saved entries are ignored.
        for (int i = 0; i < sequence.Count && i < values.Length; i++)
        {
            int id = sequence[i].UUID;
            handler.SetInstructionShown(id, values[i].shown);
            handler.SetInstructionWarned(id, values[i].warned);
            handler.SetUnlocked(id, values[i].unlocked);
        }
    }

    public void Save()
    {
        // Keys are instr_n for the count and instr_s{i}, instr_w{i}, instr_u{i} for each entry,
        // e.g. instr_w3.
        SS.SetInt($"{KEY}_n", values.Length);
        for (int i = 0; i < values.Length; i++)
        {
            SS.SetBool($"{KEY}_s{i}", values[i].shown);
            SS.SetBool($"{KEY}_w{i}", values[i].warned);
            SS.SetBool($"{KEY}_u{i}", values[i].unlocked);
        }
    }

    // Keeps the current values when the profile has none saved
    public void Load()
    {
        if (!SS.HasKey($"{KEY}_n")) return;
        int n = SS.GetInt($"{KEY}_n");
        // The saved count sets the array length even if the sequence has changed size since;
        // GetValues handles the mismatch.
        values = new InstructionsHandler.InstructionData[n];
        for (int i = 0; i < n; i++)
        {
            values[i] = new InstructionsHandler.InstructionData
            {
                shown = SS.GetBool($"{KEY}_s{i}"),
                warned = SS.GetBool($"{KEY}_w{i}"),
                unlocked = SS.GetBool($"{KEY}_u{i}")
            };
        }
    }
}
