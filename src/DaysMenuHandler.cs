// The hiding menu that holds the days and time interface.
public class DaysMenuHandler : HidingMenuHandler
{
}
