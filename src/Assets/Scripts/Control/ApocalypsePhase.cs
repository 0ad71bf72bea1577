// The phase of the apocalypse an apocalyptic event belongs to (column read as 1, 2, 3)
public enum ApocalypsePhase
{
    Phase1,
    Phase2,
    Phase3,

    Phase1_ApocalypseFirstEvent = Phase1,
}
