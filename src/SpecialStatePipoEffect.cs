/*
 * Applies a creature special state to target pips, or shifts an existing state's turns up or down
 * by turns, depending on mode. Targets are handled one after another, with a realization pause
 * after each unless merged fast-turn animations are on. With copyFromOther, the state is taken
 * from the first pip selected in the parent StartSequenceGeneralAnimation that is not itself a
 * target.
 */
using Cat.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
 
 
public class SpecialStatePipoEffect : PipoEventEffect
{
    public CreatureSpecialStateDefinition cssDef;
    /// <summary>
    /// Mode drives EffectType, Key, FilterTargets and Perform. Each switch throws
    /// ArgumentOutOfRangeException for values outside the three enum members.
    /// </summary>
    public SpecialStatePipoEffect.Mode mode;
    public int turns;
    public bool copyFromOther;

    public override EffectType EffectType
    {
        get
        {
            switch (this.mode)
            {
                case SpecialStatePipoEffect.Mode.Apply:
                    return EffectType.PipSS;
                case SpecialStatePipoEffect.Mode.Plus:
                    return EffectType.PipSSPlus;
                case SpecialStatePipoEffect.Mode.Minus:
                    return EffectType.PipSSMinus;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Holds the name, the default duration, the shift amount and the chance as a percentage; for
    /// example, ChancePerTarget 0.25 gives "25".
    /// </summary>
    public override string[] TooltipParams => new string[4]
    {
        this.cssDef.GetPrettyName(false),
        this.cssDef.DefaultTurnsDuration.ToString(),
        this.turns.ToString(),
        (this.ChancePerTarget * 100f).ToString("0")
    };

    public override string Key
    {
        get
        {
            // customKey takes priority. Apply uses the base key plus "_duration" unless the state
            // lasts forever, while Plus and Minus build keys such as
            // "event_effect_SpecialStatePipoEffect_Minus".
            if (customKey.Exists())
                return customKey;
            string str;
            if (this.mode == SpecialStatePipoEffect.Mode.Apply)
            {
                str = base.Key ?? "";
                return this.cssDef.lastsForever ? str : str + "_duration";
            }
            string key = "event_effect_" + this.GetType().Name;
            return key + "_" + this.mode.ToString();
        }
    }

    public override List<Pipo> FilterTargets(List<Pipo> targets)
    {
        // In copy mode the mode-specific checks are skipped; pips are kept when
        // HasAnySpecialState(Alignment.NONE) is false.
        if (this.copyFromOther)
            return targets.LWhere(c => !c.HasAnySpecialState(Alignment.NONE));

        switch (this.mode)
        {
            case SpecialStatePipoEffect.Mode.Apply:
                return targets.LWhere(c => c.CanAddSpecialState(this.cssDef));
            case SpecialStatePipoEffect.Mode.Plus:
            case SpecialStatePipoEffect.Mode.Minus:
                return targets.LWhere(c => c.HasSpecialState(this.cssDef));
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public override IEnumerator Perform(List<Pipo> targets)
    {
        if (this.copyFromOther)
        {
            Creature original = null;
            foreach (Creature target in GetComponentInParent<StartSequenceGeneralAnimation>().LatestData.selectedCreatures)
            {
                if (!((IEnumerable<Creature>) targets).Contains<Creature>(target))
                {
                    original = target;
                    break;
                }
            }
            // Uses the source pip's first special state. The copied definition stays in cssDef,
            // where the tooltip and the estimate read it.
            cssDef = (original as Pipo).specialStates[0].cssDef;
        }
        switch (mode)
        {
            case SpecialStatePipoEffect.Mode.Apply:
                for (int iTarget = 0; iTarget < targets.Count; ++iTarget)
                {
                    targets[iTarget].AddSpecialState(cssDef);
                    // Only Apply adds action value; the Plus and Minus branches below add none.
                    EventEffect.TotActionValue += cssDef.ActionValue;

                    if (!TConfig.I.SuperFastPassTurn_MergeAnims)
                        yield return new WaitForSeconds(REALIZATION_TIME);
                }
                break;

            case SpecialStatePipoEffect.Mode.Plus:
                for (int iTarget = 0; iTarget < targets.Count; ++iTarget)
                {
                    targets[iTarget].ShiftSpecialState(cssDef, turns);

                    if (!TConfig.I.SuperFastPassTurn_MergeAnims)
                        yield return new WaitForSeconds(REALIZATION_TIME);
                }
                break;
            case SpecialStatePipoEffect.Mode.Minus:
                for (int iTarget = 0; iTarget < targets.Count; ++iTarget)
                {
                    targets[iTarget].ShiftSpecialState(cssDef, -turns);

                    if (!TConfig.I.SuperFastPassTurn_MergeAnims)
                        yield return new WaitForSeconds(REALIZATION_TIME);
                }
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

    }

    /// <summary>
    /// The pause scales with MiniAnimGroup.periodFactor; for example, a factor of 0.5 gives half a
    /// second.
    /// </summary>
    public float REALIZATION_TIME => 1f * MiniAnimGroup.periodFactor;

    public override float EstimatedActionValue(int nTargets) => nTargets * this.cssDef.ActionValue;

    public enum Mode
    {
        Apply,
        Plus,
        Minus,
    }
}
