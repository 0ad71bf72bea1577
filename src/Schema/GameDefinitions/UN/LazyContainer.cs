using System;

/// <summary>
/// Holds a value made by its generator the first time it is asked for; Reinit makes it again on the next ask
/// </summary>
public class LazyContainer<T>
{
    readonly Func<T> generator;
    T item;
    bool generated;

    public LazyContainer(Func<T> generator)
    {
        this.generator = generator;
    }

    public T Item
    {
        get
        {
            if (!generated)
            {
                item = generator();
                generated = true;
            }
            return item;
        }
    }

    public void Reinit()
    {
        generated = false;
        item = default;
    }
}
