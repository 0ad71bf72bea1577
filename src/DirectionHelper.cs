using UnityEngine;

/// <summary>
/// The four grid directions: N is +y, E is +x, S is -y, W is -x
/// </summary>
public static class DirectionHelper
{
    public static readonly Direction[] AllDirections = { Direction.N, Direction.E, Direction.S, Direction.W };

    public static Vector2 DirToV2(Direction dir)
    {
        switch (dir)
        {
            case Direction.N: return new Vector2(0f, 1f);
            case Direction.E: return new Vector2(1f, 0f);
            case Direction.S: return new Vector2(0f, -1f);
            case Direction.W: return new Vector2(-1f, 0f);
            default: return new Vector2(0f, 0f);
        }
    }

    /// <summary>
    /// The direction from one point towards another, along the axis where they differ most (NONE if they are the same)
    /// </summary>
    public static Direction PointsToDirection(Vector3 from, Vector3 to)
    {
        float dx = to.x - from.x, dy = to.y - from.y;
        if (dx == 0f && dy == 0f) return Direction.NONE;
        if (Mathf.Abs(dx) >= Mathf.Abs(dy)) return dx > 0f ? Direction.E : Direction.W;
        return dy > 0f ? Direction.N : Direction.S;
    }
}
