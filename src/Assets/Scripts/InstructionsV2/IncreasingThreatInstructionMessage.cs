/*
 * When enabled, fills a threat hint panel. Three labels show the attack value for threat 1 to 3,
 * the difficulty widget syncs to the current difficulty, and one row per scale value from 1 to
 * MAX_SCALE_VALUE pairs the heat class's rise icon and gem with the pips lost. Any exception is
 * caught and logged as a warning, so base.OnEnable still runs.
 */
using UnityEngine;

public class IncreasingThreatInstructionMessage : TurnInstructionMessage
{
    public TextUI increase1;
    public TextUI increase2;
    public TextUI increase3;
    public TextUI increase4;
    public TextUI increase5;
    public TextUI increase6;
    public UIDifficulty UIDifficulty;
    public UIThreatValues UIThreatValues;

    protected override void OnEnable()
    {
        try
        {
            increase1.Text = string.Format("+{0}", Game.I.scalesHandler.ThreatToAttackValue(1));
            increase2.Text = string.Format("+{0}", Game.I.scalesHandler.ThreatToAttackValue(2));
            increase3.Text = string.Format("+{0}", Game.I.scalesHandler.ThreatToAttackValue(3));
            UIDifficulty.SetDifficultyFromCurrent();
            // Row indices are zero-based while the shown threat is i + 1; e.g. i = 0 shows threat
            // 1 and ThreatToAttackValue(1).
            for (int i = 0; i < Config.MAX_SCALE_VALUE; i++)
            {
                int value = i + 1;
                int losePips = Game.I.scalesHandler.ThreatToAttackValue(value);
                ScaleDefinition scale = Game.I.eventController.HeatClass.scale;
                this.UIThreatValues.SetRow(i, SpritesHandler.Instance.GetEffectTypeIcon(EffectType.ScaleRise, scale), value, scale.riseGem.sprite, losePips);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning(string.Format("Caught: {0}", e));
        }

        base.OnEnable();
    }

}
