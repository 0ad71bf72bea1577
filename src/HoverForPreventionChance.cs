using Cat.Localization;
using UnityEngine;

// The hover of a scale's balance that tells the chance of preventing its event, from the event's attack and the village's defense.
public class HoverForPreventionChance : MonoBehaviour
{
    public int attackStrength;
    public int defenseStrength;

    private ScaleDefinition scale;

    public void Init(ScaleDefinition scale, UIScaleBalance balance)
    {
        this.scale = scale;
        RefreshValues(balance);
    }

    public void RefreshValues(UIScaleBalance balance)
    {
        var tooltip = this.GetOrAddComponent<OhTooltip>();
        if (attackStrength <= 0 && defenseStrength <= 0)
        {
            tooltip.text = "";
            return;
        }
        float fulfilChance = Game.I.PredictionBattleHandler.ChanceBetweenAttackAndDefense(attackStrength, defenseStrength, scale, out _, out _);
        int preventionPercent = Mathf.RoundToInt((1f - fulfilChance) * 100f);
        tooltip.text = LocalizationEngine.GetText("ui_prevention_chance", preventionPercent.ToString(), attackStrength.ToString(), defenseStrength.ToString());
    }
}
