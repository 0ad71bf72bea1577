using UnityEngine;

/// <summary>
/// The media the player makes to share: counts each GIF that MediaHandler saves in the statistics (N_GIFS), as
/// HiResScreenShots counts the screenshots.
/// </summary>
public class SocialHandler : MonoBehaviour
{
    public void Initialise()
    {
        Game.I.mediaHandler.OnFileSavedGIF += () => Game.I.statisticsHandler.Increment(StatisticType.N_GIFS);
    }
}
