/*
 * Plays one short clip per letter of a sentence so that text sounds spoken, with pitch and pacing
 * drifting along a sine wave and Perlin noise. ReadSentence starts the ReadSentenceCO coroutine,
 * and OnEnable also starts it with TestSentence. Each call starts its own coroutine, so
 * overlapping calls share the one AudioSource.
 */
using System.Collections;
using UnityEngine;

//Script is silly, makes characters sound like they talking.
public class Blabber : MonoBehaviour
{
    public AudioSource source;
    /// <summary>
    /// Indexed alphabetically, with element 0 for 'a' and element 25 for 'z'; letters past the
    /// array length are skipped silently.
    /// </summary>
    public AudioClip[] clips;

    public float basePitch = 1f;
    public float sinFrequency = 0.1f;
    public float sinMagnitude = 0.05f;
    public float noiseFrequency = 0.05f;
    public float noiseMagnitude = 0.05f;

    public float letterDelayMin = 0.1f;
    public float letterDelayNoiseMagnitude = 0.1f;
    public float letterDelayNoiseFrequency = 0.1f;
    public float wordDelay = 0.2f;

    public string TestSentence;

    void OnEnable()
    {
        if(TestSentence != string.Empty)
        {
            ReadSentence(TestSentence);
        }
    }

    public void ReadSentence(string inputSentence)
    {
        StartCoroutine(ReadSentenceCO(inputSentence));
    }

    public IEnumerator ReadSentenceCO(string inputSentence)
    {
        string[] words = inputSentence.Split(' ');
        // Adds one frame's deltaTime per character rather than the time actually waited, so it
        // moves the sine and noise inputs forward in small, steady steps.
        float t = 0f;
        foreach (string word in words)
        {
            foreach (char c in word)
            {
                t += Time.deltaTime;
                if (c != ',' && c != '.' && c != '\n')
                {
                    char such = c;
                    // Anything below 'a' is shifted up by 32, so 'H' (72) becomes 'h' (104) and
                    // gets index 7. Digits and most symbols shift too, but they land outside
                    // 0..clips.Length and the bounds check skips them.
                    if((int)c < (int)'a')
                    {
                        such = (char)((int)c + ('a' - 'A'));
                    }
                    int clipIndex = such - 'a';
                    // The noise term maps PerlinNoise's roughly 0..1 output to about
                    // ±noiseMagnitude, so pitch wanders around basePitch by up to the sine and
                    // noise amplitudes combined.
                    if (clipIndex >= 0 && clipIndex < clips.Length)
                    {
                        //letters are set alphabetically in the clips
                        source.clip = clips[clipIndex];

                        //play audio and change pitch based on a sine wave and perlin noise
                        source.pitch =
                            basePitch +
                            sinMagnitude * Mathf.Sin(t * sinFrequency) +
                            noiseMagnitude * 2f * (-0.5f + Mathf.PerlinNoise(t * noiseFrequency, 0));

                        source.Play();
                    }
                }
                // Punctuation adds a pause on top of the normal letter gap: 0.2 s for a comma and
                // 0.4 s for a newline.
                if (c == ',') { yield return new WaitForSeconds(0.2f); }
                if (c == '\n') { yield return new WaitForSeconds(0.4f); }

                // The letter gap ranges from letterDelayMin to letterDelayMin +
                // letterDelayNoiseMagnitude, which is 0.1 to about 0.2 s with the defaults.
                yield return new WaitForSeconds(letterDelayMin + (letterDelayNoiseMagnitude * Mathf.PerlinNoise(t * letterDelayNoiseFrequency, 0)));
            }
            // Split removes the spaces, so each word ends with wordDelay instead; consecutive
            // spaces produce empty words that each add another wordDelay.
            yield return new WaitForSeconds(wordDelay);
        }
    }
}
