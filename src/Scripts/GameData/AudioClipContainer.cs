/*
 * Serializable bundle of one audio clip with its fade, pitch and loop settings.
 */
using UnityEngine;

[System.Serializable]
public class AudioClipContainer
{
    public AudioClip clip;
    public bool fade = false;
    public float pitchOffset = 0;
    public float pitchVariance = 0;
    public bool loop;
}
