// Stand-in for MiniJSON (the small JSON library): Json.Serialize writes dictionaries, lists, strings, numbers, bools and
// null as JSON text; Json.Deserialize reads it back as Dictionary<string, object>, List<object>, string, long (numbers
// without fraction or exponent), double, bool and null, and gives null for text that is not JSON. Newtonsoft.Json does
// the reading and writing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                    return reader.Read() ? ReadValue(reader) : null;
            }
            catch (JsonException) { return null; }
        }

        static object ReadValue(JsonTextReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    var dict = new Dictionary<string, object>();
                    while (Next(reader) != JsonToken.EndObject)
                    {
                        string key = (string)reader.Value;
                        Next(reader);
                        dict[key] = ReadValue(reader);
                    }
                    return dict;
                case JsonToken.StartArray:
                    var list = new List<object>();
                    while (Next(reader) != JsonToken.EndArray) list.Add(ReadValue(reader));
                    return list;
                case JsonToken.Integer:
                    // Newtonsoft reports an integer too large for long as a non-long value, which
                    // this stub turns into a double; MiniJSON's own parser reads an integer
                    // through long.TryParse, so such a number gives 0 there.
                    return reader.Value is long ? reader.Value : (object)double.Parse(reader.Value.ToString(), CultureInfo.InvariantCulture);
                case JsonToken.Float:
                case JsonToken.String:
                case JsonToken.Boolean:
                    return reader.Value;
                case JsonToken.Null:
                case JsonToken.Undefined:
                    return null;
                default:
                    throw new JsonReaderException("Unexpected token " + reader.TokenType);
            }
        }

        // The next token; text that ends early is not JSON.
        static JsonToken Next(JsonTextReader reader)
        {
            if (!reader.Read()) throw new JsonReaderException("Unexpected end of JSON text");
            return reader.TokenType;
        }

        public static string Serialize(object obj)
        {
            var sw = new StringWriter(CultureInfo.InvariantCulture);
            using (var writer = new JsonTextWriter(sw) { Formatting = Formatting.None })
                WriteValue(writer, obj);
            return sw.ToString();
        }

        static void WriteValue(JsonTextWriter w, object value)
        {
            switch (value)
            {
                case null: w.WriteNull(); break;
                case string s: w.WriteValue(s); break;
                case char c: w.WriteValue(c.ToString()); break;
                case bool b: w.WriteValue(b); break;
                case float f: w.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture)); break;
                case double _:
                case decimal _: w.WriteRawValue(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture)); break;
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _:
                    w.WriteValue(Convert.ToInt64(value)); break;
                case ulong u: w.WriteValue(u); break;
                case IDictionary dict:
                    w.WriteStartObject();
                    foreach (DictionaryEntry e in dict) { w.WritePropertyName(e.Key.ToString()); WriteValue(w, e.Value); }
                    w.WriteEndObject();
                    break;
                case IList list:
                    w.WriteStartArray();
                    foreach (object item in list) WriteValue(w, item);
                    w.WriteEndArray();
                    break;
                default: w.WriteValue(value.ToString()); break;
            }
        }
    }
}
