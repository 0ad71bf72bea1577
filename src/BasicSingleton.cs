/// <summary>
/// Creates one shared T on the first read of I, then reuses it.
/// </summary>
public class BasicSingleton<T> where T : new()
{
    private static T _I;

    public static T I
    {
        get
        {
            if (_I == null)
            {
                _I = new T();
            }

            return _I;
        }
    }
}
