/*
 * Bool option stored under playzoomedin_on that reads and writes OConfig's allowZoomedInGameplay
 * flag.
 */
using UnityEngine;

public class PlayZoomedInOptionHolder : OptionsBoolHolder
{
    protected override void InitParameters()
    {
        options_key = "playzoomedin_on";
        defaultIsOn = OConfig.Instance.allowZoomedInGameplay;
    }

    protected override void ApplyValue(bool b)
    {
        OConfig.Instance.allowZoomedInGameplay = b;
    }
}
