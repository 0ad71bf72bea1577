using UnityEngine;

/// <summary>
/// Debug lines drawn in the scene view, and logs that are written only when their condition is on
/// </summary>
public static class DebugUtils
{
    public static void DrawX(Vector3 pos, Color color, float size = 1f, float duration = 0f)
    {
        float h = size / 2f;
        Debug.DrawLine(pos + new Vector3(-h, -h, 0f), pos + new Vector3(h, h, 0f), color, duration);
        Debug.DrawLine(pos + new Vector3(-h, h, 0f), pos + new Vector3(h, -h, 0f), color, duration);
    }

    public static void DrawPlus(Vector3 pos, Color color, float size = 1f, float duration = 0f)
    {
        float h = size / 2f;
        Debug.DrawLine(pos + new Vector3(-h, 0f, 0f), pos + new Vector3(h, 0f, 0f), color, duration);
        Debug.DrawLine(pos + new Vector3(0f, -h, 0f), pos + new Vector3(0f, h, 0f), color, duration);
    }

    public static void DrawSquare(Vector3 pos, Color color, float size = 1f, float duration = 0f)
    {
        float h = size / 2f;
        Vector3 a = pos + new Vector3(-h, -h, 0f), b = pos + new Vector3(h, -h, 0f);
        Vector3 c = pos + new Vector3(h, h, 0f), d = pos + new Vector3(-h, h, 0f);
        Debug.DrawLine(a, b, color, duration);
        Debug.DrawLine(b, c, color, duration);
        Debug.DrawLine(c, d, color, duration);
        Debug.DrawLine(d, a, color, duration);
    }

    /// <summary>
    /// Logs when the condition (a verbose flag) is on
    /// </summary>
    public static void LogC(string message, bool condition)
    {
        if (condition) Debug.Log(message);
    }

    /// <summary>
    /// Logs as an error when the condition (a verbose flag) is on
    /// </summary>
    public static void ErrC(string message, bool condition)
    {
        if (condition) Debug.LogError(message);
    }
}
