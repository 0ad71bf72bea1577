using UnityEngine;

/// <summary>
/// A cell of the map grid: its indices (i along x, j along y), its place in the village and the terrain object on it.
/// An outer cell stands for one side of the map: its i is the side's Direction.
/// </summary>
public class Cell
{
    public int i;
    public int j;
    public Vector2 pos;
    public GameObject go;
    public bool isOuter;

    public Cell(int i, int j) : this(i, j, 0f, 0f) { }

    public Cell(int i, int j, float x, float y)
    {
        this.i = i;
        this.j = j;
        pos = new Vector2(x, y);
    }

    public Direction OuterDirection => isOuter ? (Direction)i : Direction.NONE;

    public bool Match(Cell other)
    {
        return other != null && other.i == i && other.j == j && other.isOuter == isOuter;
    }

    public override string ToString() => isOuter ? $"Cell[outer {OuterDirection}]" : $"Cell[{i},{j}]";
}
