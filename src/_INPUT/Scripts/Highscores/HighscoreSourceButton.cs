using UnityEngine;

// Whose scores a tab of the highscores screen shows.
public class HighscoreSourceButton : MonoBehaviour
{
    public HighscoreSource source;
}
