using UnityEngine.UI;

// The band of a season behind the events tree, with its name and icon.
public class EventTreeSeasonPanelUI : GameUIElement
{
    public TextUI nameUI;
    public Image iconUI;

    public Season Season { get; private set; }

    public void SetSeason(Season season)
    {
        Season = season;
        nameUI.Text = YearController.SeasonName(season);
        if (iconUI != null) iconUI.sprite = SpritesHandler.Instance.GetGeneralIcon("season_" + season.ToString().ToLower());
    }
}
