// An event with no targets in the world: its (void) effects run once
public class VoidEventLogic : EventLogic<VoidGameElement>
{
}
