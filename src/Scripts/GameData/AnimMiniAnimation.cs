/*
 * Sets an animation on each filtered creature. In the callback given to SetAnimation it swaps the
 * held resource, picks a default sound from the animation, shows or clears a speech balloon and
 * applies a body color. The held resource can come from the field, from the first chosen resource
 * of a parent ResourceAtPipoEffect, or from the first input of the first creature's home building.
 * When percent is below 1, only a random subset speaks. CustomReset can return creatures to Idle
 * and silence them.
 */
using Cat;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimMiniAnimation : AbstractMiniAnimation
{
    [Header("Animate")]
    public AnimChoice animChoice;
    public bool stopFrame;
    public int stopFrameIndex;
    public float percent = 1;

    /// <summary>
    /// Overwritten at each trigger when one of the two flags below is on, replacing any inspector
    /// value.
    /// </summary>
    public ResourceType heldResource = null;
    public bool heldResourceFromEffect = false;
    public bool heldResourceFromHome = false;
    public int bodyColorIndex = -1;
    public bool resetAtEnd = false;

    [Header("Speak")]
    public SpeakBalloonType bubbleType;
    public AudioID forcedAudio;
    public bool forceSpeakNone;
    public GameElementDefinition defForIcon;

    protected override IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data)
    {
        if (heldResourceFromEffect)
        {
            var effect = GetComponentInParent<ResourceAtPipoEffect>();
            heldResource = effect.ActualChosenResources[0];
        }
        else if (heldResourceFromHome)
        {
            // Needs at least one creature, because the resource is read from the first creature's
            // home.
            heldResource = creatures[0].homeBuilding.GetInputResource(0).type;
        }

        List<Creature> speakingCreatures = null;
        // At least one creature speaks. Example: 4 creatures at 0.1 gives RoundToInt(0.4) = 0,
        // which is raised to 1.
        if (percent < 1)
        {
            int count = Mathf.RoundToInt(percent * creatures.Count);
            count = Mathf.Max(1, count);

            speakingCreatures = RandomUtilities.RouletteSelectNonRepeating(count, creatures, false, false);
        }

        bool waitingSwitch = true;
        for (int i = 0; i < creatures.Count; i++)
        {
            var creature = creatures[i];

            creature.SetAnimation(animChoice, stopFrame, stopFrameIndex, false, () =>
            {
                // True when this creature should speak: every creature when percent is 1 or more,
                // otherwise only the chosen subset.
                var tuple = percent < 1 ? (speakingCreatures.Contains(creature)) : true;

                // Carried resources are cleared every time, so without a held resource the
                // creature carries nothing.
                creature.ClearTransportedResources();

                if (heldResource != null)
                {
                    creature.AddTransportedResource(heldResource);
                }

                // With no forced sound, one is chosen from the animation and written to the field,
                // so later runs of this component keep that sound. Animations not listed leave it
                // at 0.
                if (forcedAudio == 0)
                {
                    switch (animChoice)
                    {
                        case AnimChoice.Scared:
                            forcedAudio = AudioID.scared;
                            break;
                        case AnimChoice.Angry:
                            forcedAudio = AudioID.angry;
                            break;
                        case AnimChoice.Laugh:
                            forcedAudio = AudioID.laugh;
                            break;
                        case AnimChoice.Evil:
                            forcedAudio = AudioID.laugh_evil;
                            break;
                        case AnimChoice.Eat:
                            forcedAudio = AudioID.eat;
                            break;
                        case AnimChoice.Pain:
                            forcedAudio = AudioID.groan;
                            break;
                        case AnimChoice.Dance:
                            forcedAudio = AudioID.sing;
                            break;
                        case AnimChoice.Noh:
                            forcedAudio = AudioID.no;
                            break;
                        case AnimChoice.Yeah:
                            forcedAudio = AudioID.yes;
                            break;
                        case AnimChoice.Trembling:
                            forcedAudio = AudioID.cold;
                            break;
                        case AnimChoice.Pray:
                            forcedAudio = AudioID.prayer;
                            break;
                        case AnimChoice.Seizure:
                            forcedAudio = AudioID.warcry;
                            break;
                        case AnimChoice.Suca:
                            forcedAudio = AudioID.huzzah;
                            break;
                    }
                }

                if (bubbleType != SpeakBalloonType.none && tuple)
                {
                    Sprite faceCardIcon = null;
                    SpeakBalloonType speakType = bubbleType;

                    // scale and def are shown as icon balloons: scale uses the small sprite of the
                    // main class of the parent event's definition, and def uses defForIcon's icon.
                    if (bubbleType == SpeakBalloonType.scale)
                    {
                        speakType = SpeakBalloonType.icon;
                        faceCardIcon = GetComponentInParent<EventLogic>().GetEventDefinition().GetMainClass().GetSmallBadClassSprite();
                    }
                    else if (bubbleType == SpeakBalloonType.def)
                    {
                        speakType = SpeakBalloonType.icon;
                        faceCardIcon = defForIcon.SpecificIcon;
                    }

                    // The third argument is true only when an owner sequence exists and it is not
                    // an actual event.
                    creature.StartSpeaking(speakType, faceCardIcon,
                        ssga != null && !ssga.IsActualEvent, forcedAudio);
                }
                else if (forcedAudio != 0)
                {
                    // StartSpeaking is still called with type none so the forced sound is used
                    // without a balloon.
                    creature.StartSpeaking(SpeakBalloonType.none, null,
                        ssga != null && !ssga.IsActualEvent, forcedAudio);
                }
                // A creature outside the speaking subset, or any creature when forceSpeakNone is
                // set, stops speaking even if speech was started just above.
                if (forceSpeakNone || !tuple)
                {
                    creature.StopSpeaking();
                }

                creature.SetBodyColorIndex(bodyColorIndex);

                waitingSwitch = false;
            }, true);
        }

        // Returns at once; the per-creature work happens in the callbacks, not in this coroutine.
        yield break;
    }

    private int counter = 0;
    private IEnumerator WaitForAnimFramesCO(List<Creature> creatures, int frames)
    {
        Creature c = creatures[0];
        counter = 0;
        c.ssAnimator.Current.onAnimationSwap += OnSwap;

        while (counter < frames)
        {
            yield return null;
        }

        c.ssAnimator.Current.onAnimationSwap -= OnSwap;
    }

    void OnSwap(AnimChoice s, int i)
    {
        counter++;
    }

    /// <summary>
    /// TriggerCO calls this with the unfiltered selected creatures.
    /// </summary>
    protected override void CustomReset(List<Creature> creatures)
    {
        if (resetAtEnd)
        {
            foreach (var creature in creatures)
            {
                creature.SetAnimation(AnimChoice.Idle);
                creature.StopSpeaking();
            }
        }
    }
}
