/*
 * Input focus group over ActivateAgepedia components, with no added members.
 */
using Cat;

public class AgepediaFocusGroup : InputFocusGroupUI<ActivateAgepedia>
{
}
