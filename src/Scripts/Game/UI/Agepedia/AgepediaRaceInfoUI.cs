/*
 * Fills the Agepedia race panel. It adds a localized sex row only when the race's morph forces a
 * sex, and a base food row with an eaten-food prefix when BaseFood is set.
 */
using UnityEngine;
using Cat.Localization;

public class AgepediaRaceInfoUI : AgepediaCustomInfoUI
{
    public InfoContainerUI generalUI;
    public void SetDefinition(RaceDefinition raceDef)
    {
        // General info
        generalUI.SetTitle("general", "info_race_general", true);
        if (raceDef.morph != null && raceDef.morph.forceSex)
        {
            string sex = raceDef.morph.maleSex ? LocalizationEngine.GetText("sex_male") : LocalizationEngine.GetText("sex_female");
            generalUI.AddTextItem(new LocKey("info_race_sex", sex));
        }
        if (raceDef.BaseFood != null) generalUI.AddItemWPrefix(raceDef.BaseFood, default(LocKey), null, new LocKey("info_race_eatenfood"));
    }
}
