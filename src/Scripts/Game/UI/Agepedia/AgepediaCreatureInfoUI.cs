/*
 * Fills the Agepedia creature panel with what the creature eats, adding that row only when
 * EatenFoodOrTrait is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class AgepediaCreatureInfoUI : AgepediaCustomInfoUI
{
    public InfoContainerUI generalUI;
    public void SetDefinition(CreatureDefinition creatureDef)
    {
        // General info (food)
        generalUI.SetTitle("food", "info_creature_eatenfood", true);
        if (creatureDef.EatenFoodOrTrait != null) {
            generalUI.AddItemWPrefix(creatureDef.EatenFoodOrTrait);
        }
    }
}
