/*
 * Tooltip showing the current day in the season and the season name.
 */
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;

public class TooltipDate : InteractableUIElement
{
    public override string LogicTooltipText
    {
        get 
        {
            // Empty text until a game instance exists.
            if (Game.I == null) return "";


            int DAY = Game.CurrentDay;

            // Padded to two digits, e.g. day 7 shows as "07".
            string dayStr = YearController.VisualDayInSeasonFromAbsDay(DAY).ToString("00");
            string seasonStr = YearController.SeasonName(DAY);

            // During the apocalypse the day is hidden as "???".
            if (Game.I.eventController.ApocalypseIsOn)
            {
                return "???/" + seasonStr;
            }

            return dayStr + "/" + seasonStr; 
        }
    }
}
