/*
 * Elders are workers whose ElderDefinition supplies both the animator prefab and the voice pitch.
 * They react to building planning and to workers by yelling and showing balloons. Each reaction
 * restarts one shared coroutine, which waits until the elder stops moving, waits two more seconds,
 * then clears its state and sends it wandering. StartVision and StopVision are a pair: the first
 * pauses all logic and the second resumes it. PlayVoiceSFX reduces the many balloon sounds to a
 * small set of elder voice clips. RotatingList is a list that hands out its items in a repeating
 * cycle.
 */
using System.Collections.Generic;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// A list that returns its items in order and starts again after the last one. The list must not be
/// empty before Next is called, because Next reads this[index] directly.
/// </summary>
[System.Serializable]
public class RotatingList<T> : List<T>
{
    /// <summary>
    /// Position of the item Next will return next; it wraps to 0 once it reaches Count.
    /// </summary>
    int index;

    /// <summary>
    /// Returns the current item, then advances the index. With items A, B, C, successive calls
    /// return A, B, C, A, B…
    /// </summary>
    public T Next() {
        T item = this[index];
        index++;
        if (index == this.Count) {
            index = 0;
        }
        return item;
    }
}

public class Elder : Worker
{
    /// <summary>
    /// Set through SetElderDefinition. VoicePitch reads it, so it must be assigned before any voice
    /// is played.
    /// </summary>
    ElderDefinition eDef;

    Coroutine stopActionsCo;

    public ElderDefinition ElderDef { get { return eDef; } }
    /// <summary>
    /// Stores the definition and builds the animator from the definition's ssa game object.
    /// </summary>
    public void SetElderDefinition(ElderDefinition eDef)
    {
        this.eDef = eDef;
        this.InstantiateAnimator(eDef.ssa.gameObject);

    }

    public static bool SwitchedElderVoice = false;

    /// <summary>
    /// Shows an angry balloon and plays a yell, then schedules the return to wandering.
    /// </summary>
    public void ConfirmBuildingPosition(Vector3 pos)
    {
        StartSpeaking(SpeakBalloonType.angry);
        SetAnimation(AnimChoice.Yell);
        ResetStopActionAtEnd();
    }

    public override void SetAnimation(AnimChoice animId, bool stopFrame = false, int stopFrameIndex = 0, bool forced = false, System.Action onAnimChange = null, bool ignoreOverrides = false)
    {
        // The requested animation is passed through FixWalkAnim before the base class plays it.
        animId = FixWalkAnim(animId);       

        base.SetAnimation(animId, stopFrame, stopFrameIndex, forced, onAnimChange, ignoreOverrides);
    }

    /// <summary>
    /// Does nothing while the elder is not Free; otherwise travels to the terrain's LowerPoint.
    /// </summary>
    public void MoveToTerrain(MapTerrain t)
    {
        if (!this.Free)
            return;

        this.Do_TravelToPoint(t.LowerPoint);
    }

    public void EndBuildingPlanning()
    {
        this.ResetStopActionAtEnd();
    }

    /// <summary>
    /// Ignored while the elder is not Free. There is a 25% cosmetic chance of an angry balloon, but
    /// the yell animation always plays. Afterwards the stop coroutine is restarted.
    /// </summary>
    public void FollowWorkerTo(Building b)
    {
        if (!this.Free)
            return;

        this.Do_TravelToPoint(b.Terrain.LowerPoint, false, 2f);

        if (CRandom.I.RollCosmetic(0.25f))
        {
            StartSpeaking(SpeakBalloonType.angry);
        }

        SetAnimation(AnimChoice.Yell);
        this.ResetStopActionAtEnd();
    }

    /// <summary>
    /// Goes through RestartCoroutine with the field passed by ref, so stopActionsCo tracks the stop
    /// coroutine that is currently scheduled.
    /// </summary>
    void ResetStopActionAtEnd()
    {
        this.RestartCoroutine(ref this.stopActionsCo, this.StopActionAtEndCO());
    }

