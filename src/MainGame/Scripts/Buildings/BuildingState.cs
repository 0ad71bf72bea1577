// The life of a building on its terrain; saved as an int (BuildingData).
public enum BuildingState
{
    None,
    Planning,
    Planned,
    WIP,
    Built,
    Dismantling,
    Ruins
}
