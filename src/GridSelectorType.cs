// How GridTerrainEventSelector picks cells on the grid (parsed by name, ignoring case, from the CSV)
public enum GridSelectorType
{
    any,
    row,
    col,
    circle,
    direction,
    structure,
}
