/*
 * Plays a sound for this step. A forced AudioID goes through the first creature's voice. Otherwise
 * the configured clip plays through the data, optionally looping until the end.
 */
using System.Collections;
using Cat;

using UnityEngine;


public class PlaySFXMiniAnimation : AbstractMiniAnimation
{


    public AudioID ForcedAudio;
    public AudioClipContainer audioClip;
    public bool loopUntilEnd;

    void OnValidate()
    {
        if (!gameObject.scene.IsValid()) return;

        if (audioClip != null && audioClip.clip != null)
        {
            name = "SFX_" + audioClip.clip.name;
        }
        else if (ForcedAudio != AudioID.Unknown)
        {
            name = $"SFX_Audio_{ForcedAudio}";
        }
        else
        {
            name = "SFX_NULL";
        }
    }

    /// <summary>
    /// Only a looping clip makes this step need loading.
    /// </summary>
    public override bool NeedsLoad => loopUntilEnd;

    protected override IEnumerator AnimateAllCO(System.Collections.Generic.List<Creature> creatures, System.Collections.Generic.List<GameWorldElement> targets, SSGAData data)
    {
        if (ForcedAudio != AudioID.Unknown)
        {
            creatures[0].PlayVoiceSFX(ForcedAudio, true);
        }
        else
        {
            // With no forced audio and no clip, the step ends without playing anything.
            if (audioClip == null || audioClip.clip == null) yield break;
            data.PlaySFX(audioClip, loopUntilEnd);
        }


        yield break;
    }
}
