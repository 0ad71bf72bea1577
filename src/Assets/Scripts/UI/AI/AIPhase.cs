// What the AI player is doing: the intro flow, then playing turns
public enum AIPhase
{
    Intro,
    Play,
}
