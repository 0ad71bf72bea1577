using UnityEngine;

// The elder a tab of the highscores screen filters by.
public class HighscoreElderButton : MonoBehaviour
{
    public ElderDefinition elderDef;

    public void SetElder(ElderDefinition elderDef)
    {
        this.elderDef = elderDef;
    }
}
