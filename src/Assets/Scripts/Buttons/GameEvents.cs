// Game-wide events, read by the menu buttons through `using static GameEvents;`
public static class GameEvents
{
}
