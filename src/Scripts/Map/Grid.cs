/*
 * Lays out a grid of Cell objects centred on the village origin and answers spatial questions
 * about it. Create builds the cells into a 2D array and a linear array and records the size it
 * used, so ChangedSize can tell when they must be rebuilt. Outer cells are never stored: GetCellAt
 * makes a new one on each call, and the neighbour searches compare cells with Match.
 * Neighbourhoods come from SelectionShape offset lists, WalkDistanceIn runs a breadth-first search
 * with terrains from the map controller, and random points lie along the sides at the offsets
 * LevelOffset gives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The map's grid of cells: sizes, cell positions in the village (centred on the village origin), neighbourhoods,
/// depth by row, and the random points where creatures come from and go to around the map.
/// </summary>
public class Grid : MonoSingleton<Grid>
{
    /// <summary>
    /// Both sizes are their pixel counts over 64 pixels per unit: 68/64 = 1.0625 and 50/64 =
    /// 0.78125.
    /// </summary>
    public const float CELL_WIDTH = 1.0625f;   // 68 pixels
    public const float CELL_HEIGHT = 0.78125f; // 50 pixels
    public const float DEPTH_PER_Y = 1f;
    public const float DEPTH_PER_PIXEL = 0.01f;
    public const float OUTER_BAND = 2f;        // cells of band around the map for the outer and outside points

    public static bool SKIP_GRID_GENERATION_AT_AWAKE = false;
    public static bool TRAITS_WORK_ON_WATER = false;

    /// <summary>
    /// These static sizes read through the singleton I, so they depend on an instance being
    /// available.
    /// </summary>
    public static int GRID_SIZE_X => I.gridSizeX;
    public static int GRID_SIZE_Y => I.gridSizeY;
    public static float GRID_WIDTH => GRID_SIZE_X * CELL_WIDTH;
    public static float GRID_HEIGHT => GRID_SIZE_Y * CELL_HEIGHT;

    public int gridSizeX = 30;
    public int gridSizeY = 20;

    [NonSerialized] private Cell[,] cells;
    [NonSerialized] private Cell[] cellsLinear;
    [NonSerialized] private int createdSizeX = -1, createdSizeY = -1;

    /// <summary>
    /// The edges lie half the grid's extent either side of the origin: a 30 by 20 grid spans x from
    /// -15.9375 to 15.9375 and y from -7.8125 to 7.8125.
    /// </summary>
    public float leftX => -gridSizeX * CELL_WIDTH / 2f;
    public float rightX => gridSizeX * CELL_WIDTH / 2f;
    public float bottomY => -gridSizeY * CELL_HEIGHT / 2f;
    public float topY => gridSizeY * CELL_HEIGHT / 2f;
    public Vector3 LEFT_BORDER_VECTOR => new Vector3(leftX, 0f, 0f);

    /// <summary> Whether the wanted size differs from the size the cells were made with. </summary>
    public bool ChangedSize => gridSizeX != createdSizeX || gridSizeY != createdSizeY;

    public CreatureInputFocusGroup CreatureFocusGroup => GetComponentInChildren<CreatureInputFocusGroup>(true);
    public GridInputFocusGroup GridFocusGroup => GetComponentInChildren<GridInputFocusGroup>(true);

    public void Init()
    {
        // With the skip flag set, cells made earlier are kept; when there are no cells, Create
        // runs regardless.
        if (!SKIP_GRID_GENERATION_AT_AWAKE || cells == null) Create();
    }

    public void Create()
    {
        // Each call makes new Cell objects, so cells held from an earlier grid are other
        // instances, though Match still pairs them by indices.
        cells = new Cell[gridSizeX, gridSizeY];
        cellsLinear = new Cell[gridSizeX * gridSizeY];
        for (int i = 0; i < gridSizeX; i++)
        {
            for (int j = 0; j < gridSizeY; j++)
            {
                // Cells sit at their centres: cell (0,0) of a 30 by 20 grid is at (-15.40625,
                // -7.421875).
                var c = new Cell(i, j, leftX + (i + 0.5f) * CELL_WIDTH, bottomY + (j + 0.5f) * CELL_HEIGHT);
                cells[i, j] = c;
                // Column-major: with 20 rows, cell (2,3) lands at 2*20+3 = 43.
                cellsLinear[i * gridSizeY + j] = c;
            }
        }
        createdSizeX = gridSizeX;
        createdSizeY = gridSizeY;
    }

    public Cell[] GetAllCellsArray() => cellsLinear;

    public bool IsInBounds(int i, int j) => i >= 0 && j >= 0 && i < gridSizeX && j < gridSizeY;

    public bool IsInBounds(Vector3 villagePos)
    {
        var ci = PosToCellIndices(villagePos);
        return IsInBounds(ci.i, ci.j);
    }

    /// <summary> The cell at i, j; outside the grid: the outer cell of that side if outerIfOutside, else null. </summary>
    public Cell GetCellAt(int i, int j, bool outerIfOutside = false)
    {
        if (IsInBounds(i, j)) return cells[i, j];
        if (!outerIfOutside) return null;
        // Rows are tested before columns, so a corner offset such as (-1,-1) counts as south, and
        // (30,25) on a 30 by 20 grid counts as north.
        Direction d = j >= gridSizeY ? Direction.N : j < 0 ? Direction.S : i >= gridSizeX ? Direction.E : Direction.W;
        // The side's Direction is stored in i, with j at -1; this is a new object on each call, so
        // outer cells must be compared with Match.
        return new Cell((int)d, -1) { isOuter = true };
    }

    public CellIndices PosToCellIndices(Vector3 villagePos)
    {
        // Flooring makes points left of or below the grid negative: an x just under leftX gives i
        // = -1, which IsInBounds rejects.
        return new CellIndices(Mathf.FloorToInt((villagePos.x - leftX) / CELL_WIDTH), Mathf.FloorToInt((villagePos.y - bottomY) / CELL_HEIGHT));
    }

    public Cell PosToCell(Vector3 villagePos)
    {
        var ci = PosToCellIndices(villagePos);
        // Points outside the grid give null here, not an outer cell.
        return GetCellAt(ci.i, ci.j);
    }

    /// <summary> Gives the position the depth of its row: lower on screen is nearer. </summary>
    public Vector3 FixPosDepthOnGrid(Vector3 p) => FixPosDepthOnGridST(p);

    public static Vector3 FixPosDepthOnGridST(Vector3 p)
    {
        // Only y decides depth: y 2.5 gives z 2.5, whatever x is.
        p.z = p.y * DEPTH_PER_Y;
        return p;
    }

    public int Norm1Distance(Cell a, Cell b) => Mathf.Abs(a.i - b.i) + Mathf.Abs(a.j - b.j);

    #region Directions
    public static Vector2 DirectionToVector2(Direction dir)
    {
        switch (dir)
        {
            case Direction.N: return Vector2.up;
            case Direction.E: return Vector2.right;
            case Direction.S: return Vector2.down;
            case Direction.W: return Vector2.left;
            default: return Vector2.zero;
        }
    }

    public Direction RotateDirectionClockwise(Direction dir, int quarterTurns)
    {
        if (dir == Direction.NONE) return dir;
        // Wraps the enum's int value into 0 to 3, also for negative turns: value 1 turned by -3
        // gives ((1-3)%4+4)%4 = 2.
        return (Direction)((((int)dir + quarterTurns) % 4 + 4) % 4);
    }

    public Direction GetDirectionOfNeighbour(Cell from, Cell to)
    {
        int di = to.i - from.i, dj = to.j - from.j;
        if (di == 0 && dj == 0) return Direction.NONE;
        // Ties go to east or west: an offset of (2,2) gives E, and the two cells need not be
        // adjacent.
        if (Mathf.Abs(di) >= Mathf.Abs(dj)) return di > 0 ? Direction.E : Direction.W;
        return dj > 0 ? Direction.N : Direction.S;
    }

    public Cell GetNeighbour(Cell c, Direction dir)
    {
        var v = DirectionToVector2(dir);
        // NONE gives a zero vector, and so the cell itself; a step off the grid gives null.
        return GetCellAt(c.i + (int)v.x, c.j + (int)v.y);
    }
    #endregion

    #region Neighbourhoods
    /// <summary> The cells a selection shape covers, as offsets from its centre. </summary>
    public class SelectionShape
    {
        public readonly List<Vector2Int> relativeDirections = new List<Vector2Int>();

        public SelectionShape Add(int di, int dj)
        {
            relativeDirections.Add(new Vector2Int(di, dj));
            return this;
        }
    }

    /// <summary>
    /// Builds a new shape on each call. X, Plus and Cross give the same four-cell cross, Repetidas
    /// is the same as Man2, and any type not in the switch gets an empty shape. LineH and LineV
    /// reach a full grid length either way, so from any cell they cover the rest of its row or
    /// column.
    /// </summary>
    public static SelectionShape SelectionGridType(SelectionGridTypeEnum type)
    {
        var s = new SelectionShape();
        switch (type)
        {
            case SelectionGridTypeEnum.X:
            case SelectionGridTypeEnum.Plus:
            case SelectionGridTypeEnum.Cross: return s.Add(1, 0).Add(-1, 0).Add(0, 1).Add(0, -1);
            case SelectionGridTypeEnum.X_Self: return s.Add(0, 0).Add(1, 0).Add(-1, 0).Add(0, 1).Add(0, -1);
            case SelectionGridTypeEnum.slf: return s.Add(0, 0);
            case SelectionGridTypeEnum.LR: return s.Add(-1, 0).Add(1, 0);
            case SelectionGridTypeEnum.L: return s.Add(-1, 0);
            case SelectionGridTypeEnum.R: return s.Add(1, 0);
            case SelectionGridTypeEnum.U: return s.Add(0, 1);
            case SelectionGridTypeEnum.D: return s.Add(0, -1);
            case SelectionGridTypeEnum.UD: return s.Add(0, 1).Add(0, -1);
            case SelectionGridTypeEnum.Diagonal: return s.Add(1, 1).Add(1, -1).Add(-1, 1).Add(-1, -1);
            case SelectionGridTypeEnum.TrisH: return s.Add(-1, 0).Add(0, 0).Add(1, 0);
            case SelectionGridTypeEnum.TrisV: return s.Add(0, -1).Add(0, 0).Add(0, 1);
            case SelectionGridTypeEnum.LineH: for (int k = -GRID_SIZE_X; k <= GRID_SIZE_X; k++) if (k != 0) s.Add(k, 0); return s;
            case SelectionGridTypeEnum.LineV: for (int k = -GRID_SIZE_Y; k <= GRID_SIZE_Y; k++) if (k != 0) s.Add(0, k); return s;
            // Ring 1 is the 3x3 square without its centre (8 cells); X_All adds the centre (9); G
            // is the 5x5 square without its centre (24).
            case SelectionGridTypeEnum.S: return Ring(s, 1, false);
            case SelectionGridTypeEnum.X_All: return Ring(s, 1, true);
            case SelectionGridTypeEnum.G: return Ring(s, 2, false);
            case SelectionGridTypeEnum.Man1: return Manhattan(s, 1);
            case SelectionGridTypeEnum.Man2:
            case SelectionGridTypeEnum.Repetidas: return Manhattan(s, 2);
            case SelectionGridTypeEnum.Man3: return Manhattan(s, 3);
            case SelectionGridTypeEnum.Man4: return Manhattan(s, 4);
        }
        return s;
    }

    static SelectionShape Ring(SelectionShape s, int r, bool selfToo)
    {
        for (int di = -r; di <= r; di++)
            for (int dj = -r; dj <= r; dj++)
                if (selfToo || di != 0 || dj != 0) s.Add(di, dj);
        return s;
    }

    /// <summary>
    /// A diamond of radius r without its centre: 4 cells for r 1, 12 for r 2, 24 for r 3 and 40 for
    /// r 4.
    /// </summary>
    static SelectionShape Manhattan(SelectionShape s, int r)
    {
        for (int di = -r; di <= r; di++)
            for (int dj = -r; dj <= r; dj++)
                if (Mathf.Abs(di) + Mathf.Abs(dj) <= r && (di != 0 || dj != 0)) s.Add(di, dj);
        return s;
    }

    /// <summary>
    /// The cells of the selection shape around c. Outer cells (one per side) come in when allowed;
    /// considering walkability keeps only the cells a creature reaches from c within the shape's reach.
    /// </summary>
    public List<Cell> GetNeighbours(Cell c, SelectionGridTypeEnum selection = SelectionGridTypeEnum.X, bool allowOuterCells = false, bool considerWalkability = false)
    {
        var result = new List<Cell>();
        foreach (var d in SelectionGridType(selection).relativeDirections)
        {
            var n = GetCellAt(c.i + d.x, c.j + d.y, allowOuterCells);
            // Match drops repeats, which matters for outer cells: every offset past one side
            // yields that side's single outer cell.
            if (n == null || result.Any(r => r.Match(n))) continue;
            // Outer cells and c itself skip this check; other cells must be reachable on foot
            // within the offset's Manhattan length, e.g. (1,1) within 2 steps.
            if (considerWalkability && !n.isOuter && !n.Match(c) && !WalkDistanceIn(c, n, Mathf.Abs(d.x) + Mathf.Abs(d.y), false, TRAITS_WORK_ON_WATER)) continue;
            result.Add(n);
        }
        return result;
    }

    public List<Cell> GetNeighboursForTraits(Cell c, SelectionGridTypeEnum selection)
    {
        return GetNeighbours(c, selection, true, true);
    }

    /// <summary> The cells at a Manhattan distance from minRadius to radius of c (c itself if selfToo). </summary>
    public List<Cell> GetNeighboursNewList(Cell c, int radius, int minRadius = 0, bool allowOuterCells = false, bool selfToo = false)
    {
        var result = new List<Cell>();
        if (c == null) return result;
        for (int di = -radius; di <= radius; di++)
        {
            for (int dj = -radius; dj <= radius; dj++)
            {
                int d = Mathf.Abs(di) + Mathf.Abs(dj);
                // E.g. radius 2 with minRadius 1 keeps 12 offsets; selfToo adds c only when
                // minRadius is 0.
                if (d > radius || d < minRadius || (d == 0 && !selfToo)) continue;
                var n = GetCellAt(c.i + di, c.j + dj, allowOuterCells);
                if (n != null && !result.Any(r => r.Match(n))) result.Add(n);
            }
        }
        return result;
    }

    /// <summary> Whether to can be reached from from in at most range steps over walkable terrains (and water if throughWater). </summary>
    public bool WalkDistanceIn(Cell from, Cell to, int range, bool allowOuterCells = false, bool throughWater = false)
    {
        if (from == null || to == null) return false;
        // A cell reaches itself even with range 0; otherwise range 0 gives false.
        if (from.Match(to)) return true;
        var visited = new HashSet<Cell> { from };
        var frontier = new List<Cell> { from };
        // Each step widens the search by one ring of four-way neighbours inside the grid, and the
        // loop stops early when nothing passable is left.
        for (int step = 0; step < range && frontier.Count > 0; step++)
        {
            var next = new List<Cell>();
            foreach (var f in frontier)
            {
                // These are the default neighbours, the in-grid cross with no walkability check,
                // so the search does not recurse into itself.
                foreach (var n in GetNeighbours(f))
                {
                    // The target is accepted before its terrain is checked, so an unwalkable
                    // target can still be reached; only the cells passed through must be walkable,
                    // or watery when throughWater is set.
                    if (n.Match(to)) return true;
                    if (!visited.Add(n)) continue;
                    var t = Game.I.mapController.GetTerrain(n);
                    // A cell with no terrain blocks the way.
                    if (t != null && (t.IsWalkable() || (throughWater && t.Watery))) next.Add(n);
                }
            }
            frontier = next;
        }
        return false;
    }

    /// <summary> Up to n cells joined to start (through steps of at most jumpRange) that pass the filter, start first. </summary>
    public List<Cell> GetClump(Cell start, int n, Func<Cell, bool> filter, int jumpRange = 1)
    {
        // The start is taken without testing the filter, and it counts towards n.
        var result = new List<Cell> { start };
        var frontier = new Queue<Cell>();
        frontier.Enqueue(start);
        while (frontier.Count > 0 && result.Count < n)
        {
            var c = frontier.Dequeue();
            // Neighbours are shuffled by a random sort key, so the clump grows breadth-first but
            // in a random shape; minRadius 1 leaves out c.
            foreach (var nb in GetNeighboursNewList(c, Mathf.Max(1, jumpRange), 1).OrderBy(x => CRandom.I.Float(true)))
            {
                if (result.Count >= n) break;
                // Cells already in the clump or failing the filter are skipped; fewer than n cells
                // come back when the connected cells that pass run out.
                if (result.Contains(nb) || !filter(nb)) continue;
                result.Add(nb);
                frontier.Enqueue(nb);
            }
        }
        return result;
    }

    public IEnumerable<Cell> GetCellRows(int startIndex, int endIndex)
    {
        // The bounds are clamped to the grid and inclusive: rows -3 to 1 give rows 0 and 1, that
        // is 2 times gridSizeX cells, read only as the caller enumerates.
        for (int j = Mathf.Max(0, startIndex); j <= Mathf.Min(gridSizeY - 1, endIndex); j++)
            for (int i = 0; i < gridSizeX; i++)
                yield return cells[i, j];
    }

    public IEnumerable<Cell> GetCellColumns(int startIndex, int endIndex)
    {
        for (int i = Mathf.Max(0, startIndex); i <= Mathf.Min(gridSizeX - 1, endIndex); i++)
            for (int j = 0; j < gridSizeY; j++)
                yield return cells[i, j];
    }
    #endregion

    #region Random points (village positions)
    public Vector3 GetRandomInsidePoint()
    {
        return new Vector3(CRandom.I.FloatCosmetic(leftX, rightX), CRandom.I.FloatCosmetic(bottomY, topY), 0f);
    }

    /// <summary> How far from the map's edge a level lies, in cells (negative: inside). </summary>
    static float LevelOffset(SpawnLevel level)
    {
        // Offsets count outwards from the edge, in cells; INSIDE and any other level fall to the
        // default, two cells in.
        switch (level)
        {
            case SpawnLevel.INNER_BORDER: return -0.5f;
            case SpawnLevel.OUTER_BORDER: return 0.5f;
            case SpawnLevel.OUTSIDE: return OUTER_BAND;
            case SpawnLevel.HIDDEN: return OUTER_BAND * 3f;
            default: return -OUTER_BAND;
        }
    }

    /// <summary> The middle of a side of the map at a level. </summary>
    public Vector3 GetMidPoint(Direction dir, SpawnLevel level)
    {
        float o = LevelOffset(level);
        switch (dir)
        {
            // E.g. north at OUTSIDE with 20 rows: y = 7.8125 + 2*0.78125 = 9.375, on the centre
            // line horizontally.
            case Direction.N: return new Vector3(0f, topY + o * CELL_HEIGHT, 0f);
            case Direction.S: return new Vector3(0f, bottomY - o * CELL_HEIGHT, 0f);
            case Direction.E: return new Vector3(rightX + o * CELL_WIDTH, 0f, 0f);
            // W and any other direction, NONE included, give the west side.
            default: return new Vector3(leftX - o * CELL_WIDTH, 0f, 0f);
        }
    }

    Vector3 RandomAlongSide(Direction dir, SpawnLevel level)
    {
        var p = GetMidPoint(dir, level);
        // Keeps the level's distance from the edge and draws the other coordinate across the full
        // side, so the points never reach the corners beyond it.
        if (dir == Direction.N || dir == Direction.S) p.x = CRandom.I.FloatCosmetic(leftX, rightX);
        else p.y = CRandom.I.FloatCosmetic(bottomY, topY);
        return p;
    }

    public Vector3 GetRandomOuterPoint(Direction dir) => RandomAlongSide(dir, SpawnLevel.OUTER_BORDER);
    public Vector3 GetRandomOutsidePoint(Direction dir) => RandomAlongSide(dir, SpawnLevel.OUTSIDE);

    static Direction ToDirection(SpawnPosition p)
    {
        switch (p)
        {
            case SpawnPosition.TOP: return Direction.N;
            case SpawnPosition.BOTTOM: return Direction.S;
            case SpawnPosition.RIGHT: return Direction.E;
            default: return Direction.W;
        }
    }

    public Vector3 GetRandomHiddenPoint(SpawnPosition position) => RandomAlongSide(ToDirection(position), SpawnLevel.HIDDEN);

    public Vector3 GetRandomGridPoint(SpawnPosition position, SpawnLevel level)
    {
        // INSIDE ignores the position and draws a point anywhere within the grid's bounds.
        return level == SpawnLevel.INSIDE ? GetRandomInsidePoint() : RandomAlongSide(ToDirection(position), level);
    }

    /// <summary>
    /// Sea points use the south side, forest L the west side and forest R the east side, all at the
    /// OUTSIDE level.
    /// </summary>
    public Vector3 GetRandomPointAtSea() => RandomAlongSide(Direction.S, SpawnLevel.OUTSIDE);
    public Vector3 GetRandomPointAtForestL() => RandomAlongSide(Direction.W, SpawnLevel.OUTSIDE);
    public Vector3 GetRandomPointAtForestR() => RandomAlongSide(Direction.E, SpawnLevel.OUTSIDE);
    #endregion
}
