/*
 * Shows the current phase icon and at most one warning: an icon with a localized text, or neither.
 * Each Set method chooses a general icon key and a localization key and passes them through
 * SetWarning.
 */
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;

// The warning beside the next-turn button: the icon of the current phase, and what waits before the turn passes.
public class NextTurnWarningUI : GameUIElement
{
    public Image phaseIconImage;
    public Image warningIconImage;
    public TextUI warningTextUI;

    public void SetPhaseIcon(string spriteKey)
    {
        phaseIconImage.sprite = SpritesHandler.Instance.GetGeneralIcon(spriteKey);
    }

    public void SetNoWarning()
    {
        warningIconImage.SetActive(false);
        warningTextUI.SetActive(false);
    }

    public void SetWorkTime()
    {
        SetWarning(SpritesHandler.Instance.GetGeneralIcon("build"), "warning_work");
    }

    public void SetNightTime()
    {
        SetWarning(SpritesHandler.Instance.GetGeneralIcon("phase_night"), "warning_night");
    }

    public void SetResearchNeeded()
    {
        SetWarning(SpritesHandler.Instance.GetGeneralIcon("research"), "warning_research");
    }

    public void SetEventIncoming(IUIPrediction uiPrediction)
    {
        var scaleDef = uiPrediction.EventPrediction.ScaleDef;
        // An event warning uses the specific icon of the prediction's scale when it has one,
        // otherwise the general event icon.
        SetWarning(scaleDef != null ? scaleDef.SpecificIcon : SpritesHandler.Instance.GetGeneralIcon("event"), "warning_event");
    }

    private void SetWarning(Sprite icon, string locKey)
    {
        warningIconImage.sprite = icon;
        warningIconImage.SetActive(true);
        // Icon and text are always switched on together, matching SetNoWarning, which hides both.
        warningTextUI.Text = LocalizationEngine.GetText(locKey);
        warningTextUI.SetActive(true);
    }
}
