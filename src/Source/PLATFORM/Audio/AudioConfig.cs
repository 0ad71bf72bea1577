using System.Collections.Generic;
using UnityEngine;

// The state of one type of sound (sfx, voice, ui, jingle): its equalization, its volume, muted or not, and its sources by clip name
public class AudioConfig
{
    public float Equalization;
    public float volume;
    public bool muted;
    public Dictionary<string, AudioSource> sourcesDict = new Dictionary<string, AudioSource>();

    public AudioConfig(float equalization)
    {
        Equalization = equalization;
        volume = equalization;
    }
}
