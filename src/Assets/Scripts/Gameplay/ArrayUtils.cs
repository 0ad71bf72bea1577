using System;

public static class ArrayUtils
{
    /// <summary>
    /// Adds the element at the end of the array, making a new one (a null array becomes a new array)
    /// </summary>
    public static void Append<T>(ref T[] array, T element)
    {
        int n = array == null ? 0 : array.Length;
        Array.Resize(ref array, n + 1);
        array[n] = element;
    }

    /// <summary>
    /// Whether the array holds the element (a null array holds nothing)
    /// </summary>
    public static bool SafeContains<T>(this T[] array, T element)
        => array != null && Array.IndexOf(array, element) >= 0;
}
