using System;

/// <summary>
/// Raises an event only when someone listens to it
/// </summary>
public static class EventExtensions
{
    public static void Trigger(this Action action)
        => action?.Invoke();

    public static void Trigger<T>(this Action<T> action, T arg)
        => action?.Invoke(arg);
}
