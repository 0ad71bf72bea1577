/*
 * Vector helpers for the xy plane: rotations, unclamped interpolation and inclusive box tests.
 */
using UnityEngine;

public static class VectorExtensions
{
    /// <summary>
    /// Rotates about z; the Vector2 converts to a Vector3 with z 0 and back.
    /// </summary>
    public static Vector2 Rotate(this Vector2 v, float degrees)
         => Quaternion.Euler(0, 0, degrees) * v;
    public static Vector3 ToV3(this Vector2 v)
         => new Vector3(v.x, v.y, 0f);
    public static Vector3 Rotate2D(this Vector3 v, float degrees)
         => Quaternion.Euler(0, 0, degrees) * v;
    /// <summary>
    /// t outside 0..1 extrapolates: t 2 from (0,0,0) to (1,0,0) gives (2,0,0).
    /// </summary>
    public static Vector3 LerpUnclamped(Vector3 v1, Vector3 v2, float t)
        => v1 + (v2 - v1) * t;

    public static bool Inside(this Vector3 v, float xMin, float xMax, float yMin, float yMax)
        => v.x.Inside(xMin, xMax) && v.y.Inside(yMin, yMax);
    public static bool Inside(this Vector3 v, float xMin, float xMax, float yMin, float yMax, float zMin, float zMax)
        => v.x.Inside(xMin, xMax) && v.y.Inside(yMin, yMax) && v.z.Inside(zMin, zMax);
    public static float DistanceSquared2D(this Vector3 p1, Vector3 p2)
        => MathController.DistanceSquared2D(p1, p2);
    /// <summary>
    /// Both ends are inclusive, so a value equal to min or max is inside.
    /// </summary>
    public static bool Inside(this float v, float min, float max)
        => v >= min && v <= max;
}
