/*
 * Five internal writer conditions, covering array, object, property and value contexts.
 */
namespace LitJsonStomt
{
    internal enum Condition
    {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value
    }
}
