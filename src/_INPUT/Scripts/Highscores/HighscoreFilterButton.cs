using UnityEngine;

// The difficulty a tab of the highscores screen filters by.
public class HighscoreFilterButton : MonoBehaviour
{
    public DifficultyChoice filterTag;
}
