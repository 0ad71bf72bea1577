/*
 * Four behaviors for an empty CSV line: NoColumns, EmptyColumn, Ignore and EndOfFile.
 */
using System.Xml.Serialization;

namespace LiteCSV
{
    public enum EmptyLineBehavior { NoColumns, EmptyColumn, Ignore, EndOfFile }
}
