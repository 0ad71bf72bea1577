/*
 * Fills a details panel for an incoming event prediction. Effects, name and duration come from
 * UIEventDetails.SetEffects. The panel then adds the chain-from and chain-to lists, the branch
 * tag, traits, threat magnitude and the nature icon with a localized tooltip, and finally points
 * the agepedia button at the predicted event.
 */
using TMPro;
using Cat;
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;

public class UIArrivedEventDetails : InteractableUIElement
{
    public TextUI nameText;

    public EffectRecapUI effectRecapUI;
    public EventDurationUI durationUI;
    public EventThreatBarUI threatBarUI;
    public EventThreatMagnitudoUI threatMagnitudoUI;
    public Image natureIconUI;

    public InfoContainerUI chainFromUI, chainToUI, branchUI;
    public InfoContainerUI traitsUI;
    public EventopediaMenuButton agepediaButton;

    public void SetEventPrediction(EventPrediction ePred)
    {
        // A null prediction returns before anything is touched, so every section keeps its
        // previous content.
        if (ePred == null) return;
        UIUtils.RefreshLayout(uiRectTr);
        
        UIEventDetails.SetEffects(ePred, nameText, null, durationUI, effectRecapUI);
        
        #region Chains & Branches
        // The source event is listed only when there is a chained-from prediction and this
        // prediction is not a destiny one.
        bool isChained = ePred.ChainedFromPrediction != null && !ePred.Destiny;
        chainFromUI.SetTitle("arrow", "event_chain_from");
        if (isChained)
        {
            chainFromUI.AddItem(ePred.ChainedFromPrediction.Event);
        }

        DataDrivenEventEffect ddLogic = ePred.EventLogic.GetComponentInChildren<DataDrivenEventEffect>();
        
        chainToUI.SetTitle("arrow", "event_chain_to");
        // Each chained follow-up shows its event class sprite with a turns-until-arrival text; for
        // example, turnsBeforeArrival 2 fills chain_next_turns with "2".
        foreach (EventPrediction next in ddLogic.ChainedToPredictions)
        {
            LocKey turnsText = new LocKey("chain_next_turns", next.turnsBeforeArrival.ToString());
            chainToUI.AddItem(new GameElementFeedback(next.eventClass.sprite, turnsText));
        }

        //Destiny not relevant for the player
        branchUI.SetActive(ePred.Event.HasExclusivePath);
        branchUI.SetTitle("branching", "info_event_branchtags");
        if (ePred.Event.HasExclusivePath)
        {
            branchUI.AddTextItem(LocKey.RAW(ePred.Event.PathBranch));
        }
        branchUI.SetActive(false);
        #endregion
        
        traitsUI.Show();
        traitsUI.SetTitle("trait", "info_traits");
        foreach (var pTrait in ePred.Event.AllAgepediaTraits())
            traitsUI.AddItem(pTrait);
        
        threatMagnitudoUI.SetPrediction(ePred);
        natureIconUI.sprite = ePred.IncomingVisionIcon;
        // The tooltip key is built from the nature enum's name, for example event_nature_Risk.
        natureIconUI.GetOrAddComponent<OhTooltip>().text =
            LocalizationEngine.GetText($"event_nature_{ePred.nature}");

        agepediaButton.def = ePred.Event;
    }
}
