/*
 * Shows the run seed in a localized label and attaches a details tooltip.
 */
using Cat.Localization;
using UnityEngine;

public class SeedUI : GameUIElement
{
    public TextUI textUI;
    
    public void OnEnable()
    {
        // Shown value is the seed times a constant, not the raw CRandom seed.
        string seed = (CRandom.I.Seed * 2301).ToString();
        textUI.Text = LocalizationEngine.GetText("ui_seed", seed);
        this.GetOrAddComponent<OhTooltip>().key = "ui_seed_details";
    }
}
