/*
 * Untyped importer and exporter delegates, and a struct that records a mapped member's reflection
 * info, whether it is a field, and its type.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace LitJsonStomt
{
    internal delegate object ImporterFunc (object input);
    internal delegate void ExporterFunc (object obj, JsonWriter writer);

    internal struct PropertyMetadata {
        public MemberInfo Info;
        public bool       IsField;
        public Type       Type;
    }
}
