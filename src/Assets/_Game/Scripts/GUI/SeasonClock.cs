using UnityEngine;

/// <summary>
/// This class is used to display the season of the year on the clock
/// </summary>
public class SeasonClock : MonoBehaviour
{
    private const float SEASON_WIDTH_PERCENT = 0.2f;

    public SpriteRenderer stripRenderer;

    /// <summary>
    /// Called to place the season in the correct position depending on given day of the year
    /// </summary>
    public void SetDay(int d)
    {
        float normDay = YearController.PercentDayInYearFromAbsDay(d);
        stripRenderer.material.mainTextureOffset = new Vector2(normDay * (1 - SEASON_WIDTH_PERCENT), 0);
        stripRenderer.material.mainTextureScale = new Vector2(SEASON_WIDTH_PERCENT, 1);
    }
}
