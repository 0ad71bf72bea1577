/*
 * A button, usable while paused, that opens the configured url through Application.OpenURL.
 */
using UnityEngine;
using static Game;

public class OpenUrlUI : AbstractMenuButton
{
    public string url;
    public override void Awake()
    {
        base.Awake();
        isEnabledDuringPause = true;
    }
    public override void PerformLogic(bool isOn)
    {
        Application.OpenURL(url);
    }
}
