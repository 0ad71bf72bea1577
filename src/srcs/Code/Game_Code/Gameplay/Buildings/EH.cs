using System.Collections.Generic;
using System.Linq;
using Cat.Localization;

/// <summary>
/// Error handler: pops the message of a failed player action ("error_" + key in the localisation sheet) with the error
/// sound, and pulses the pips or the building concerned. Reached as EH.I or BasicSingleton&lt;EH&gt;.I.
/// </summary>
public class EH : BasicSingleton<EH>
{
    const string ERROR_PREFIX = "error_";

    int zoomIndex;

    /// <summary> Pops the error of the key when the condition holds and pop is asked; returns the condition. </summary>
    public static bool If(bool condition, string key, bool pop)
    {
        if (condition && pop)
        {
            I.Pop(key);
        }
        return condition;
    }

    public void Pop(string key, params string[] args)
    {
        Game.I.audioController.Play("ui_error");
        ShortMessageGUI.AddMessage(LocalizationEngine.GetText(ERROR_PREFIX + key, args), "error", null, false);
    }

    /// <summary> No one is free to do the action: the elder for the elder's buildings, else the busy pips that could do it. </summary>
    public void Pop_NoWorker(WorkAction action, Building building = null, int neededWorkers = 1)
    {
        if (building != null && building.definition.IsForElder())
        {
            Pop("noelder");
            PulseUtilities.PulseCycling(new List<Creature> { Game.I.elder }, ref zoomIndex, PulseType.Error);
            return;
        }
        Pop(neededWorkers > 1 ? "noworkers" : "noworker", neededWorkers.ToString());
        Pop_Pips(Game.I.pipsHandler.GetAllAliveAdultPips().Where(p => p.Busy && p.IsWorkable(action)));
    }

    /// <summary> Pulses the pips that stand in the way (busy, unworkable...) in the error colour. </summary>
    public void Pop_Pips(IEnumerable<Pipo> pips)
    {
        PulseUtilities.PulseCycling(pips, ref zoomIndex, PulseType.Error);
    }

    public static void ActCorrect(Building building, float pitchOffset = 0f)
    {
        Game.I.audioController.Play("ui_correct", pitchOffset);
        building.Pulse(PulseType.Correct);
    }

    public static void ActError(Building building)
    {
        Game.I.audioController.Play("ui_error");
        building.Pulse(PulseType.Error);
    }
}
