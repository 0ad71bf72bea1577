/*
 * Menu button that stays usable during pause and asks the exploration panel to try starting an
 * exploration.
 */
using UnityEngine;

public class StartExplorationButton : AbstractMenuButton
{
    public override void Awake()
    {
        base.Awake();
        isEnabledDuringPause = true;
    }

    public override void PerformLogic(bool isOn)
    {
        Game.I.ExplorationPanelUI.TryStartExploration();
    }
}
