// Stand-in for NetServ.Net.Json's JsonObject: a JSON object, a dictionary of names to values in
// insertion order, with Add overloads that wrap plain .NET values.
using System.Collections.Generic;

namespace NetServ.Net.Json
{
    public class JsonObject : Dictionary<string, IJsonType>, IJsonType
    {
        public JsonObject()
        {
        }

        public JsonTypeCode JsonTypeCode
        {
            get { return JsonTypeCode.Object; }
        }

        /// <summary>A null string is stored as JSON null.</summary>
        public void Add(string key, string value)
        {
            Add(key, value == null ? (IJsonType)JsonNull.Null : new JsonString(value));
        }

        public void Add(string key, int value)
        {
            Add(key, new JsonNumber(value));
        }

        public void Add(string key, double value)
        {
            Add(key, new JsonNumber(value));
        }

        public void Add(string key, bool value)
        {
            Add(key, new JsonBoolean(value));
        }

        public void Write(JsonWriter writer)
        {
            writer.BeginObject();
            foreach (var pair in this)
            {
                writer.WriteName(pair.Key);
                (pair.Value ?? JsonNull.Null).Write(writer);
            }
            writer.EndObject();
        }

        /// <summary>The JSON text of the object.</summary>
        public override string ToString()
        {
            var writer = new JsonWriter();
            Write(writer);
            return writer.ToString();
        }
    }
}
