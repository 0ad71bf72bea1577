/*
 * Fills one exploration result entry. The tooltip is fed result.def, an icon is picked by effect
 * type, and the result value is written as text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Age.Exploration
{
    public class PackResultUI : GameUIElement
    {
        public Image imageUI;
        public TextUI textUI;

        public void SetResult(PackResult result)
        {
            var tooltip = GetComponent<OhTooltip>();
            tooltip.Fed = result.def;

            // default icon & flag text
            imageUI.sprite = Game.I.spritesHandler.GetEffectTypeIcon(result.type);

            // The generic effect-type icon set above stays for any case that doesn't replace it.
            switch (result.type)
            {
                // These types read def as a ResourceType. If def is another type, the as cast
                // gives null and reading sprite throws.
                case EffectType.ResourceAdd:
                case EffectType.ResourceRemove:
                case EffectType.ScaleRise:
                case EffectType.ScaleLower:
                case EffectType.EventTrigger:
                case EffectType.PipRename:
                    imageUI.sprite = (result.def as ResourceType).sprite;
                    break;
                // Creature effects show the definition's own icon.
                case EffectType.CreatureAdd:
                case EffectType.CreatureDeath:
                case EffectType.CreatureSS:
                    imageUI.sprite = result.def.SpecificIcon;
                    break;
                // These three types keep the generic icon and only switch the tooltip to a fixed
                // text key.
                case EffectType.ResearchKnowledge:
                    tooltip.key = "pack_result_knowledge";
                    break;
                case EffectType.PipDeath:
                    tooltip.key = "pack_result_death";
                    break;
                case EffectType.EventUnlock:
                    tooltip.key = "pack_result_event";

                    break;
                // The remaining types keep both the generic icon and the tooltip's existing key.
                case EffectType.ResourceTransform:
                    break;
                case EffectType.ResearchUnlock:
                    break;
                case EffectType.PipAdd:
                    break;
                case EffectType.PipExile:
                    break;
                case EffectType.PipSS:
                    break;
                case EffectType.TerrainUnlock:
                    break;
                case EffectType.BuildingUnlock:
                    break;
                default:
                    break;
            }

            // The value text is written for every effect type.
            textUI.Text = result.value.ToString();
        }
    }
}
