/*
 * Fills one augur choice card from an event prediction: class badge, threat number and bar, nature
 * icon with tooltip, preventable background colour and an optional branch tag. The button always
 * reads the scale's pretty name plus "!". The detail line shows the event's name when the
 * prediction also reveals the event; otherwise it gets a localized hint picked by the prediction's
 * nature. Hover highlights are toggled separately through the two select methods.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Cat.Localization;

public class UIAugurChoice : InteractableUIElement
{
    //Content
    public Image classUI;
    public TextUI scaleValueUI;
    
    public Image iconUI;

    public ActionButton actionButton;
    public Image preventableBG;
    public TextUI buttonTextUI;
    public TextUI detailTextUI;
    public IconsBarUI threatBarUI;
    public ValuedIconUI branchUI;
    
    public GameObject uiHighlight;  //Highlight entire ui on hover.
    public GameObject uiHighlightChoice;    //Highlight choice on event
    
    public void AddPrediction(EventPrediction prediction)
    {
        bool beta_cleanMode = true;
        // Computed once and reused for the label, bar and tooltip, so all three always show the
        // same number.
        int scaleThreat = Game.I.scalesHandler.ThreatWithBoss(prediction.ScaleDef);
        
        classUI.AssignSprite(prediction.eventClass.GetLargeBadClassSprite());
        scaleValueUI.Text = scaleThreat.ToString();
        iconUI.sprite = prediction.IncomingVisionIcon;
        iconUI.GetOrAddComponent<OhTooltip>().text =
            LocalizationEngine.GetText($"event_nature_{prediction.nature}");
        preventableBG.color = ColorHelper.PreventableColor(prediction.IsPreventable());
        threatBarUI.SetValue(scaleThreat);
        threatBarUI.GetOrAddComponent<OhTooltip>().text =
            LocalizationEngine.GetText($"augur_threat_bar", scaleThreat.ToString());

        // The branch badge appears only when the prediction reveals the event itself and that
        // event has an exclusive path.
        bool isPredictionTheEvent = prediction.PredictedAlsoTheEvent() && prediction.Event.HasExclusivePath;
        branchUI.SetActive(isPredictionTheEvent);
        if (isPredictionTheEvent)
        {
            branchUI.SetText(prediction.Event.PathBranch);
        }

        string scaleText = Game.I.scalesHandler.GetBadScalePrettyName(prediction.ScaleDef);
        // beta_cleanMode is a local fixed to true, so the branch taken depends only on
        // PredictedAlsoTheEvent.
        if (beta_cleanMode && prediction.PredictedAlsoTheEvent())
        {
            buttonTextUI.Text = scaleText + "!";
            detailTextUI.Text = prediction.Event.GetPrettyName(false);
        }
        else
        {
            buttonTextUI.Text = scaleText + "!";
            detailTextUI.Text = "";
            
            // A random alive pip is picked before the switch for every nature, but only the Risk
            // text uses its name.
            Pipo rpip = RandomUtilities.ChooseOne(Game.I.pipsHandler.GetAllAlivePips_NoAlloc());
            switch (prediction.nature)
            {
                case EventNature.ScaleFlow:
                    // Events with an exclusive path use the _tagged key; all others use
                    // augur_detail_flow_1.
                    string suffmod = prediction.Event.HasExclusivePath ? "tagged" : "1";
                    detailTextUI.Text = LocalizationEngine.GetText(
                        $"augur_detail_flow_{suffmod}",
                        scaleText, prediction.Event.PathRoot, prediction.Event.PathBranch);
                    break;
                case EventNature.Risk:
                    // The random suffix is used only for untagged events. The key joins the scale
                    // asset name and the suffix, so a scale named X with suffix 1 gives
                    // augur_detail_risk_X_1.
                    int randInt = CRandom.I.IntControlled(0, 3);
                    string suffmod2 = prediction.Event.HasExclusivePath ? "tagged" : randInt.ToString();
                    detailTextUI.Text = LocalizationEngine.GetText(
                        $"augur_detail_risk_" + $"{prediction.ScaleDef.name}_" + $"{suffmod2}",
                        rpip.OwnName(false), prediction.Event.PathRoot, prediction.Event.PathBranch);
                    break;
                case EventNature.ToBe:
                    detailTextUI.Text = "A mystery";
                    break;
                // These natures keep the empty detail text set before the switch.
                case EventNature.Season:
                case EventNature.Apocalyptic:
                case EventNature.Lucky:
                case EventNature.Minor:
                case EventNature.ApocalypticLucky:
                    break;
                // Any nature not listed above throws instead of leaving the text blank.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    public void SelectHighlight(bool choice)
    {
        uiHighlight.SetActive(choice);
    }
    
    public void SelectHighlightChoice(bool choice)
    {
        uiHighlightChoice.SetActive(choice);
    }
}
