using System;
using Cat.Localization;
using UnityEngine;

/// <summary>
/// You can add multiple timeUI to the same element to display the current Time as playTime and day-Meter at the same time
/// </summary>
public class TimeUI : GameUIElement
{
    public Format format;
    public TextUI textUI;
    OhTooltip _onHoverTooltipKey;
    TimeSpan lastTime;

    private void Start()
    {
        _onHoverTooltipKey = GetComponent<OhTooltip>();
    }

    public void Update()
    {
        switch (format)
        {
            case Format.PlayTime:
            {
                TimeSpan ts = Game.I.playTimeHandler.CurrentStoryTotalPlayTimeSpan;
                if (ts.Minutes != lastTime.Minutes)
                {
                    lastTime = ts;
                    
                    textUI.Text = textUI.Text = string.Format("{0:D1}h:{1:D2}m", (int)ts.TotalHours, ts.Minutes);
                    if (_onHoverTooltipKey != null)
                        _onHoverTooltipKey.key = "time_playtime";
                }
                break;
            }
            case Format.RealTime:
            {
                TimeSpan ts = TimeSpan.FromTicks(DateTime.Now.Ticks);
                // We only update when the minute updates
                if (ts.Minutes != lastTime.Minutes)
                {
                    lastTime = ts;
                    textUI.Text = string.Format("{0:D2}:{1:D2}", ts.Hours, ts.Minutes);
                    if (_onHoverTooltipKey != null)
                        _onHoverTooltipKey.key = "time_realtime";
                }
                break;
            }
        }
     

    }

    public enum Format
    {
        PlayTime,
        RealTime
    }
}
