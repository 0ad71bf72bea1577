/*
 * Input focus group over CustomFocusUI components, adding no members of its own.
 */
using Cat;

public class CustomFocusGroup : InputFocusGroupUI<CustomFocusUI>
{
}
