/// <summary>
/// A UI focus group over ResearchTreeInfoHover entries, using the default neighbour search.
/// </summary>
public class ResearchFocusGroup : InputFocusGroupUI<ResearchTreeInfoHover>
{

}