    /// <summary>
    /// Polls each frame until IsOnTheMove is false, then waits 2 seconds. It then clears the
    /// free-course state, hides the balloon and resumes wandering, and finally clears the field so
    /// no stale handle remains.
    /// </summary>
    IEnumerator StopActionAtEndCO()
    {
        while (this.IsOnTheMove())
        {
            yield return null;
        }

        yield return new WaitForSeconds(2f);

        this.ClearFreeCourseState();
        this.StopSpeaking();
        this.Do_Wander();

        this.stopActionsCo = null;
    }

    /// <summary>
    /// PrepareForAnimationCO must finish before the Oracle animation starts. Logic stays paused
    /// until StopVision calls UnpauseAllLogic.
    /// </summary>
    public IEnumerator StartVision()
    {
        yield return this.PrepareForAnimationCO();
        SetAnimation(AnimChoice.Oracle);
        PauseAllLogic();
        StartSpeaking(SpeakBalloonType.surprise);
        PlayVoiceSFX(AudioID.surprise, true);

    }

    /// <summary>
    /// Reverts everything StartVision set up and also stops the camera's zoom follow. All the work
    /// happens before the first yield, so the whole undo happens as soon as the coroutine starts.
    /// </summary>
    public IEnumerator StopVision()
    {
        SetAnimation(AnimChoice.Idle);
        UnpauseAllLogic();
        StopSpeaking();
        CameraZoomer.I.StopZoomFollow();
        yield break;
    }

    protected override float VoicePitch { get { return eDef.voicePitch; } }


    /// <summary>
    /// Maps a balloon to its audio ID and then to an elder voice clip. Hurt, ailment and protest
    /// sounds become angry; grunt becomes no; music becomes sing; laugh-like sounds become laugh.
    /// None and eat pass through unchanged, and anything unlisted becomes angry. For example, a
    /// weep balloon plays the angry clip.
    /// </summary>
    public override void PlayVoiceSFX(
        SpeakBalloonType bType, bool spatialized = true)
    {
        // A none balloon produces no sound.
        if (bType == SpeakBalloonType.none)
        {
            return;
        }
        AudioID sfx = BalloonPopUp.ToAudio(bType);
        switch (sfx)
        {
            case AudioID.hurt:
            case AudioID.ghost:
            case AudioID.groan:
            case AudioID.zombie:
                sfx = AudioID.angry;
                break;     
            case AudioID.protest:
            case AudioID.warcry:
            case AudioID.angry:
                sfx = AudioID.angry; break;
            case AudioID.scared:
            case AudioID.vomit:
            case AudioID.burp:
            case AudioID.ouch:
            case AudioID.weep:
            case AudioID.prayer:
            case AudioID.baby:
            case AudioID.sneeze:
            case AudioID.cough:
                sfx = AudioID.angry; break;
                
            case AudioID.grunt:
            case AudioID.no: sfx = AudioID.no; break;            
            case AudioID.deathcry: sfx = AudioID.deathcry; break;
            case AudioID.music:
            case AudioID.sing: sfx = AudioID.sing; break;            
            case AudioID.yes: sfx = AudioID.yes; break;
            case AudioID.laugh:
            case AudioID.laugh_evil:
            case AudioID.whistling:
            case AudioID.huzzah:
                sfx = AudioID.laugh; break;
            case AudioID.babble: sfx = AudioID.babble; break;
            case AudioID.mumble: sfx = AudioID.mumble; break;
            case AudioID.sleep: sfx = AudioID.sleep; break;
            case AudioID.surprise: sfx = AudioID.surprise; break;
            case AudioID.none: break;
            case AudioID.eat: break;
            default: sfx = AudioID.angry; break;                

        }
        // Played at the elder's position with ActualVoicePitch; spatialized is forwarded from the
        // caller.
        Game.I.audioController.PlayVoice(definition, sfx, this.transform.position, ActualVoicePitch, 0f, false, false, 1f, spatialized);
    }
}
