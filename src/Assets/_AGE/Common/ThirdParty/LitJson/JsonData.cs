/*
 * Delegate types for creating a JSON wrapper, plus typed hooks for exporting a value to a writer
 * and importing a value.
 */
namespace LitJsonStomt
{
    public delegate IJsonWrapper WrapperFactory ();

    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);
    public delegate TValue ImporterFunc<TJson, TValue>(TJson input);
}
