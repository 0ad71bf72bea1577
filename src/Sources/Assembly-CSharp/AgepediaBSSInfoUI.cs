/*
 * Fills the encyclopedia page for a building special state from its definition, writing into
 * separate info containers for curing, duration, override and effects. SetDefinition adds each
 * line only when the matching field of the definition is set, so a state with few traits gets a
 * short effects list.
 */
using UnityEngine;

public class AgepediaBSSInfoUI : AgepediaCustomInfoUI
{
    public InfoContainerUI generalUI;

    public InfoContainerUI curingUI;

    public InfoContainerUI durationUI;

    public InfoContainerUI effectsUI;

    public InfoContainerUI overrideUI;

    public InfoContainerUI scaleBonusUI;

    public void SetDefinition(BuildingSpecialStateDefinition ssDef)
    {
        // The cure section gets its title unconditionally and is not hidden, so it stays visible
        // even when neither cure line below is added.
        this.curingUI.SetTitle("cure", "info_bss_cure", true);
        // Only the first resource of RemovalCost is shown, at its max amount. Any further cost
        // entries are not listed.
        if (ssDef.CanBeCured)
        {
            this.curingUI.AddItem(ssDef.RemovalCost.Resources[0].type, ssDef.RemovalCost.Resources[0].max, LocKey.Empty);
        }
        // The trait check relies on the field converting to bool, so this line appears only when a
        // clearing trait is assigned.
        if (ssDef.clearedByEventTrait)
        {
            this.curingUI.AddItem(ssDef.clearedByEventTrait, LocKey.Empty, 0, null, null);
        }
        // The duration section is filled and then switched off. The duration is shown instead as
        // the first line of the effects list below.
        this.durationUI.SetTitle("continuous", "info_css_duration", true);
        this.durationUI.AddIconItem("turns", LocKey.RAW(ssDef.TurnsString), LocKey.Empty);
        this.durationUI.SetActive(false);
        // ShowIf both toggles the section and returns the condition, so the section is filled only
        // when the definition names an override tag.
        if (this.overrideUI.ShowIf(ssDef.overridenByTag != string.Empty))
        {
            this.overrideUI.SetTitle("cure", "info_bss_override", true);
            BuildingSpecialStateDefinition[] allBSSDefinitions = Game.I.specialStatesHandler.GetAllBSSDefinitions().ToArray();
            for (int iDef = 0; iDef < allBSSDefinitions.Length; iDef++)
            {
                BuildingSpecialStateDefinition testDef = allBSSDefinitions[iDef];
                // Tags match case-insensitively, so a traitTag of "Fire" matches an overridenByTag
                // of "fire". Every matching definition is listed, not just the first.
                if (string.Equals(testDef.traitTag, ssDef.overridenByTag, System.StringComparison.OrdinalIgnoreCase))
                {
                    this.overrideUI.AddItem(testDef, LocKey.Empty, 0, null, null);
                }
            }
        }
        this.effectsUI.SetTitle("instant", "info_css_effects", true);

        // Exactly one of these two duration lines is always added: forever, or the default turn
        // count.
        if (ssDef.lastsForever)
        {
            this.effectsUI.AddItem(SpritesHandler.Instance.GetGeneralIcon("turns"), new LocKey("css_effect_duration_forever"), LocKey.Empty, 0);
        }
        else
        {
            this.effectsUI.AddItem(SpritesHandler.Instance.GetGeneralIcon("turns"), new LocKey("css_effect_duration_turns", ssDef.defaultTurnsDuration.ToString()), LocKey.Empty, 0);
        }

        // Bonus or malus
        if (ssDef.productionBonus != 0f)
        {
            // The fraction is turned into a percentage, so 0.25 becomes "25" and -0.1 becomes
            // "-10". A malus uses the same "plus" icon as a bonus.
            this.effectsUI.AddItem(SpritesHandler.Instance.GetGeneralIcon("plus"), new LocKey("bss_effect_bonus", (ssDef.productionBonus * 100f).ToString()), LocKey.Empty, 0);
        }

        // Expand
        if (ssDef.expandsToNeighs)
        {
            this.effectsUI.AddItem(SpritesHandler.Instance.GetGeneralIcon("expand"), new LocKey("bss_effect_expands"), LocKey.Empty, 0);
        }

        // Move
        if (ssDef.movesToNeighs)
        {
            this.effectsUI.AddItem(SpritesHandler.Instance.GetGeneralIcon("move"), new LocKey("bss_effect_moves"), LocKey.Empty, 0);
        }

        // Damage
        if (ssDef.damagePerTurn > 0)
        {
            this.effectsUI.AddItem(SpritesHandler.Instance.GetEffectTypeIcon(EffectType.BuildingDamage, null), new LocKey("bss_effect_damaged"), LocKey.Empty, 0);
        }

        // Production blocked
        if (ssDef.productionBlocked)
        {
            // The production, pip and dwelling blocks all share the TerrainUnbuildable icon and
            // differ only in their text key.
            this.effectsUI.AddItem(SpritesHandler.Instance.GetEffectTypeIcon(EffectType.TerrainUnbuildable, null), new LocKey("bss_effect_productionblocked"), LocKey.Empty, 0);
        }

        // All pips blocked
        if (ssDef.allPipsBlocked)
        {
            this.effectsUI.AddItem(SpritesHandler.Instance.GetEffectTypeIcon(EffectType.TerrainUnbuildable, null), new LocKey("bss_effect_noassignment"), LocKey.Empty, 0);
        }

        // Dwelling blocked
        if (ssDef.dwellingBlocked)
        {
            this.effectsUI.AddItem(SpritesHandler.Instance.GetEffectTypeIcon(EffectType.TerrainUnbuildable, null), new LocKey("bss_effect_noliving"), LocKey.Empty, 0);
        }

        // Add CSS
        if (ssDef.assignedCSS != null)
        {
            this.effectsUI.AddItem(ssDef.assignedCSS.SpecificIcon, new LocKey("bss_effect_addscss", ssDef.assignedCSS.GetPrettyName(false)), LocKey.Empty, 0);
        }
        if (ssDef.affectsTerrains)
        {
            this.effectsUI.AddItem(SpritesHandler.Instance.GetEffectTypeIcon(EffectType.TerrainMorph, null), new LocKey("bss_effect_affectsterrain"), LocKey.Empty, 0);
        }
        if (ssDef.IsProducingScaleGems())
        {
            // The gem line shows the max amount and the gem type name, both taken from
            // producedScaleGem.
            this.effectsUI.AddItem(ssDef.producedScaleGem.type.sprite, new LocKey("css_effect_gems", ssDef.producedScaleGem.max.ToString(), ssDef.producedScaleGem.type.GetPrettyName(false)), LocKey.Empty, 0);
        }

        // Fitters are refreshed on the cure container only.
        this.curingUI.RefreshFitters();
    }
}
