/*
 * Fills the Agepedia detail panel for a creature special state definition by writing into several
 * InfoContainerUI sections in one pass. SetDefinition titles each section and then adds one
 * icon-and-text row to the effects list for every flag the definition sets. It lists the special
 * states whose trait tag matches the definition's override tag. It then scans unlocked buildings
 * to collect both the buildings that can cure the state and the distinct resources they cure with.
 * None of the containers are cleared here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AgepediaCSSInfoUI : AgepediaCustomInfoUI
{
    public InfoContainerUI curingUI;
    public InfoContainerUI durationUI;
    public InfoContainerUI scaleBonusUI;
    public InfoContainerUI effectsUI;
    public InfoContainerUI overrideUI;
    public InfoContainerUI curedInBuildingsInfoUI;
    /// <summary>
    /// Rows appear in the order of the checks below, so the effects list always starts with the
    /// duration row, followed by the flag rows in this fixed order.
    /// </summary>
    public void SetDefinition(CreatureSpecialStateDefinition ssDef)
    {
        // Duration
        durationUI.SetTitle("continuous", "info_css_duration", true);
        // The turns text is wrapped with LocKey.RAW instead of being looked up as a localization
        // key.
        durationUI.AddIconItem("turns", LocKey.RAW(ssDef.TurnsString));
        durationUI.SetActive(false);
        // Effects
        effectsUI.SetTitle("instant", "info_css_effects", true);
        // Exactly one duration row is always added: the forever text, or the default turn count;
        // for example, a default of 3 turns gives css_effect_duration_turns with the argument "3".
        if (ssDef.lastsForever) {
            effectsUI.AddItem(SpritesHandler.Instance.GetGeneralIcon("turns"), new LocKey("css_effect_duration_forever"));
        } else {
            effectsUI.AddItem(SpritesHandler.Instance.GetGeneralIcon("turns"), new LocKey("css_effect_duration_turns", ssDef.DefaultTurnsDuration.Get().ToString()));
        }
        if (ssDef.skipsEating) {
            effectsUI.AddItem(SpritesHandler.Instance.GetGeneralIcon("nofood"), new LocKey("css_effect_noeating"));
        }
        if (ssDef.cannotMove) {
            effectsUI.AddItem(SpritesHandler.Instance.GetGeneralIcon("nomove"), new LocKey("css_effect_nomove"));
        }
        if (ssDef.cannotWork) {
            effectsUI.AddItem(SpritesHandler.Instance.GetEffectTypeIcon(EffectType.TerrainUnbuildable), new LocKey("css_effect_nowork"));
        }
        if (ssDef.cannotSelfCure) {
            effectsUI.AddItem(SpritesHandler.Instance.GetSpecialStateIcon("cure"), new LocKey("css_effect_noselfcure"));
        }
        if (ssDef.willKillAtEnd) {
            effectsUI.AddItem(SpritesHandler.Instance.GetEffectTypeIcon(EffectType.PipDeath), new LocKey("css_effect_death"));
        }
        if (ssDef.toAdult) {
            effectsUI.AddItem(SpritesHandler.Instance.GetGameDefinitionSprite(GameDefinitionType.PipDefinition), new LocKey("css_effect_growth"));
        }
        if (ssDef.toHomeless) {
            // A toHomeless state shows a transformation row using the icon and pretty name of
            // toOtherSSAtEnd, so that reference must be set whenever toHomeless is true.
            effectsUI.AddItem(ssDef.toOtherSSAtEnd.SpecificIcon, new LocKey("css_effect_transform", ssDef.toOtherSSAtEnd.GetPrettyName()));
        }
        if (ssDef.unruly) {
            effectsUI.AddItem(SpritesHandler.Instance.GetSpecialStateIcon("unruly"), new LocKey("css_effect_unruly"));
        }
        if (ssDef.insane) {
            effectsUI.AddItem(SpritesHandler.Instance.GetSpecialStateIcon("insane"), new LocKey("css_effect_insane"));
        }
        if (ssDef.skipsBadEffects) {
            effectsUI.AddItem(SpritesHandler.Instance.GetEffectTypeIcon(EffectType.ScaleChange), new LocKey("css_effect_noBadGemsProduction"));
        }
        if (ssDef.expandsToOthers) {
            effectsUI.AddItem(SpritesHandler.Instance.GetSpecialStateIcon("contagious"), new LocKey("css_effect_expand"));
        }
        // The gem row passes the maximum produced count and the gem type's name; for example, a
        // max of 2 gives css_effect_gems with "2" followed by the type name.
        if (ssDef.IsProducingScaleGems()) {
            effectsUI.AddItem(ssDef.producedScaleGem.type.sprite, new LocKey("css_effect_gems", ssDef.producedScaleGem.max.ToString(), ssDef.producedScaleGem.type.GetPrettyName()));
        }
        overrideUI.SetTitle("cure", "info_css_override", true);
        // Skipped when overridenByTag is empty; otherwise every special state whose traitTag
        // equals it, ignoring case, is added as an overriding state.
        if (ssDef.overridenByTag != string.Empty) foreach (CreatureSpecialStateDefinition otherCMDef in Game.I.specialStatesHandler.GetAllCSSDefinitions())
        {
            if (string.Equals(otherCMDef.traitTag, ssDef.overridenByTag, StringComparison.OrdinalIgnoreCase))
            {
                overrideUI.AddItem(otherCMDef);
            }
        }
        curedInBuildingsInfoUI.SetTitle("cure", "info_css_curedin", true);
        var unlockedBuildings = Game.I.buildingsHandler.GetAllUnlockedDefinitions();
        List<BuildingDefinition> curingBuildingsDefinitions = new List<BuildingDefinition>();
        List<ResourceType> curingResources = new List<ResourceType>();
        // Only unlocked buildings are considered. Buildings are listed once each as they match,
        // while resources are deduplicated: two buildings curing with the same resource give two
        // building rows but one resource row.
        foreach (BuildingDefinition unlockedDef in unlockedBuildings)
        {
			if (unlockedDef.CanCure(ssDef)) {
                curingBuildingsDefinitions.Add(unlockedDef);
                var curingResource = unlockedDef.CuringResource(ssDef);
                if (!curingResources.Contains(curingResource)) curingResources.Add(curingResource);
            }
		}

        for (int i = 0; i < curingBuildingsDefinitions.Count; i++)
        {
            BuildingDefinition bDef = curingBuildingsDefinitions[i];
            curedInBuildingsInfoUI.AddItem(bDef);
        }
        curingUI.SetTitle("cure", "info_css_cure", true);
        for (int i = 0; i < curingResources.Count; i++)
        {
            ResourceType rDef = curingResources[i];
            curingUI.AddItem(rDef);
        }

        // Only the override section has its layout fitters refreshed after its rows were added.
        overrideUI.RefreshFitters();
    }
}
