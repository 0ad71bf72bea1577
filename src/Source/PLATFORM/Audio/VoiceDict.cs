using System.Collections.Generic;

// The voice clips of one creature type, by line
public class VoiceDict : Dictionary<AudioID, AudioController.AudioClipList>
{
}
