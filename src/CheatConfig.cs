using System;
using System.Linq;

// Cheat codes typed as a name: the name of a locked elder unlocks that elder
public class CheatConfig
{
    public Action onCheatUnlocked;

    public void Initialise()
    {
        onCheatUnlocked = null;
    }

    public bool CheckCheat(string cheat)
    {
        if (!TConfig.I.allowUnlockCheats || string.IsNullOrEmpty(cheat)) return false;

        var elderDef = ElderDefinitionHandler.I.GetAllElderDefinitions()
            .FirstOrDefault(x => !string.IsNullOrEmpty(x.elderName) && string.Equals(x.elderName, cheat.Trim(), StringComparison.OrdinalIgnoreCase));
        if (elderDef == null || elderDef.IsUnlocked()) return false;

        elderDef.SetUnlocked();
        onCheatUnlocked?.Invoke();
        return true;
    }
}
