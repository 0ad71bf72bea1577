/*
 * Turns an absolute day number into a date or turn display, filling up to three text fields and
 * two separators according to the chosen format.
 */
using System;
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;

public class TurnUI : GameUIElement
{
    public enum Format
    {
        DaySeasonYear,
        DaySeason,
        TurnOnTotal,
        Turn,
        TurnDay
    }
    
    public Format format;
    public TextUI text1UI;
    public TextUI text2UI;
    public TextUI text3UI;
    public GameObject slash1;
    public GameObject slash2;


    public void SetDay(int absDay)
    {
        // Day is padded to two digits (7 becomes "07"); the turn counters below are padded to
        // three (12 becomes "012").
        string day = YearController.VisualDayInSeasonFromAbsDay(absDay).ToString("00");
        string season = YearController.SeasonName(absDay);
        string year = YearController.VisualYearFromAbsDay(absDay).ToString("0");

        int tot = YearController.VisualTurn(absDay);
        string totTxt = tot.ToString("000");
        string totMaxTxt = YearController.VisualTotalTurns().ToString("000");

        // While the apocalypse is on, the day is masked as "??". This only shows in the two
        // day-based formats; the turn formats still show real numbers.
        if (Game.I.eventController.ApocalypseIsOn)
            day = "??";

        switch (format)
        {
            case Format.DaySeasonYear:
                text1UI.Text = day;
                text2UI.Text = season;
                text3UI.Text = year;
                text1UI.SetActive(true);
                slash1.SetActive(true);
                text2UI.SetActive(true);
                slash2.SetActive(true);
                text3UI.gameObject.SetActive(true);
                break;
            case Format.DaySeason:
                text1UI.Text = day;
                text2UI.Text = season;
                text1UI.SetActive(true);
                slash1.SetActive(true);
                text2UI.SetActive(true);
                slash2.SetActive(false);
                text3UI.gameObject.SetActive(false);
                break;
            // Only the two day-based cases toggle visibility. The turn formats keep whatever texts
            // and separators are already active, so a prefab using them must be set up that way.
            case Format.TurnOnTotal:
                text1UI.Text = totTxt;
                text2UI.Text = totMaxTxt;
                break;
            case Format.Turn:
                text1UI.Text = totTxt;
                break;
            case Format.TurnDay:
                // The turn number goes into the localized "turn_day" text unpadded.
                text1UI.Text = LocalizationEngine.GetText("turn_day", tot.ToString());
                break;
            default:
                // Any format value not listed above throws.
                throw new ArgumentOutOfRangeException();
        }
    }
}
