/*
 * Null checks for Unity objects. IsNull and NotNull use Unity's overloaded ==, so a destroyed
 * object counts as null. The Fast variants cast to object first and test only for a real null
 * reference, so a destroyed object reads as not null.
 */
using System.Runtime.CompilerServices;
using Object = UnityEngine.Object;

public static class ObjectUtils
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsNull(this Object t)
    {
        return t == null;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool NotNull(this Object t)
    {
        return !t.IsNull();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool FastNotNull(this Object t)
    {
        return ((object) t) != null;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool FastIsNull(this Object t)
    {
        return ((object) t) == null;
    }
}
