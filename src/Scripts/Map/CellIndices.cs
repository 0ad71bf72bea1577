/// <summary> The indices of a grid cell, as a value (may lie outside the grid). </summary>
public struct CellIndices
{
    public int i;
    public int j;

    public CellIndices(int i, int j)
    {
        this.i = i;
        this.j = j;
    }

    public override string ToString() => $"({i},{j})";
}
