/*
 * Runs the effects of the parent EventLogic, then applies the event definition's tag and
 * connection assignments. When areChoiceEffects is set, the parent PoseChoiceEventEffect triggers
 * the choice effects instead. Otherwise, if there are targets and sequencing is on, effects run
 * once per target in list order; if not, one InternalExecutionCO call handles them. Each step is
 * awaited before the next starts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ExecEffectMiniAnimation : AbstractMiniAnimation
{
    public override bool IsExecution
    {
        get
        {
            return true;
        }
    }

    public bool perTarget = false;
    public bool eachTargetInSequence = true;
    public EffectType OnlyEffect = EffectType.NONE;
    public bool IgnoreTaggigsForThisEffect;

    [HideInInspector]
    public bool areChoiceEffects = false;

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        EventLogic el = GetComponentInParent<EventLogic>();

        // Skipping animations turns off per-target sequencing, so the whole effect goes through
        // the single InternalExecutionCO call even when targets exist.
        bool inSequence = eachTargetInSequence;
        if (skipAnimations)
        {
            inSequence = false;
        }


        if (areChoiceEffects)
        {
            PoseChoiceEventEffect posingChoiceEffects = transform.GetComponentInParent<PoseChoiceEventEffect>();
            yield return posingChoiceEffects.TriggerChoiceEffects(OnlyEffect);
        }
        else
        {
            bool runPerTarget = perTarget;
            // A non-empty target list forces per-target mode, so perTarget only changes the
            // outcome when targets is null or empty.
            if (targets != null && targets.Count > 0)
            {
                runPerTarget = true;
            }

            if (runPerTarget && inSequence)
            {

                for (int iTarget = 0; iTarget < targets.Count; iTarget++)
                {
                    GameWorldElement t = targets[iTarget];

                    // A target whose type does not match the kind of the parent event logic is
                    // passed over with no effect.
                    if (t is Building && el is BuildingEventLogic)
                    {
                         yield return (el as BuildingEventLogic).InternalExecutionPerTargetCO((Building)t, OnlyEffect);
                    } else if (t is Pipo && el is PipoEventLogic)
                    {
                         yield return (el as PipoEventLogic).InternalExecutionPerTargetCO((Pipo)t, OnlyEffect);
                    } else if (t is MapTerrain && el is TerrainEventLogic)
                    {
                         yield return (el as TerrainEventLogic).InternalExecutionPerTargetCO((MapTerrain)t, OnlyEffect);
                    } else if (t is Creature && el is CreatureEventLogic)
                    {
                         yield return (el as CreatureEventLogic).InternalExecutionPerTargetCO((Creature)t, OnlyEffect);
                    }

                }

            }
            else
            {

                yield return el.InternalExecutionCO(OnlyEffect);

            }
        }

        // Tags and connections are assigned after the effects, whichever path ran above, for the
        // same creatures and targets.
        if (!IgnoreTaggigsForThisEffect)
        {

            if (el.eventDefinition.TagAssignments.HasElements())
            {
                yield return AddTagEffect.AssignTags(creatures, targets, el.eventDefinition.TagAssignments, el.eventDefinition.TagLinkInverted);
            }

            if (el.eventDefinition.ConnectionAssignments.HasElements())
            {
                yield return AddTagEffect.AssignConnections(creatures, targets, el.eventDefinition.ConnectionAssignments, el.eventDefinition.TagLinkInverted);
            }

        } 

    }

}
