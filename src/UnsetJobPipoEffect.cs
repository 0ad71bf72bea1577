/*
 * Strips each target pip of its VIP role or, for a non-VIP, of its profession; UntrainProfession
 * runs even for pips without one.
 */
using System.Collections;
using System.Collections.Generic;
 
 
public class UnsetJobPipoEffect : PipoEventEffect
{
    /// <summary>
    /// Static, so it is shared by all instances. It holds the job name of the last professional
    /// untrained here and is left unchanged for other pips.
    /// </summary>
    public static string PREV_JOB_NAME;

    public override EffectType EffectType => EffectType.PipMorph;

    public override IEnumerator Perform(List<Pipo> targets)
    {
        foreach (Pipo pipo in targets)
        {
            if (pipo.IsVip)
            {
                pipo.SetVIP((VipDefinition) null);
            }
            else
            {
                if (pipo.IsProfessional)
                    PREV_JOB_NAME = pipo.jobDefinition.GetPrettyName(false);
                pipo.UntrainProfession();
            }
        }

        yield break;
    }
}
