// Stand-in for NetServ.Net.Json's JsonArray: a JSON array, a list of values.
using System.Collections.Generic;

namespace NetServ.Net.Json
{
    public class JsonArray : List<IJsonType>, IJsonType
    {
        public JsonArray()
        {
        }

        public JsonTypeCode JsonTypeCode
        {
            get { return JsonTypeCode.Array; }
        }

        public void Add(string value)
        {
            Add(value == null ? (IJsonType)JsonNull.Null : new JsonString(value));
        }

        public void Write(JsonWriter writer)
        {
            writer.BeginArray();
            foreach (IJsonType item in this)
            {
                writer.Separate();
                (item ?? JsonNull.Null).Write(writer);
            }
            writer.EndArray();
        }

        /// <summary>The JSON text of the array.</summary>
        public override string ToString()
        {
            var writer = new JsonWriter();
            Write(writer);
            return writer.ToString();
        }
    }
}
