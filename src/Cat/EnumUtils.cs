using System;
using System.Collections.Generic;
using System.Linq;

namespace Cat
{
    // Enum values from their names (any case) and the list of an enum's values
    public static class EnumUtils
    {
        public static T Parse<T>(string name) where T : struct, Enum
        {
            return (T)Enum.Parse(typeof(T), name.Trim(), true);
        }

        public static bool TryParse<T>(string name, out T value) where T : struct, Enum
        {
            return Enum.TryParse(name?.Trim(), true, out value);
        }

        public static IEnumerable<T> Iterate<T>() where T : struct, Enum
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
    }
}
