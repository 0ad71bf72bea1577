/// <summary>
/// Copies one row or column out of a 2D array; GetRow fills and returns the caller's buffer,
/// reading as many columns as it holds, while GetCol allocates a new array.
/// </summary>
public static class MatrixUtilities
{
    public static T[] GetRow<T>(T[,] matrix, int row, T[] rowCache)
    {
        for (int i = 0; i < rowCache.Length; i++)
        {
            rowCache[i] = matrix[row, i];
        }
            
        return rowCache;
    }

    public static T[] GetCol<T>(T[,] matrix, int col)
    {
        var colSize = matrix.GetLength(0);
        var colArray = new T[colSize];

        for (int i = 0; i < colSize; ++i )
            colArray[i] = matrix[i, col];

        return colArray;
    }
}
