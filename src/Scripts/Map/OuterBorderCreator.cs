using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Dresses one side of the map beyond the grid: rows of border tiles showing the outer terrain of that side,
/// and mists further out. The mists of all sides are cleared together.
/// </summary>
public class OuterBorderCreator : MonoBehaviour
{
    private static readonly List<GameObject> mists = new List<GameObject>();

    public Direction side = Direction.N;
    public SpriteRenderer tilePrefab;
    public GameObject mistPrefab;
    public int rows = 2;
    public int mistEvery = 2;

    private Grid grid;
    private readonly List<SpriteRenderer> tiles = new List<SpriteRenderer>();

    private bool Horizontal => side == Direction.N || side == Direction.S;

    /// <summary> Makes the side's border tiles (again if regenerate, or when there are none) and its mists. </summary>
    public IEnumerator Initialise(Grid _grid, bool withTiles, bool regenerate, bool withMists)
    {
        grid = _grid;
        if (withTiles && (regenerate || tiles.Count == 0))
        {
            foreach (var t in tiles) Destroy(t.gameObject);
            tiles.Clear();
            int length = Horizontal ? grid.gridSizeX : grid.gridSizeY;
            for (int r = 1; r <= rows; r++)
            {
                for (int k = 0; k < length; k++)
                {
                    var tile = Instantiate(tilePrefab, transform);
                    tile.transform.position = Grid.FixPosDepthOnGridST(BorderPos(k, r)) + Game.I.WorldPos;
                    tiles.Add(tile);
                }
                yield return null;
            }
        }
        RefreshTiles();
        if (withMists) RegenerateMists();
    }

    /// <summary> The village position of the k-th place along the side, r cells out of the grid. </summary>
    private Vector3 BorderPos(int k, float r)
    {
        float x = grid.leftX + (k + 0.5f) * Grid.CELL_WIDTH, y = grid.bottomY + (k + 0.5f) * Grid.CELL_HEIGHT;
        switch (side)
        {
            case Direction.N: return new Vector3(x, grid.topY + (r - 0.5f) * Grid.CELL_HEIGHT, 0f);
            case Direction.S: return new Vector3(x, grid.bottomY - (r - 0.5f) * Grid.CELL_HEIGHT, 0f);
            case Direction.E: return new Vector3(grid.rightX + (r - 0.5f) * Grid.CELL_WIDTH, y, 0f);
            default: return new Vector3(grid.leftX - (r - 0.5f) * Grid.CELL_WIDTH, y, 0f);
        }
    }

    /// <summary> Gives the tiles the look of the outer terrain on this side. </summary>
    private void RefreshTiles()
    {
        var outer = Game.I.mapController.GetOuterTerrain(side);
        var def = outer != null ? outer.Definition : null;
        foreach (var t in tiles)
        {
            t.sprite = def != null ? def.GetRandomDetailLowSprite() : null;
            t.color = def != null ? def.baseColor : Color.white;
        }
    }

    public void RegenerateMists()
    {
        if (grid == null) grid = Game.I.grid;
        int length = Horizontal ? grid.gridSizeX : grid.gridSizeY;
        for (int k = 0; k < length; k += Mathf.Max(1, mistEvery))
        {
            var mist = Instantiate(mistPrefab, transform);
            mist.transform.position = Grid.FixPosDepthOnGridST(BorderPos(k, rows + 1)) + Game.I.WorldPos;
            mists.Add(mist);
        }
    }

    /// <summary> Removes the mists of every side. </summary>
    public void ClearMists()
    {
        foreach (var m in mists)
        {
            if (m != null) Destroy(m);
        }
        mists.Clear();
    }
}
