using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Measures how long the current frame has been running (from the first ask in the frame), for loaders that spread work over frames
/// </summary>
public class FrameTimer
{
    public static FrameTimer I { get; } = new FrameTimer();

    readonly Stopwatch watch = new Stopwatch();
    int frame = -1;

    public long ElapsedMilliseconds
    {
        get
        {
            if (frame != Time.frameCount)
            {
                frame = Time.frameCount;
                watch.Restart();
            }
            return watch.ElapsedMilliseconds;
        }
    }
}
