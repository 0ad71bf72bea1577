/*
 * Assigns or clears the VIP role of each target pip, posting a short message for each change and
 * optionally setting InVillage to false. When alignment is set, Perform first replaces
 * vipDefinition with a random selectable VIP definition of that alignment. In that case the
 * tooltip shows the alignment's localized name instead.
 */
using Cat.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
 
 
public class SetVIPEffect : PipoEventEffect
{
    public VipDefinition vipDefinition;
    public Alignment alignment;
    public bool allowOnVip;
    public bool removeIt;
    public bool moveOffVillage;

    public override EffectType EffectType => EffectType.VipAdd;

    public override List<Pipo> FilterTargets(List<Pipo> targets)
    {
        if (removeIt)
            return targets;

        // Keeps pips that don't already have this VIP (any pip if vipDefinition is null) and that
        // aren't VIPs at all unless allowOnVip is set. Removal mode skips all filtering.
        return targets.LWhere(c => (this.vipDefinition == null || c.VipDefinition != this.vipDefinition) && (this.allowOnVip || !c.IsVip));
    }

    public override IEnumerator Perform(List<Pipo> targets)
    {
        // default(Alignment) means no alignment was chosen. The random pick stays in vipDefinition
        // after Perform.
        if (this.alignment != default(Alignment))
            this.vipDefinition = Game.I.pipsHandler.GetAllVIPDefinitions().Where(x =>
            {
              if (x.Alignment == this.alignment)
                return x.canBeSelectedAsRnd;
              return false;
            }).ChooseOne(true);

        for (int index = 0; index < targets.Count; ++index)
        {
            Pipo target = targets[index];

            if (this.removeIt)
            {
                // The removal message is posted only when the pip had a VIP, but SetVIP(null) runs
                // regardless.
                if (target.VipDefinition != null)
                    ShortMessageGUI.AddMessage(LocalizationEngine.GetText("msg_vip_remove", target.OwnName(true), target.VipDefinition.GetPrettyName(true)), (GameElementDefinition) target.VipDefinition);
                target.SetVIP((VipDefinition) null);
            }
            else
            {
                ShortMessageGUI.AddMessage(LocalizationEngine.GetText("msg_vip_morph", target.OwnName(true), this.vipDefinition.GetPrettyName(true)), (GameElementDefinition) this.vipDefinition);
                target.SetVIP(this.vipDefinition);
            }

            if (moveOffVillage)
                target.InVillage = false;
        }

        yield break;
    }

    public override string[] TooltipParams 
    {
        get 
        {
            string a = "TODO VIP TOOLTIP";
            if (this.vipDefinition != null)
                a = this.vipDefinition.GetPrettyName(false);

            if (this.alignment != default(Alignment))
                a = LocalizationEngine.GetText("vip_alignment_" + this.alignment.ToString().ToLower());

            return new string[1]
            {
              a
            };
        }
    }

}
