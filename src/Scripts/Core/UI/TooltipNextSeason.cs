/*
 * Tooltip giving the number of days left until the next season, or an uppercase apocalypse
 * message.
 */
using System;
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;

public class TooltipNextSeason : InteractableUIElement
{
    
    public override string LogicTooltipText
    {
        get
        {
            // Empty until the game reports ready.
            if (!Game.Ready)
                return "";
            
            if (Game.I.eventController.ApocalypseIsOn)
            {
                return LocalizationEngine.GetText("tooltip_season_apocalypse").ToUpper();
            }
            
            int DAY = Game.CurrentDay;
            // The remaining days go into the localized current-season text.
            int daysToNextSeason = YearController.DaysToNextSeasonFromAbsDay(DAY);

            return LocalizationEngine.GetText("tooltip_season_current", daysToNextSeason.ToString());
        }
    }
}
