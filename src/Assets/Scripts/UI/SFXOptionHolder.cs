/*
 * Bool option stored under sfx_on that writes OConfig's sfxsOn flag and mutes or unmutes the
 * sound-effect channel to match.
 */
using UnityEngine;

public class SFXOptionHolder : OptionsBoolHolder
{
    private AudioController audioController;

    protected override void InitParameters()
    {
        options_key = "sfx_on";
        defaultIsOn = OConfig.Instance.sfxsOn;
        // Cached here, so ApplyValue depends on InitParameters having run first.
        audioController = Game.I.audioController;
    }

    protected override void ApplyValue(bool b)
    {
        OConfig.Instance.sfxsOn = b;
        if (b)
        {
            audioController.Unmute(SfxType.Sfx);
        }
        else
        {
            audioController.Mute(SfxType.Sfx);
        }
    }
}
