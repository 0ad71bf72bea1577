/*
 * Input focus group over EventTreeInstanceUI elements, with no added members.
 */
using Cat;

public class EventsTreeFocusGroup : InputFocusGroupUI<EventTreeInstanceUI>
{
}
