/// <summary>
/// A UI focus group over OptionUI components, using the default neighbour search.
/// </summary>
public class OptionUIFocusGroup : InputFocusGroupUI<OptionUI>
{

}
