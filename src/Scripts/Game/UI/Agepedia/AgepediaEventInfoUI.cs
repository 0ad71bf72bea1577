/*
 * Fills the Agepedia detail panel for an event definition. SetDefinition shows constraints only
 * when there are any, sets a five-slot rarity toggle, and builds a general section with nature,
 * class, expansion-gated weather and choice rows, and a difficulty row. It then picks one of two
 * effect displays: choice events get one UIEventChoice panel per gathered path, and all other
 * events get the single EffectRecapUI. The selector, threat, chain, branch-tag and duration
 * sections are configured but end up inactive.
 */
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;

public class AgepediaEventInfoUI : AgepediaCustomInfoUI
{
    public EventDurationUI eventDurationUI;
    public EffectRecapUI effectsUI;
    public EventThreatValuesUI threatsUI;
    public EventThreatBarUI threatBarUI;
    public UIEventChoice[] choiceEffectsUIs;
    public InfoContainerUI generalInfoUI;
    public EventConstraintsUI eventConstraintsUI;
    public EventSelectorUI eventSelectorUI;
    public InfoContainerUI eventChainsInfoUI;
    public InfoContainerUI branchTagsInfoUI;
    public ToggleListUI rarityUI;
    public InfoContainerUI typeUI;

    public void SetDefinition(EventDefinition eDef)
    {
        // Constraints
        eventConstraintsUI.SetConstraints(eDef);
        // NConstraints is read after SetConstraints, so the section is visible only when this
        // event produced at least one constraint.
        eventConstraintsUI.SetActive(eventConstraintsUI.NConstraints > 0);

        // Selectors
        eventSelectorUI.SetActive(false);
        rarityUI.GetComponent<InfoContainerUI>().SetTitle("", "info_event_rarity", true);
        // The rarity value is drawn on a toggle list with 5 slots.
        rarityUI.SetValue(eDef.rarity, 5);
        rarityUI.SetActive(true);

        // Threats
        threatsUI.SetDefinition(eDef);
        threatsUI.SetActive(false);
        threatBarUI.SetDefinition(eDef);
        threatBarUI.SetActive(false);

        // Event chains
        eventChainsInfoUI.SetTitle("chain", "info_event_chains", true);
        for(int i = 0; i < eDef.nextEvents.Length; i++)
        {
            eventChainsInfoUI.AddItem(eDef.nextEvents[i]);
        }
        eventChainsInfoUI.SetActive(false);

        // Branch tags
        branchTagsInfoUI.SetActive(eDef.HasExclusivePath);
        branchTagsInfoUI.SetTitle("branching", "info_event_branchtags", true);
        branchTagsInfoUI.AddTextItem(LocKey.RAW(eDef.PathBranch));
        branchTagsInfoUI.SetActive(false);

        // General
        generalInfoUI.SetTitle("general", "info_event_general", true);
        // The AgepediaNature value is spliced into two keys; for example, a nature of X gives
        // event_nature_X for the row text and tp_event_nature_X as the second key.
        generalInfoUI.AddItemWPrefix(eDef.NatureIcon, 
            new LocKey(string.Format("event_nature_{0}", eDef.AgepediaNature)), 
            new LocKey(string.Format("tp_event_nature_{0}", eDef.AgepediaNature)), 
            null, new LocKey("info_event_nature"));
        generalInfoUI.AddItemWPrefix(eDef.GetMainClass().GetBasicSprite(),
            new LocKey("info_event_class", eDef.GetMainClass().PrettyName), new LocKey("tp_info_event_class"),
            null, new LocKey("info_event_class"));
        // Weather and choice rows appear only with the EventsUpdate expansion. A weather event
        // also gets a turns row built from LastingTurns; for example, 4 turns gives
        // css_effect_duration_turns with "4".
        if (ExpansionChecker.HasExpansion(GameExpansion.EventsUpdate))
        {
            if(eDef.IsWeather())
            {
                generalInfoUI.AddItem(SpritesHandler.Instance.GetIcon(EventDuration.Weather), new LocKey("event_nature_weather"));
                generalInfoUI.AddItem(SpritesHandler.Instance.GetGeneralIcon("duration"), new LocKey("css_effect_duration_turns", "" + eDef.LastingTurns));
            }
            if(eDef.isChoice)
            {
                generalInfoUI.AddItem(SpritesHandler.Instance.GetIcon(EventDuration.Choice), new LocKey("event_nature_choice"));
            }
        }
        int minLevel = eDef.MinLevel;
        int maxLevel = eDef.MaxLevel;
        // Exactly one of three cases applies. A forced-mortal event shows the deadly row only with
        // EventsUpdate and never a level row. Otherwise the event shows either a single level or a
        // range; for example, MinLevel 2 and MaxLevel 5 give info_event_level with "2" and "5".
        if (eDef.ForcedMortal)
        {
            if (ExpansionChecker.HasExpansion(GameExpansion.EventsUpdate))
            {
                generalInfoUI.AddItem(SpritesHandler.Instance.GetGeneralIcon("deadly"), "event_nature_mortal");
            }
        }
        else if (eDef.ShowSingleLevel)
        {
            generalInfoUI.AddItem(SpritesHandler.Instance.GetGeneralIcon("difficulty"), new LocKey("info_event_level_single", minLevel.ToString()));
        }
        else
        {
            generalInfoUI.AddItem(SpritesHandler.Instance.GetGeneralIcon("difficulty"), new LocKey("info_event_level", minLevel.ToString(), maxLevel.ToString()));
        }

        // Duration
        eventDurationUI.SetActive(false);

        if (eDef.IsChoice())
        {
            // choices
            effectsUI.SetActive(false);
            // GatherPaths on the prefab's PoseChoiceEventEffect decides how many choice panels are
            // used. choiceEffectsUIs must hold at least that many entries, because panel i is
            // indexed directly by path i.
            var choices = eDef.EventLogicPrefab.GetComponent<PoseChoiceEventEffect>().GatherPaths();
            for (int i = 0; i < choices.Count; i++)
            {
                var path = choices[i];
                var effectsUI = choiceEffectsUIs[i];
                effectsUI.AddChoices(path);
                effectsUI.SetActive(true);
            }
            // Hides every panel beyond the gathered path count; for example, 2 paths with 4 panels
            // hides panels 2 and 3.
            for (int i = choices.Count; i < choiceEffectsUIs.Length; i++)
            {
                choiceEffectsUIs[i].SetActive(false);
            }
        }
        else
        {
            // Non-choice events hide all choice panels and use the single recap, which is
            // activated before being filled from the event.
            foreach (var e in choiceEffectsUIs) e.SetActive(false);

            effectsUI.SetActive(true);
            effectsUI.SetEffectsFromEvent(eDef);
        }
        // Only the general section has its fitters refreshed after its rows were added.
        generalInfoUI.RefreshFitters();
    }
}
