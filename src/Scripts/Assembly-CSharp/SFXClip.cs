/*
 * Asset holding alternative audio clips and volume settings, where GetClip picks one clip through
 * RandomUtilities.ChooseOne.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SFXClip", menuName = "Scriptable Objects/SFXClip")]
public class SFXClip : ScriptableObject
{
    public AudioClip[] clips;
    public float volume = 1;
    public float variance;
    
    public AudioClip GetClip()
    {
        return RandomUtilities.ChooseOne(this.clips, false);
    }
}
