using UnityEngine;

// Where the game hears from: AudioController places sounds on screen relative to this object's position.
public class AudioListenerMover : MonoBehaviour
{
}
