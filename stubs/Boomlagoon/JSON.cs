// Stand-in for the Boomlagoon JSON library, written from the game's own calls to it.
// Parsing and writing are handed to System.Text.Json.

#nullable disable

using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Boomlagoon.JSON
{
    // A JSON value: a string, number (double), bool, object, array or null.
    public class JSONValue
    {
        private readonly object value;

        public JSONValue(double number)
        {
            value = number;
        }

        private JSONValue(object value)
        {
            this.value = value;
        }

        // Each gives null (NaN for Number) when the value is of another kind.
        public string Str => value as string;
        public double Number => value is double d ? d : double.NaN;
        public JSONObject Obj => value as JSONObject;

        internal object Raw => value;

        public static implicit operator JSONValue(double number) => new JSONValue(number);
        public static implicit operator JSONValue(string text) => new JSONValue((object)text);
        public static implicit operator JSONValue(bool flag) => new JSONValue((object)flag);
        public static implicit operator JSONValue(JSONObject obj) => new JSONValue((object)obj);
        public static implicit operator JSONValue(JSONArray array) => new JSONValue((object)array);

        internal static JSONValue FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONObject obj = new JSONObject();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        obj[property.Name] = FromElement(property.Value);
                    }
                    return obj;
                case JsonValueKind.Array:
                    JSONArray array = new JSONArray();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        array.Add(FromElement(item));
                    }
                    return array;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return new JSONValue((object)null);
            }
        }

        internal static void Write(Utf8JsonWriter writer, JSONValue item)
        {
            object raw = item == null ? null : item.value;
            if (raw is string s)
            {
                writer.WriteStringValue(s);
            }
            else if (raw is double d && double.IsFinite(d))
            {
                writer.WriteNumberValue(d);
            }
            else if (raw is bool b)
            {
                writer.WriteBooleanValue(b);
            }
            else if (raw is JSONObject obj)
            {
                obj.Write(writer);
            }
            else if (raw is JSONArray array)
            {
                array.Write(writer);
            }
            else
            {
                // null, and NaN or infinity, which JSON cannot hold; they read back as NaN.
                writer.WriteNullValue();
            }
        }
    }

    // A JSON object; keys keep their insertion order.
    public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>>
    {
        private readonly OrderedDictionary<string, JSONValue> values = new OrderedDictionary<string, JSONValue>();

        // Missing key: get gives null. Set adds the key or replaces its value in place.
        public JSONValue this[string key]
        {
            get => values.TryGetValue(key, out JSONValue v) ? v : null;
            set => values[key] = value;
        }

        // Replaces the value if the key is already there.
        public void Add(string key, JSONValue value)
        {
            values[key] = value;
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        // Missing key or a value of another kind: null, NaN or false.
        public string GetString(string key) => this[key]?.Str;
        public double GetNumber(string key) => this[key]?.Number ?? double.NaN;
        public bool GetBoolean(string key) => this[key]?.Raw is bool b && b;
        public JSONObject GetObject(string key) => this[key]?.Obj;
        public JSONArray GetArray(string key) => this[key]?.Raw as JSONArray;

        // Null unless the text is a well-formed JSON object.
        public static JSONObject Parse(string text)
        {
            if (text == null)
            {
                return null;
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(text))
                {
                    return JSONValue.FromElement(document.RootElement).Obj;
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        // Compact JSON.
        public override string ToString()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                JsonWriterOptions options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
                {
                    Write(writer);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        internal void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            foreach (KeyValuePair<string, JSONValue> entry in values)
            {
                writer.WritePropertyName(entry.Key);
                JSONValue.Write(writer, entry.Value);
            }
            writer.WriteEndObject();
        }

        public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    // A JSON array.
    public class JSONArray : IEnumerable<JSONValue>
    {
        private readonly List<JSONValue> values = new List<JSONValue>();

        public int Length => values.Count;

        // Throws when the index is out of range.
        public JSONValue this[int index] => values[index];

        public void Add(JSONValue value)
        {
            values.Add(value);
        }

        internal void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartArray();
            foreach (JSONValue item in values)
            {
                JSONValue.Write(writer, item);
            }
            writer.WriteEndArray();
        }

        public IEnumerator<JSONValue> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
