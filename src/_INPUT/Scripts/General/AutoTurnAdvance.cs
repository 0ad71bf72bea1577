/*
 * When Config.AUTO_DEMO_MODE is set, forces the next day every 15 seconds after an initial 5,
 * until StopAutoAdvance cancels it.
 */
using UnityEngine;

/// <summary>
/// Only used for Demo mode.
/// </summary>
public class AutoTurnAdvance : MonoBehaviour
{
    void Start()
    {
        if (Config.AUTO_DEMO_MODE)
        {
            StartAutoAdvance();
        }
    }

    public void StartAutoAdvance()
    {
        InvokeRepeating("AutoAdvance", 5f, 15f);
    }

    public void StopAutoAdvance()
    {
        CancelInvoke("AutoAdvance");
    }

    void AutoAdvance()
    {
        Game.I.ForceGoToNextDay();
    }
}
