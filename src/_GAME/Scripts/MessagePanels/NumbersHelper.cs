/// <summary>
/// After InitNumbers, numbers[i] holds the decimal string for each i from 0 to 9999.
/// </summary>
public static class NumbersHelper
{
    public static string[] numbers;

    public static void InitNumbers()
    {
        numbers = new string[10000];
        for (int i = 0; i < numbers.Length; i++)
        {
            numbers[i] = i.ToString();
        }
    }
}
