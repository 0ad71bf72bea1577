/*
 * One leaderboard row: SetHighscore fills and shows it, Clear hides it, and Initialise starts it
 * hidden.
 */
using UnityEngine;

// One row of the highscores screen: rank, player (with the avatar when asked), elder, day and score.
public class HighscoreInstance : MonoBehaviour
{
    public TextUI orderText;
    public TextUI nameText;
    public TextUI elderText;
    public TextUI dayText;
    public TextUI scoreText;
    public GameObject avatarGO;
    public GameObject highlightGO;

    public void Initialise()
    {
        Clear();
    }

    public void SetHighscore(HighScore highscore, int index, bool highlighted, bool showAvatar)
    {
        gameObject.SetActive(true);
        // index is zero-based, so the first entry shows rank 1.
        orderText.Text = (index + 1).ToString();
        nameText.Text = highscore.playerName;
        ElderDefinition elder = Game.I.elderDefinitionHandler.GetElderDefinitionByID(highscore.elderKey);
        // An ID with no matching definition leaves the elder column empty rather than failing.
        elderText.Text = elder != null ? elder.GetPrettyName(true) : "";
        dayText.Text = highscore.day.ToString();
        scoreText.Text = highscore.score.ToString();
        // Avatar and highlight objects are optional; a row without them still fills its text.
        if (avatarGO != null) avatarGO.SetActive(showAvatar);
        if (highlightGO != null) highlightGO.SetActive(highlighted);
    }

    public void Clear()
    {
        gameObject.SetActive(false);
    }
}
