using System.Text.RegularExpressions;
using Xunit;

// The Agepedia in play: its key over a build button opens the building's entry, its search lists what matches part
// of a name (and all of them once the term is erased), and the key over the season's prediction opens the events,
// the season seen in play among them.
public class AgepediaTests
{
    [Fact]
    public void TheAgepediaKeyOverABuildButtonOpensItsEntry_ASearchFindsABuildingByPartOfItsName_AndTheSeasonsEventIsListed()
    {
        using var session = new ContinueTests.Session();
        ContinueTests.FirstTurn(session);
        string entry = session.Send("click Game/buildingViewer/buildingType1ButtonsPivot/BuildingType1_Button_Raw", "wait 1",
            "mouse Game/buildingViewer/buildingButtonsPivot/Building_Column_WoodCollector/BuildingsPivot/Building_Button_WoodCollector",
            "key Mouse1", "wait 1", "screen");
        Assert.Contains("Eventopedia/sectionTitleTextUI: Buildings", entry);
        Assert.Contains("Eventopedia/description/textName: Wood Collector", entry);

        string found = session.Send("click Eventopedia/searchAgepediaUI", "wait 0.5", "type cut", "wait 1", "screen");
        Assert.Contains("Content/Inst_0_Woodcutter/textUINew: Woodcutter", found);
        Assert.DoesNotContain("textUINew: Wood Collector", found);
        // the term erased, every entry shows again
        string all = session.Send("key Backspace", "wait 0.2", "key Backspace", "wait 0.2", "key Backspace", "wait 1", "screen");
        Assert.Contains("textUINew: Wood Collector", all);

        string events = session.Send("click Eventopedia/CloseButton", "wait 1", "mouse UIPredictionsList/UIPrediction_Season_Start",
            "key Mouse1", "wait 1", "screen");
        Assert.Contains("Eventopedia/sectionTitleTextUI: Events", events);
        Assert.Contains("textUINew: Season Start", events);
        // its entry's texts are words: the rarity's title, its trait's name
        Assert.Contains("rarityUI/titleUI/textUI: Rarity", events);
        Assert.Contains("traitsInfoUI/feedbackListUI/item/textUI: Season", events);
        Assert.DoesNotMatch(new Regex(@"^\w+Exception\b", RegexOptions.Multiline), session.Log());
    }
}
