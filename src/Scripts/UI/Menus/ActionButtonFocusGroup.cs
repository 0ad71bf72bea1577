/*
 * Input focus group whose focusable elements are ActionButton components; it adds no members.
 */
using Cat;

public class ActionButtonFocusGroup : InputFocusGroupUI<ActionButton>
{

}
